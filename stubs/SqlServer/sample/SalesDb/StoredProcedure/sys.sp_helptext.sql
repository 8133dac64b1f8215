CREATE PROCEDURE [sys].[sp_helptext] @objname nvarchar(776) AS
SELECT OBJECT_DEFINITION(OBJECT_ID(@objname))
