-- Audit store database: the roles the procedures are granted to, and the full-text catalogue
-- the session tables are indexed in. {{0}} database, {{1}} full-text folder, {{2}} the local
-- BUILTIN\Users group, {{3}} 1 on Amazon RDS SQL Server.
USE [{0}]
GO

IF DATABASE_PRINCIPAL_ID(N'collector') IS NULL CREATE ROLE [collector]
IF DATABASE_PRINCIPAL_ID(N'managementdb') IS NULL CREATE ROLE [managementdb]
IF DATABASE_PRINCIPAL_ID(N'setup_user') IS NULL CREATE ROLE [setup_user]
GO

-- Full-text folder: {1}
IF NOT EXISTS(SELECT 1 FROM sys.fulltext_catalogs WHERE is_default = 1)
    CREATE FULLTEXT CATALOG [AuditFullTextCatalog] AS DEFAULT
GO

