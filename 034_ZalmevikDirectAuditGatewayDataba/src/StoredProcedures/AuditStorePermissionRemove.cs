/*
 * Deletes the permission rows of one trustee on one audit store. After the version check and the
 * same change-permission check used by the add procedure, a DELETE matching both the store id and
 * the trustee sid runs. @@ROWCOUNT is then returned through count. Input feeds the two key values
 * into SQL variables, and Output maps Count to the out argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStorePermissionRemove : GatewayStoredProcedure<AuditStorePermissionRemove, AuditStorePermissionRemove.Input, AuditStorePermissionRemove.Output, AuditStorePermissionRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditStorePermission(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStorePermissionRemove stored procedure.");
            }

            // Both conditions must match, so other trustees on the store and the same trustee on
            // other stores are untouched. Count is 0 when no row matched and is greater than 1
            // when the table holds several rows for that pair.
            string commandText = Build(
                "DELETE FROM", typeof(AuditStorePermission),
                "WHERE",
                AuditStorePermission.AuditStoreId, "=", Variables.AuditStoreId,
                "AND", 
                AuditStorePermission.TrusteeSid, "=", Variables.TrusteeSid,
                "SET", Variables.Count, "=@@ROWCOUNT"
                );

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(cmd);


                // count is set only after the command has run, just before the output variable is
                // read into it.
                count = 0;
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Ordinals 0 and 1 follow the arguments after clientVersion. Output.Count uses ordinal
            /// 2, the position of the out argument.
            /// </summary>
            [InputMapping(Ordinal = 0)]
            public int AuditStoreId;
            [InputMapping(Ordinal = 1)]
            public Byte[] TrusteeSid;

            public Input(int auditStoreId, byte[] trusteeSid)
            {
                AuditStoreId = auditStoreId;
                TrusteeSid = trusteeSid;
            }
        }

        public struct Output
        {
            [OutputMapping(Ordinal = 2, DbType = SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            TrusteeSid,
            [Variable(Direction.Output)]
            Count
        }
    }
}
