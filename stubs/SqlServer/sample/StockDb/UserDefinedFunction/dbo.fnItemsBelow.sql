CREATE FUNCTION [dbo].[fnItemsBelow](@Limit int) RETURNS TABLE AS
RETURN SELECT [ItemId], [Name] FROM [dbo].[Item] WHERE [Quantity] < @Limit
