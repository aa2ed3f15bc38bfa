namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Class to get AuditStoreDatabase Patch Level stored procedures
    /// </summary>
    public class AuditStoreDatabasePatchLevelGet : GatewayStoredProcedure<AuditStoreDatabasePatchLevelGet, AuditStoreDatabasePatchLevelGet.Input, AuditStoreDatabasePatchLevelGet.Output, AuditStoreDatabasePatchLevelGet.Variables>
    {
        /// <summary>
        /// Executes AuditStoreDatabasePatchLevelGet stored procedure
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="database">Database name</param>
        /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
        /// <param name="patchLevel">Patch Level</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string server, 
            string database, 
            string additionalConnectionParameters, 
            out int patchLevel)
        {
            // Set the default value
            patchLevel = 0;

            // Let SqlException to bubble up as a RaiseError.
            try
            {
                // Get connection string
                string serverConnectionString = GetAuditStoreDatabaseConnectionString(
                    server, 
                    database,
                    additionalConnectionParameters);

                // The connection goes straight to the audit store database named by server and
                // database. It is closed before the catch below runs.
                using (SqlConnection conn = new SqlConnection(serverConnectionString))
                {
                    conn.Open();

                    // DatabasePatchLevelGet runs inside the audit store database, not in the
                    // gateway.
                    using (SqlCommand cmd = CreateCommand(conn, "DatabasePatchLevelGet", true))
                    {
                        // Int is fixed-length, so no size is set. The type must match
                        // OutputMapping(3, SqlDbType.Int) on Output.PatchLevel.
                        SqlParameter prPatchLevel = new SqlParameter("@PatchLevel", System.Data.SqlDbType.Int);
                        prPatchLevel.Direction = System.Data.ParameterDirection.Output;

                        cmd.Parameters.Add(prPatchLevel);

                        // Output parameters are filled only after the command finishes, so the
                        // read below must follow this call.
                        cmd.ExecuteNonQuery();

                        // The value is looked up through Variables.PatchLevel, so that enum member
                        // must keep describing this output.
                        SqlHelper.GetValue<int>(cmd, Variables.PatchLevel, ref patchLevel);
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is converted. If the call fails, patchLevel keeps the 0 it was
                // given above.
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
                // The three inputs take indexes 0 to 2. The output PatchLevel continues at index
                // 3.
                this.ServerName = server;
                this.DatabaseName  = database;
                this.AdditionalConnectionParameters  = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Output Parameters
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Patch Level
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int PatchLevel;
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
            /// Patch Level
            /// </summary>
            [Variable(Direction.Output)]
            PatchLevel
        }
    }
}
