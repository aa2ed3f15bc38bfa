//
// Module Name:
//
//      DatabaseExistsV1.cs
//
// Abstract:
//
//      Stored Procedure: DatabaseExistsV1
//      Stored procedure to check the existence of database.
//

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Common.SqlClr;


    /// <summary>
    /// Stored procedure DatabaseExistsV1.
    /// Stored procedure to check the existence of database.
    /// </summary>
    /// Minimal translation of the Transact-SQL code:
    /// CREATE PROCEDURE [dbo].[DatabaseExistsV1]
    ///  @ServerName nvarchar(4000),
    ///  @DatabaseName nvarchar(4000),
    ///  @AdditionalConnectionParameters nvarchar(4000),
    ///  @Exists bit OUT
    /// WITH EXECUTE AS OWNER
    /// AS
    /// BEGIN
    ///  DECLARE @StringToExecute nvarchar(MAX)
    ///  SET @Exists = 0
    ///  DECLARE @name sysname;
    ///  SELECT @StringToExecute = 'SELECT @name = name FROM [' + @ServerName + '].['
    ///    + @AdditionalConnectionParameters + '].[master].[sys].[databases]
    ///    WHERE name = @DatabaseName'
    ///  EXEC sp_executesql @StringToExecute, N'@name sysname OUT, @DatabaseName sysname', @name OUT, @DatabaseName
    ///  IF (@name IS NOT NULL)
    ///   SET @Exists = 1
    /// END
    public class DatabaseExistsV1 :
        GatewayStoredProcedure<
            DatabaseExistsV1,
            DatabaseExistsV1.Input,
            DatabaseExistsV1.Output,
            DatabaseExistsV1.Variables
        >
    {
        /// <summary>
        /// Runs as local system and may be executed by users. The version is checked before
        /// anything else.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string database,
            string additionalConnectionParameters,
            out bool exists)
        {
            // verify client version
            CheckVersion(clientVersion);
            // false is required for the out parameter and is the answer left if a SqlException is
            // caught.
            exists = false;
            try
            {
                // Cannot use GetAuditStoreDatabaseConnectionString since it will query PropertySet table
                string connectionString = GetAuditStoreDatabaseConnectionString(server, null, additionalConnectionParameters);
                // Give a chance for encrypted parameters to be decrypted by GetAuditStoreDatabaseConnectionString.
                // Calling this function with a non existing database to avoid destructive operation and just
                // to decrypt encrypted connection parameters.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // The name is compared through a parameter, so its characters are matched
                    // literally and never become part of the SQL text.
                    using (SqlCommand procCommand = CreateCommand(
                        connection, 
                        @"SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = @dbname")
                    )
                    {
                        // Whether the match is case-sensitive depends on the collation of the
                        // instance.
                        procCommand.Parameters.AddWithValue("@dbname", database);
                        // ExecuteScalar returns null when no row matches, and the as cast also
                        // turns a DBNull result into null.
                        string databaseName = procCommand.ExecuteScalar() as string;
                        // The trace runs before the check, so a missing database is logged with an
                        // empty name.
                        SqlTrace.Trace(connection, "DatabaseExistsV1 name: {0}", databaseName);
                        // Any non-empty name counts as found.
                        if (!string.IsNullOrEmpty(databaseName))
                        {
                            exists = true;
                        }
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Sql Input structure.
        /// See documentation for DatabaseExistsV1.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Indexes 0 to 2 match the T-SQL parameter order and the Variables values.
            /// </summary>
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string AdditionalConnectionParameters;
            public Input(
                string server,
                string database,
                string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Sql Output structure.
        /// See documentation for DatabaseExistsV1.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Index 3 follows the three inputs and equals Variables.Exists.
            /// </summary>
            [OutputMapping(3, System.Data.SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Values must stay equal to the mapping indexes.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            DatabaseName = 1,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters = 2,
            [Variable(Direction.Output)]
            Exists = 3
        };
    }
}
