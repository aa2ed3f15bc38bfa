-- Version 1 audit database: the roles the procedures are granted to. {{0}} database.
USE [{0}]
GO

IF DATABASE_PRINCIPAL_ID(N'collector') IS NULL CREATE ROLE [collector]
IF DATABASE_PRINCIPAL_ID(N'managementdb') IS NULL CREATE ROLE [managementdb]
IF DATABASE_PRINCIPAL_ID(N'setup_user') IS NULL CREATE ROLE [setup_user]
GO

