-- Management database: the role the procedures are granted to (console users, the local
-- BUILTIN\Users group as member) and the full-text catalogue. {{0}} database, {{1}} full-text
-- folder, {{2}} the local BUILTIN\Users group.
USE [{0}]
GO

IF DATABASE_PRINCIPAL_ID(N'user') IS NULL CREATE ROLE [user]
GO

IF SUSER_ID(N'{2}') IS NULL CREATE LOGIN [{2}] FROM WINDOWS
IF DATABASE_PRINCIPAL_ID(N'{2}') IS NULL CREATE USER [{2}] FOR LOGIN [{2}]
EXEC sp_addrolemember N'user', N'{2}'
GO

-- Full-text folder: {1}
IF NOT EXISTS(SELECT 1 FROM sys.fulltext_catalogs WHERE is_default = 1)
    CREATE FULLTEXT CATALOG [ManagementFullTextCatalog] AS DEFAULT
GO

