CREATE PROCEDURE [dbo].[GetCustomer] @CustomerId int AS
SELECT * FROM [dbo].[Customer] WHERE [CustomerId] = @CustomerId
