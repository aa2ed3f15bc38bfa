-- Management database: server part. {{0}} database, {{1}} data file folder, {{2}} log file folder.
-- The database is created only when it does not exist yet; an empty folder leaves the file to
-- the server's default location.
USE [master]
GO

EXEC sp_configure 'clr enabled', 1
RECONFIGURE
GO

IF DB_ID(N'{0}') IS NULL
BEGIN
    DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE [{0}]'
    IF N'{1}' <> N'' AND N'{2}' <> N''
        SET @sql = @sql + N' ON PRIMARY (NAME = N''{0}'', FILENAME = N''{1}\{0}.mdf'') LOG ON (NAME = N''{0}_log'', FILENAME = N''{2}\{0}_log.ldf'')'
    EXEC(@sql)
END
GO

ALTER DATABASE [{0}] SET RECOVERY SIMPLE
GO

