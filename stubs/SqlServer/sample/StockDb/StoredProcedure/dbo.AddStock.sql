CREATE PROCEDURE [dbo].[AddStock] @ItemId int, @Quantity int AS
UPDATE [dbo].[Item] SET [Quantity] = [Quantity] + @Quantity WHERE [ItemId] = @ItemId
