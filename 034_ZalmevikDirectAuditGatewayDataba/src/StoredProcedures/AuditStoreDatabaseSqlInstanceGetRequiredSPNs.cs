/*
 * Runs an audit store database's SqlInstanceGetRequiredSPNs procedure and passes its command to
 * Execute, with no output parameters declared. Unlike the id-based calls, this one builds the
 * connection string from a server name and a database name through a different
 * GetAuditStoreDatabaseConnectionString overload. Output lists result columns with ColumnMapping
 * rather than output parameters: RequiredSPN, ServiceAccount and ServiceAccountSid. Variables
 * holds only the two inputs, ServerName at 0 and DatabaseName at 1.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseSqlInstanceGetRequiredSPNs : GatewayStoredProcedure<AuditStoreDatabaseSqlInstanceGetRequiredSPNs, AuditStoreDatabaseSqlInstanceGetRequiredSPNs.Input, AuditStoreDatabaseSqlInstanceGetRequiredSPNs.Output, AuditStoreDatabaseSqlInstanceGetRequiredSPNs.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database)
        {
            CheckVersion(clientVersion);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "SqlInstanceGetRequiredSPNs", true))
                    {
                        // No output parameters are added, so nothing is copied back in this
                        // method, and handling the result is left to Execute.
                        Execute(sqlCommand);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                RaiseError(e);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;

            [InputMapping(1)]
            public string DatabaseName;

            /// <summary>
            /// The constructor's argument names differ from the field names: server goes to
            /// ServerName and database to DatabaseName, matching mappings 0 and 1.
            /// </summary>
            public Input(string server, string database)
            {
                this.ServerName = server;
                this.DatabaseName = database;
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public string RequiredSPN;

            [ColumnMapping]
            public string ServiceAccount;

            [ColumnMapping]
            public byte[] ServiceAccountSid;
        }

        public enum Variables
        {
            // Parameters.
            [Variable(Direction.Input)]
            ServerName = 0,

            [Variable(Direction.Input)]
            DatabaseName = 1,
        }

    }

}
