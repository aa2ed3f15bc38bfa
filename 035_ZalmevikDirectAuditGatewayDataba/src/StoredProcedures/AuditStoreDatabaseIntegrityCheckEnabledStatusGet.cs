using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.CommonMessages.DataContracts;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get integrity check enabled status.
    /// </summary>
    public class AuditStoreDatabaseIntegrityCheckEnabledStatusGet : GatewayStoredProcedure<AuditStoreDatabaseIntegrityCheckEnabledStatusGet, AuditStoreDatabaseIntegrityCheckEnabledStatusGet.Input, AuditStoreDatabaseIntegrityCheckEnabledStatusGet.Output, AuditStoreDatabaseIntegrityCheckEnabledStatusGet.Variables>
    {
        /// <summary>
        /// Get integrity check enabled status.
        /// </summary>
        /// <param name="auditStoreDatabaseId">Id of audit store database</param>
        /// <param name="enabled">True if integrity check is enabled. Otherwise false.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(int auditStoreDatabaseId, out bool enabled)
        {
            // enabled starts as false, so the out parameter has a value when a SqlException goes
            // to RaiseError before the read.
            enabled = false;

            try
            {
                // This procedure takes no clientVersion, so there is no CheckVersion call before
                // connecting.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // call the stored procedure in the audit store database
                    using (var sqlCommand = CreateCommand(connection, "DatabaseIntegrityCheckEnabledStatusGet", true))
                    {
                        // output parameters
                        var parameterExecuted = new SqlParameter("@Enabled", SqlDbType.Bit)
                        {
                            Direction = ParameterDirection.Output
                        };
                        // @Enabled is declared Bit and read back as a bool through
                        // Variables.Enabled, which matches OutputMapping(1).
                        sqlCommand.Parameters.Add(parameterExecuted);

                        // execute
                        sqlCommand.ExecuteNonQuery();

                        // get output values
                        SqlHelper.GetValue(sqlCommand, Variables.Enabled, ref enabled);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is routed to RaiseError. Other exceptions propagate unchanged.
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Id of audit store database
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreDatabaseId;

            /// <summary>
            /// Constructor .
            /// </summary>
            /// <param name="auditStoreDatabaseId">Id of audit store database</param>
            public Input(int auditStoreDatabaseId)
            {
                // The index 0 mapping is auditStoreDatabaseId, the first stored procedure
                // parameter.
                AuditStoreDatabaseId = auditStoreDatabaseId;
            }
        }

        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Enabled status
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Enabled;
        }

        /// <summary>
        /// The variables.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Id of audit store database
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreDatabaseId,

            /// <summary>
            /// Enabled status
            /// </summary>
            [Variable(Direction.Output)]
            Enabled,
        }
    }
}
