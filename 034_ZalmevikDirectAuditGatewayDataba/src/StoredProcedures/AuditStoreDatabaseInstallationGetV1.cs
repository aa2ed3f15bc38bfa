namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Class to represent AuditStoreDatabase Installation Name Get stored procedures
    /// </summary>
    public class AuditStoreDatabaseInstallationGetV1 : GatewayStoredProcedure<AuditStoreDatabaseInstallationGetV1, AuditStoreDatabaseInstallationGetV1.Input, AuditStoreDatabaseInstallationGetV1.Output, AuditStoreDatabaseInstallationGetV1.Variables>
    {
        /// <summary>
        /// Executes AuditStoreDatabaseInstallationGet stored procedure
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="database">Database name</param>
        /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
        /// <param name="installationName">Installation Name</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out string installationName)
        {
            // Set the default value
            installationName = string.Empty;

            // Let SqlException to bubble up as a RaiseError.
            try
            {
                // Get connection string
                string serverConnectionString = GetAuditStoreDatabaseConnectionString(
                    server,
                    database,
                    additionalConnectionParameters);

                // The connection goes straight to the audit store database named by server and
                // database, not the gateway context connection. By the time the catch below runs,
                // the using block has already closed it.
                using (SqlConnection conn = new SqlConnection(serverConnectionString))
                {
                    conn.Open();

                    // DatabaseInstallationGet is called in the audit store database, not in the
                    // gateway database.
                    using (SqlCommand cmd = CreateCommand(conn, "DatabaseInstallationGet", true))
                    {
                        // The size 64 must match OutputMapping(3, NVarChar, 64) on
                        // Output.InstallationName. For an output NVarChar the size caps the
                        // characters read back, so a longer name from the procedure comes back cut
                        // to 64.
                        SqlParameter prInstallationName = new SqlParameter(
                            "@InstallationName",
                            SqlDbType.NVarChar,
                            64);
                        // Without the Output direction, the value set inside the procedure would
                        // never be copied back to this parameter.
                        prInstallationName.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(prInstallationName);

                        // Output parameter values are filled only once the command has finished,
                        // so the read below must stay after this call.
                        cmd.ExecuteNonQuery();

                        SqlHelper.GetValue<string>(cmd, Variables.InstallationName, ref installationName);
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is converted into RaiseError. Any other exception type leaves
                // this method unchanged.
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
            /// Constructor
            /// </summary>
            /// <param name="server">Server name</param>
            /// <param name="database">Database name</param>
            /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
            public Input(string server, string database, string additionalConnectionParameters)
            {
                // Fields map by InputMapping index 0, 1, 2, in the same order as the
                // StoredProcedure parameters. The output InstallationName takes the next index, 3.
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Output Parameters
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Installation Name
            /// </summary>
            [OutputMapping(3, SqlDbType.NVarChar, 64)]
            public string InstallationName;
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
            [Variable(Direction.Output)]
            InstallationName,
        }
    }
}
