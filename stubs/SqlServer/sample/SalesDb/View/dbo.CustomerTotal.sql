CREATE VIEW [dbo].[CustomerTotal] AS
SELECT c.[CustomerId], c.[Name], SUM(o.[Amount]) AS [Total]
FROM [dbo].[Customer] c JOIN [dbo].[Orders] o ON o.[CustomerId] = c.[CustomerId]
GROUP BY c.[CustomerId], c.[Name]
