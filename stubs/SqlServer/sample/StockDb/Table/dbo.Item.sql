CREATE TABLE [dbo].[Item](
    [ItemId] [int] NOT NULL PRIMARY KEY,
    [Name] [nvarchar](100) NOT NULL,
    [Quantity] [int] NOT NULL
)
