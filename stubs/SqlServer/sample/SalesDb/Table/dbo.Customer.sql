CREATE TABLE [dbo].[Customer](
    [CustomerId] [int] NOT NULL PRIMARY KEY,
    [Name] [nvarchar](100) NOT NULL
)
