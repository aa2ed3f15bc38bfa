/*
 * Stores a new installation name in an audit store database after checking that the caller may
 * manage the audit store it belongs to. StoredProcedure first queries the gateway database over
 * the context connection for the AuditStoreId of the AuditStoreDatabase row whose server and
 * database match the arguments. That id goes to CanManageAuditStore. Only after that does the code
 * open a connection to the audit store database itself and call its DatabaseInstallationSet
 * procedure with the name. The lookup has to come first because the permission check takes an
 * audit store id, not the server and database names.
 */
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedures for Audit Store
    /// </summary>
    public partial class AuditStoreDatabaseInstallationSet : GatewayStoredProcedure<AuditStoreDatabaseInstallationSet, AuditStoreDatabaseInstallationSet.Input, AuditStoreDatabaseInstallationSet.Output, AuditStoreDatabaseInstallationSet.Variables>
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store server
            /// </summary>
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;

            /// <summary>
            /// Audit store database
            /// </summary>
            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            /// <summary>
            /// Installation Name
            /// </summary>
            [InputMapping((int)Variables.InstallationName)]
            public string InstallationName;

            /// <summary>
            /// Input parameter.
            /// </summary>
            /// <param name="server"></param>
            /// <param name="database"></param>
            /// <param name="installationName"></param>
            public Input(string server, string database, string installationName)
            {
                ServerName = server;
                DatabaseName = database;
                InstallationName = installationName;
            }
        }

        /// <summary>
        /// Local variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Cast to int for the input mappings: ServerName is 0, DatabaseName 1 and
            /// InstallationName 2.
            /// </summary>
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            InstallationName
        }

        /// <summary>
        /// Update installation Name in Audit Store Database.
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="installationName"></param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string installationName)
        {
            CheckVersion(clientVersion);
            // Build joins the keywords, columns and table type into one query; server and database
            // are passed as @Server and @Database parameters rather than placed in the text.
            string sql = Build(
                "SELECT", AuditStoreDatabase.AuditStoreId,
                "FROM", typeof(AuditStoreDatabase),
                "WHERE", AuditStoreDatabase.Server, "=", "@Server",
                "AND", AuditStoreDatabase.Database, "=", "@Database");

            int auditStoreId;
            // In SQL CLR the context connection is the calling session's own connection, so this
            // query reads the gateway's AuditStoreDatabase table, not the audit store.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
                {
                    command.Parameters.Add(new SqlParameter("@Server", SqlDbType.NVarChar)).Value = server;
                    command.Parameters.Add(new SqlParameter("@Database", SqlDbType.NVarChar)).Value = database;
                    // SingleRow tells SqlClient that only one row is wanted, and the first
                    // matching row supplies the id.
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        reader.Read();
                        // Column 0 is AuditStoreId, the only column selected.
                        auditStoreId = (int)reader[0];
                    }
                    SqlTrace.Trace(connection, "Result: {0}",auditStoreId);
                }
            }

            // Check permission
            if (!CanManageAuditStore(auditStoreId))
            {
                // The check uses the id found above, so it depends on the lookup having read a
                // row.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseInstallationSet stored procedure.");
            }

            // The try covers only the audit store call; a SqlException during the lookup above is
            // not passed to RaiseError.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection,
                        "DatabaseInstallationSet", true)
                    )
                    {
                        // Sent as an input NVarChar with no explicit size, so SqlClient sizes it
                        // from the value.
                        SqlParameter parameter = command.Parameters.Add(
                            new SqlParameter("@InstallationName", SqlDbType.NVarChar));
                        parameter.Direction = ParameterDirection.Input;
                        parameter.Value = installationName;

                        // ExecuteNonQuery is used because nothing is read back from
                        // DatabaseInstallationSet.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
