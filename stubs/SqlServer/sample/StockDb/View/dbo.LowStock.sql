CREATE VIEW [dbo].[LowStock] AS
SELECT [ItemId], [Name], [Quantity] FROM [dbo].[Item] WHERE [Quantity] < 10
