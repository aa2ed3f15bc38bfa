namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>Returns the SPN required to connect to the specified SQL Server instance</summary>
    public class AuditStoreDatabaseSqlInstanceGetRequiredSPNsV1
        : GatewayStoredProcedure<AuditStoreDatabaseSqlInstanceGetRequiredSPNsV1, AuditStoreDatabaseSqlInstanceGetRequiredSPNsV1.Input, AuditStoreDatabaseSqlInstanceGetRequiredSPNsV1.Output, AuditStoreDatabaseSqlInstanceGetRequiredSPNsV1.Variables>
    {
        /// <summary>Returns the SPN required to connect to the specified SQL Server instance</summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters)
        {
            // The version check happens outside the try block, so its failure is not passed to
            // RaiseError.
            CheckVersion(clientVersion);


            try
            {
                // Extract the connection string to use to connect to the audit store.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                // Create the connection that this command will execute on
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // The connection goes to the instance named by server and database, because
                    // that is the SQL instance whose SPNs are being reported.
                    connection.Open();

                    // Create the procedure using the partial object name
                    using (SqlCommand command = StoredProcedure<AuditStoreDatabaseSqlInstanceGetRequiredSPNsV1, Input, Output, Variables>.CreateCommand(connection, "SqlInstanceGetRequiredSPNs", true))
                    {
                        // Each returned row carries one required SPN together with its service
                        // account name and SID, matching the Output struct.
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SQL errors are converted; other exceptions pass through unchanged.
                RaiseError(e);
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            /// <summary>
            /// Mapping indexes follow the parameter order after clientVersion: server, database,
            /// then additional parameters.
            /// </summary>
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string AdditionalConnectionParameters;

            /// <summary>Constructor</summary>
            public Input(string server, string database, string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }


        /// <summary>Output</summary>
        public struct Output
        {
            [ColumnMapping]
            public string RequiredSPN;
            [ColumnMapping]
            public string ServiceAccount;
            [ColumnMapping]
            public byte[] ServiceAccountSid;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            [Variable(Direction.Input)]  ServerName,
            [Variable(Direction.Input)]  DatabaseName,
            [Variable(Direction.Input)]  AdditionalConnectionParameters,
        }

    }
}
