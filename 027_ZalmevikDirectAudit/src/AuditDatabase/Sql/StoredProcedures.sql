-- The CLR procedures run as {0}; schema version {1}.
DECLARE @IsAwsRds BIT = {2}
IF @IsAwsRds = 0 AND NOT EXISTS(SELECT 1 FROM sys.database_principals WHERE name = N'{0}')
    EXEC(N'CREATE USER [{0}] FROM LOGIN [{0}]')
GO

