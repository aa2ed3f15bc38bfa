namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using System.Transactions;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Class to represent AuditStoreDatabase Enabled Status Get stored procedures
    /// </summary>
    public class AuditStoreDatabaseIntegrityCheckEnabledStatusGet : GatewayStoredProcedure<AuditStoreDatabaseIntegrityCheckEnabledStatusGet, AuditStoreDatabaseIntegrityCheckEnabledStatusGet.Input, AuditStoreDatabaseIntegrityCheckEnabledStatusGet.Output, AuditStoreDatabaseIntegrityCheckEnabledStatusGet.Variables>
    {
        /// <summary>
        /// Executes AuditStoreDatabaseIntegrityCheckEnabledStatusGet stored procedure
        /// </summary>
        /// <param name="auditStoreDatabaseId">AuditStoreDatabase ID</param>
        /// <param name="enabled">Whether integrity check is enabled</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            int auditStoreDatabaseId, 
            out bool enabled)
        {
            // Set the default value
            enabled = false;
            
            // Let SqlException to bubble up as a RaiseError.
            try
            {
                // Get connection string
                string serverConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                // The connection string is resolved from the ID alone, unlike the variants that
                // take server, database and additional connection parameters.
                using (SqlConnection conn = new SqlConnection(serverConnectionString))
                {
                    conn.Open();

                    using (SqlCommand cmd = CreateCommand(conn, "DatabaseIntegrityCheckEnabledStatusGet", true))
                    {
                        // Bit is fixed-length, so no size is needed for this output parameter.
                        SqlParameter prEnabled = new SqlParameter("@Enabled", System.Data.SqlDbType.Bit);
                        prEnabled.Direction = System.Data.ParameterDirection.Output;

                        cmd.Parameters.Add(prEnabled);

                        // The output value exists only after execution, so the read below must
                        // stay after this call.
                        cmd.ExecuteNonQuery();

                        SqlHelper.GetValue<bool>(cmd, Variables.Enabled, ref enabled);
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is converted. If execution fails, enabled keeps the false it
                // was given above.
                RaiseError(se);
            }
        }

        /// <summary>
        /// Input parameters
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// AuditStoreDatabase ID
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreDatabaseId;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="auditStoreDatabaseId">AuditStoreDatabase ID</param>
            public Input(int auditStoreDatabaseId)
            {
                // Only index 0 is used for input. The Output.Enabled mapping continues at index 1.
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
            }
        }

        /// <summary>
        /// Output Parameters
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// enabled
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Enabled;
        }

        /// <summary>
        /// Defines the output variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// AuditStoreDatabase ID
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreDatabaseId,

            /// <summary>
            /// Enabled status
            /// </summary>
            [Variable(Direction.Output)]
            Enabled
        }
    }
}
