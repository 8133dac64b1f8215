CREATE TABLE [dbo].[Orders](
    [OrderId] [int] NOT NULL PRIMARY KEY,
    [CustomerId] [int] NOT NULL REFERENCES [dbo].[Customer]([CustomerId]),
    [Amount] [money] NOT NULL
)
