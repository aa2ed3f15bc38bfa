namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using System.Transactions;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Class to represent AuditStoreDatabase Integrity Check Enabled Status Set stored procedures
    /// </summary>
    public class AuditStoreDatabaseIntegrityCheckEnabledStatusSet : GatewayStoredProcedure<AuditStoreDatabaseIntegrityCheckEnabledStatusSet, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Input, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Output, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Variables>
    {
        /// <summary>
        /// Executes AuditStoreDatabaseIntegrityCheckEnabledStatusSet stored procedure
        /// </summary>
        /// <param name="auditStoreDatabaseId">AuditStoreDatabase ID</param>
        /// <param name="enabled">Whether integrity check is enabled</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            int auditStoreDatabaseId,
            bool enabled)
        {
            // Verify that current user has permission to manage audit store
            if (!CanManageAuditStore(AuditStoreDatabaseGetByIdV1.ExecuteNonQuery("context connection=true", new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId)).AuditStoreId))
            {
                // Authorisation resolves the ID to its audit store through
                // AuditStoreDatabaseGetByIdV1 on the context connection, so permission is per
                // audit store. This check comes before the audit store database is contacted.
                RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreDatabaseIntegrityCheckEnabledStatusSet stored procedure.");
            }

            // Let SqlException to bubble up as a RaiseError.
            try
            {
                // Get connection string
                string serverConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                // The connection string comes from the same ID that was just checked. The write
                // therefore lands on the database whose audit store was authorised.
                using (SqlConnection conn = new SqlConnection(serverConnectionString))
                {
                    conn.Open();

                    // DatabaseIntegrityCheckEnabledStatusSet runs inside the audit store database,
                    // not in the gateway.
                    using (SqlCommand cmd = CreateCommand(conn, "DatabaseIntegrityCheckEnabledStatusSet", true))
                    {
                        SqlParameter prEnabled = new SqlParameter("@Enabled", System.Data.SqlDbType.Bit);
                        prEnabled.Direction = System.Data.ParameterDirection.Input;
                        // The bool is sent as Bit: true becomes 1 and false becomes 0.
                        prEnabled.Value = enabled;
                        cmd.Parameters.Add(prEnabled);

                        // Execute the command
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is converted. A failure during the permission lookup above
                // happens outside this try.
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
            /// Enabled
            /// </summary>
            [InputMapping(1)]
            public bool Enabled;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="auditStoreDatabaseId">AuditStoreDatabase ID</param>
            /// <param name="enabled">Whether integrity check is enabled</param>
            public Input(int auditStoreDatabaseId, bool enabled)
            {
                // InputMapping indexes 0 and 1 follow the StoredProcedure parameter order,
                // auditStoreDatabaseId first.
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.Enabled = enabled;
            }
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
            /// Enabled
            /// </summary>
            [Variable(Direction.Input)]
            Enabled
        }
    }
}
