-- Reporting database: the [reportingengine] role and its member, the Reporting Engine account.
-- {{0}} database, {{1}} full-text folder, {{2}} Reporting Engine account, {{3}} the account running setup.
USE [{0}]
GO

IF DATABASE_PRINCIPAL_ID(N'reportingengine') IS NULL CREATE ROLE [reportingengine]
GO

IF N'{2}' <> N''
BEGIN
    IF SUSER_ID(N'{2}') IS NULL EXEC(N'CREATE LOGIN [{2}] FROM WINDOWS')
    IF DATABASE_PRINCIPAL_ID(N'{2}') IS NULL EXEC(N'CREATE USER [{2}] FOR LOGIN [{2}]')
    EXEC sp_addrolemember N'reportingengine', N'{2}'
END
GO

-- Full-text folder: {1}; set up by {3}.
IF NOT EXISTS(SELECT 1 FROM sys.fulltext_catalogs WHERE is_default = 1)
    CREATE FULLTEXT CATALOG [ReportingFullTextCatalog] AS DEFAULT
GO

