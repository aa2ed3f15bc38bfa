/*
 * Deletes the permission rows for one trustee SID on one query and reports how many were removed.
 * The version check comes first, then change rights on the query are required. Unlike the add
 * procedure, the SID is not resolved to an account name first, so any stored SID bytes can be
 * matched and deleted.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryPermissionRemove : GatewayStoredProcedure<QueryPermissionRemove, QueryPermissionRemove.Input, QueryPermissionRemove.Output, QueryPermissionRemove.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int QueryId;
            [InputMapping(1)]
            public byte[] TrusteeSid;

            public Input(int queryId, byte[] trusteeSid)
            {
                QueryId = queryId;
                TrusteeSid = trusteeSid;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            QueryId,
            [Variable(Direction.Input)]
            TrusteeSid, 
            [Variable(Direction.Output)]
            Count
        }

        [SqlProcedure(Name = "QueryPermissionRemove")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);

            // This is assigned before the permission check, so the out parameter already holds 0
            // on every path that follows.
            count = 0;
            if(!CanChangeQueryPermission(queryId)) {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionRemove stored procedure.");
            }

            // Both QueryId and TrusteeSid must match, so other trustees on the same query are
            // untouched. @@ROWCOUNT then gives the number deleted, which is 0 when no row matched.
            string sql = Build(
                "DELETE FROM", typeof(QueryPermission),
                    "WHERE", Tables.QueryPermission.QueryId, "=", Variables.QueryId,
                    "AND", Tables.QueryPermission.TrusteeSid, "=", Variables.TrusteeSid, ";",
                    "SET", Variables.Count, "=@@ROWCOUNT");

            using(SqlCommand cmd = CreateCommand(sql)) {
                cmd.Parameters.AddRange(Parameters(new Input(queryId, trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Read back after execution; it stays 0 if nothing matched.
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }
    }
}
