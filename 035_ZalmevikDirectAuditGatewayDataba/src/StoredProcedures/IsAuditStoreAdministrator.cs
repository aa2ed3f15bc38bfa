/*
 * Reports whether the calling account is an administrator of the given audit store. It checks the
 * client version first, then passes the question to AccessRight.IsAuditStoreAdministrator, and any
 * SqlException goes to RaiseError.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsAuditStoreAdministrator : GatewayStoredProcedure<IsAuditStoreAdministrator, IsAuditStoreAdministrator.Input, IsAuditStoreAdministrator.Output, IsAuditStoreAdministrator.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, out bool result)
        {
            CheckVersion(clientVersion);

            // C# requires the out parameter to be assigned on every path. That includes the path
            // where RaiseError returns without throwing, which then reports false.
            result = false;

            try
            {
                AccessRight accessRight = new AccessRight();
                result = accessRight.IsAuditStoreAdministrator(auditStoreId);
            }
            catch (SqlException ex)
            {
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
            /// <summary>
            /// Bit carries the bool out parameter to SQL; index 1 follows the single input at index
            /// 0.
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public Boolean Result;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Output)]
            Result
        }
    }
}
