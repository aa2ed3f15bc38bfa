-- T-SQL procedures of the audit database. {{0}} the account the CLR procedures run as, {{1}} the
-- schema version of this assembly, {{2}} 1 on Amazon RDS SQL Server.
-- DatabaseVersionGet returns the schema version as a one-row result set (its CLR class is not
-- registered: DoNotRegister).
IF OBJECT_ID(N'[dbo].[DatabaseVersionGet]') IS NOT NULL
    DROP PROCEDURE [dbo].[DatabaseVersionGet]
GO
CREATE PROCEDURE [dbo].[DatabaseVersionGet]
AS
SELECT N'{1}' AS [Version]
GO
GRANT EXECUTE ON [dbo].[DatabaseVersionGet] TO [collector],[managementdb],[setup_user]
GO

