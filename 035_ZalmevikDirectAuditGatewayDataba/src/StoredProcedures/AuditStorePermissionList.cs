/*
 * Returns the permission entries recorded for one audit store, read from the AuditStorePermission
 * table. The command comes from CreateCommand(sql), and this procedure opens no connection of its
 * own, unlike the trace procedures. Build assembles the SQL text from keywords, column references
 * and a Variables member, and Parameters supplies the value from an Input struct. The rows go to
 * the caller through SqlContext.Pipe.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

//System.Transactions.dll
using System.Transactions;

using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Views;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStorePermissionList : GatewayStoredProcedure<AuditStorePermissionList, AuditStorePermissionList.Input, AuditStorePermissionList.Output, AuditStorePermissionList.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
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
            [ColumnMapping(typeof(AuditStorePermission), 1)]
            public byte[] TrusteeSid;
            [ColumnMapping(typeof(AuditStorePermission), 2)]
            public int TrusteeType;
            [ColumnMapping(typeof(AuditStorePermission), 3)]
            public int AccessRight;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            CheckVersion(clientVersion);

            // For auditStoreId = 7, the query keeps only rows whose AuditStoreId column equals 7
            // and returns their TrusteeSid, TrusteeType and AccessRight columns in that order.
            string sql = Build(
                "SELECT",
                List(
                    AuditStorePermission.TrusteeSid,
                    AuditStorePermission.TrusteeType,
                    AuditStorePermission.AccessRight
                    ),
                "FROM",
                typeof(AuditStorePermission),
                "WHERE",
                AuditStorePermission.AuditStoreId,
                "=",
                Variables.AuditStoreId
                );

            using (SqlCommand cmd = CreateCommand(sql))
            {
                // Parameters reads the Input struct, whose InputMapping(0) field lines up with
                // Variables.AuditStoreId, to supply the value the WHERE clause compares against.
                cmd.Parameters.AddRange(Parameters(new AuditStorePermissionList.Input(auditStoreId)));

                // ExecuteAndSend runs the command and streams its rows directly to the client of
                // this CLR procedure.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
