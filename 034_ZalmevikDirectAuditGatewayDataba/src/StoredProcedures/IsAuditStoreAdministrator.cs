using System.Data;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// This stored procedure checks whether a user or the AuditStore administrator group contains
    ///     the AuditAdministrator access right for the given Audit Store.
    /// A user has to either be explicitly granted the AuditStoreAdministrator access, or belong to a group
    ///     that is granted the AuditStoreAdministrator access in order to return "true".
    /// </summary>
    public class IsAuditStoreAdministrator : GatewayStoredProcedure<
        IsAuditStoreAdministrator, 
        IsAuditStoreAdministrator.Input,
        IsAuditStoreAdministrator.Output,
        IsAuditStoreAdministrator.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, 
            int auditStoreId, 
            out bool result)
        {
            // Reject an incompatible client version before any store lookup is attempted.
            CheckVersion(clientVersion);

            // Result starts false, so a caller who is granted nothing, or whose check ends in a
            // SqlException, gets "false" rather than an unset output.
            result = false;
            try
            {
                AccessRight accessRight = new AccessRight();
                result = accessRight.IsAuditStoreAdministrator(auditStoreId);
            }
            catch (SqlException ex)
            {
                // Only SqlException is turned into a raised error; any other exception leaves the
                // procedure unhandled.
                RaiseError(ex);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                this.AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Result;
        }

        /// <summary>
        /// Each ordinal here must equal the index given in the InputMapping or OutputMapping of the
        /// matching field: 0 for the store id, 1 for the result.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId = 0,
            [Variable(Direction.Output)]
            Result = 1
        }
    }
}
