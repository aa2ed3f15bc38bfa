/*
 * Returns every permission row for one query, streaming TrusteeSid, TrusteeType, QueryId and
 * AccessRight to the caller. After the client version check, only read access to the query is
 * required; the add and remove procedures require change rights instead. The WHERE clause compares
 * the QueryId column with the QueryId variable. Parameters fills that variable from an Input built
 * from the argument.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryPermissionList : GatewayStoredProcedure<QueryPermissionList, QueryPermissionList.Input, QueryPermissionList.Output, QueryPermissionList.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int QueryId;

            public Input(int queryId)
            {
                QueryId = queryId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The Output members are in the same order as the SELECT columns below, so each result
            /// column lines up with one field.
            /// </summary>
            [ColumnMapping(typeof(QueryPermission), (int)QueryPermission.TrusteeSid)]
            public byte[] TrusteeSid;

            [ColumnMapping(typeof(QueryPermission), (int)QueryPermission.TrusteeType)]
            public int TrusteeType;

            [ColumnMapping(typeof(QueryPermission), (int)QueryPermission.QueryId)]
            public int QueryId;

            [ColumnMapping(typeof(QueryPermission), (int)QueryPermission.AccessRight)]
            public int AccessRight;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            QueryId
        }

        [SqlProcedure(Name = "QueryPermissionList")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId)
        {
            CheckVersion(clientVersion);

            if (!CanReadQuery(queryId))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionList stored procedure.");
            }

            // No output variables are declared, so the caller gets data only through the streamed
            // result set.
            string sql = Build(
                 "SELECT", List(Tables.QueryPermission.TrusteeSid,
                                Tables.QueryPermission.TrusteeType,
                                Tables.QueryPermission.QueryId,
                                Tables.QueryPermission.AccessRight),
                 "FROM", typeof(QueryPermission),
                 "WHERE", Tables.QueryPermission.QueryId, "=", Variables.QueryId);

            //
            // Output result by sending it back to pipe. This is a required step for each select SP
            //
            using (SqlCommand cmd = CreateCommand(sql))
            {
                // A query with no permission rows yields an empty result set rather than an error.
                cmd.Parameters.AddRange(Parameters(new Input(queryId)));
                // ExecuteAndSend streams the rows to the client; no result set is built in memory.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }

        }
    }
}
