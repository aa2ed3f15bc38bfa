using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Set integrity check enabled status.
    /// </summary>
    public class AuditStoreDatabaseIntegrityCheckEnabledStatusSet : GatewayStoredProcedure<AuditStoreDatabaseIntegrityCheckEnabledStatusSet, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Input, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Output, AuditStoreDatabaseIntegrityCheckEnabledStatusSet.Variables>
    {
        /// <summary>
        /// Set integrity check enabled status.
        /// </summary>
        /// <param name="auditStoreDatabaseId">Id of audit store database</param>
        /// <param name="enabled">Specify true to enable integrity check. Otherwise false.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(int auditStoreDatabaseId, bool enabled)
        {
            // Permission is checked per audit store, but only a database id is given.
            // AuditStoreDatabaseGetByIdV1 runs over the context connection to get the owning
            // AuditStoreId, and that happens before any connection to the audit store database.
            if (!CanManageAuditStore(StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                @"context connection=true", new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId)).AuditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseIntegrityCheckEnabledStatusSet stored procedure.");
            }

            try
            {
                // The connection string is resolved only after the permission check passes.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // call the stored procedure in the audit store database
                    using (var sqlCommand = CreateCommand(connection, "DatabaseIntegrityCheckEnabledStatusSet", true))
                    {
                        // input parameter
                        var parameterEnabled = new SqlParameter("@Enabled", SqlDbType.Bit)
                        {
                            Direction = ParameterDirection.Input,
                            Value = enabled
                        };
                        // The bool is sent as a Bit. It is the only argument to
                        // DatabaseIntegrityCheckEnabledStatusSet.
                        sqlCommand.Parameters.Add(parameterEnabled);

                        // execute
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is routed to RaiseError. Other exceptions leave the procedure
                // unchanged.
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
            /// Specify true to enable integrity check. false to disable integrity check.
            /// </summary>
            [InputMapping(1)]
            public bool Enabled;

            /// <summary>
            /// Constructor .
            /// </summary>
            /// <param name="auditStoreDatabaseId">Id of audit store database</param>
            /// <param name="enabled">Specify true to enable integrity check. Otherwise false.</param>
            public Input(int auditStoreDatabaseId, bool enabled)
            {
                // The indices 0 and 1 follow the stored procedure's parameter order.
                AuditStoreDatabaseId = auditStoreDatabaseId;
                Enabled = enabled;
            }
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
            /// Enabled
            /// </summary>
            [Variable(Direction.Input)]
            Enabled,
        }
        /// <summary>
        /// The procedure returns nothing, but the base class's generic signature still needs an
        /// Output type.
        /// </summary>
        public struct Output { }
    }
}
