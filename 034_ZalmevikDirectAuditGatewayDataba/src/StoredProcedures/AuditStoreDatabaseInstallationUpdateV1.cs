namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using System.Transactions;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Class to represent AuditStoreDatabase Installation Name Update stored procedures
    /// </summary>
    public class AuditStoreDatabaseInstallationUpdateV1 : GatewayStoredProcedure<AuditStoreDatabaseInstallationUpdateV1, AuditStoreDatabaseInstallationUpdateV1.Input, AuditStoreDatabaseInstallationUpdateV1.Output, AuditStoreDatabaseInstallationUpdateV1.Variables>
    {
        /// <summary>
        /// Executes AuditStoreDatabaseInstallationUpdate stored procedure
        /// </summary>
        /// <param name="clientVersion">Server client version</param>
        /// <param name="server">Server name</param>
        /// <param name="database">Database name</param>
        /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
        /// <param name="installationName">Installation Name</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string database,
            string additionalConnectionParameters,
            string installationName)
        {
            CheckVersion(clientVersion);

            // Verify that current user has permission to manage audit store
            if (!CanManageAuditStore(GetAuditStoreId(server, database)))
            {
                RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreDatabaseInstallationUpdateV1 stored procedure.");
            }

            // Let SqlException to bubble up as a RaiseError.
            try
            {
                // Get connection string
                string serverConnectionString = GetAuditStoreDatabaseConnectionString(
                    server,
                    database,
                    additionalConnectionParameters);

                // Get a SqlClient Command
                using (SqlConnection conn = new SqlConnection(serverConnectionString))
                {
                    conn.Open();

                    using (SqlCommand cmd = CreateCommand(conn, "DatabaseInstallationUpdate", true))
                    {
                        SqlParameter prInstallationName = new SqlParameter(
                            "@InstallationName", System.Data.SqlDbType.NVarChar);
                        prInstallationName.Direction = System.Data.ParameterDirection.Input;
                        prInstallationName.Value = installationName;
                        cmd.Parameters.Add(prInstallationName);

                        // Execute the command
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException se)
            {
                RaiseError(se);
            }
        }

        /// <summary>
        /// Input parameters
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Server name
            /// </summary>
            [InputMapping(0)]
            public string ServerName;

            /// <summary>
            /// Database name
            /// </summary>
            [InputMapping(1)]
            public string DatabaseName;

            /// <summary>
            /// Additional Connection Parameters
            /// </summary>
            [InputMapping(2)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Installation Name
            /// </summary>
            [InputMapping(3)]
            public string InstallationName;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="server">Server name</param>
            /// <param name="database">Database name</param>
            /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
            /// <param name="installationName">Installation Name</param>
            public Input(string server, string database, string additionalConnectionParameters, string installationName)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.InstallationName = installationName;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Defines the output variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Server name
            /// </summary>
            [Variable(Direction.Input)]
            ServerName,

            /// <summary>
            /// Database name
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseName,

            /// <summary>
            /// Additional Connection Parameters
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// Installation Name
            /// </summary>
            [Variable(Direction.Input)]
            InstallationName,
        }
    }
}
