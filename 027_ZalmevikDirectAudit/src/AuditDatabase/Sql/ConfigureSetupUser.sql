-- Gives the setup user {0} the [setup_user] role of the current database.
IF NOT EXISTS(SELECT 1 FROM sys.database_principals WHERE name = N'{0}')
    CREATE USER [{0}] FOR LOGIN [{0}]
GO
EXEC sp_addrolemember N'setup_user', N'{0}'
GO

