namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System.Data.SqlClient;
    using System.Security.Principal;

    /// <summary>
    /// Stored procedure for checking whether the audit store database exists.
    /// </summary>
    public class AuditStoreDatabaseExists
        : GatewayStoredProcedure<AuditStoreDatabaseExists, AuditStoreDatabaseExists.Input, AuditStoreDatabaseExists.Output, AuditStoreDatabaseExists.Variables>
    {
        /// <summary>
        /// Connect to the Gateway database and return if the given audit store database exists.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out bool exists)
        {
            // The version check runs before any query so a mismatched client gets no data.
            CheckVersion(clientVersion);

            // The match needs both server and database to be equal; the result is written to the
            // Exists output parameter rather than returned as rows.
            string sql = Build("IF EXISTS(SELECT 1 FROM", typeof(AuditStoreDatabase), "WHERE", AuditStoreDatabase.Server, "=", Variables.Server, "AND", AuditStoreDatabase.Database, "=", Variables.Database, ")", "SET", Variables.Exists, "=", "1", "ELSE", "SET", Variables.Exists, "=", "0");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(server, database)));

                // ExecuteAndSend runs the statement on the context connection; the statement sends
                // no rows, only sets the output parameter.
                SqlContext.Pipe.ExecuteAndSend(command);

                // exists is set first so it holds false if GetValue finds no value to copy.
                exists = false;
                // The output parameter is read back after execution, since it is only filled once
                // the statement has run.
                SqlHelper.GetValue<bool>(command, Variables.Exists, ref exists);
            }
        }

        /// <summary>
        /// Input parameters for stored procedure AuditStoreDatabaseExists
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Database server name
            /// </summary>
            [InputMapping(0)]
            public string Server;

            /// <summary>
            /// Database name
            /// </summary>
            [InputMapping(1)]
            public string Database;

            /// <summary>
            /// Input parameters for stored procedure AuditStoreDatabaseExists
            /// </summary>
            public Input(string server, string database)
            {
                Server = server;
                Database = database;
            }
        }

        /// <summary>
        /// Outputs for stored procedure AuditStoreDatabaseExists
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Database exists
            /// </summary>
            [OutputMapping(2, System.Data.SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Enumeration values mapping variable names used to reference the parameters in the underlying query
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Maps to Server parameter
            /// </summary>
            [Variable(Direction.Input)]
            Server = 0,

            /// <summary>
            /// Maps to Database parameter
            /// </summary>
            [Variable(Direction.Input)]
            Database = 1,

            /// <summary>
            /// Maps to Exists parameter
            /// </summary>
            [Variable(Direction.Output)]
            Exists = 2,
        };
    }
}
