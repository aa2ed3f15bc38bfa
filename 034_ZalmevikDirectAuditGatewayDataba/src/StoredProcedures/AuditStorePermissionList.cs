/*
 * Returns the permission entries of one audit store as a result set. After the client version
 * check, a SELECT of trustee sid, trustee type and access right, filtered on the store id, is sent
 * straight to the caller. Output describes one row of that result, column by column.
 * AuditStorePermissionSet also runs this procedure in-process to read the current trustee sids
 * before it rewrites them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStorePermissionList : GatewayStoredProcedure<AuditStorePermissionList, AuditStorePermissionList.Input, AuditStorePermissionList.Output, AuditStorePermissionList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            CheckVersion(clientVersion);

            string commandText = Build
                (
                    "SELECT", List(
                                AuditStorePermission.TrusteeSid,
                                AuditStorePermission.TrusteeType,
                                AuditStorePermission.AccessRight
                                ),
                    "FROM", typeof(AuditStorePermission), "WHERE",
                    AuditStorePermission.AuditStoreId, "=", Variables.AuditStoreId
                );

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // The store id reaches the query only as a parameter bound to the AuditStoreId
                // variable, never as text in the command.
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                // Rows go to the caller through the pipe. A store id with no permission rows
                // yields an empty result set rather than an error.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        public struct Input
        {
            [InputMapping(Ordinal = 0)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Each field is tied to the AuditStorePermission column it is read from, which is how
            /// in-process callers such as AuditStorePermissionSet receive typed rows.
            /// </summary>
            [ColumnMapping(typeof(AuditStorePermission), (int)AuditStorePermission.TrusteeSid)]
            public Byte[] TrusteeSid;
            [ColumnMapping(typeof(AuditStorePermission), (int)AuditStorePermission.TrusteeType)]
            public int TrusteeType;
            [ColumnMapping(typeof(AuditStorePermission), (int)AuditStorePermission.AccessRight)]
            public int AccessRight;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId
        }
    }
}
