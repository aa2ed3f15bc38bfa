/*
 * Deletes the permission row that links one saved query to one trustee SID, after checking the
 * client version and that the caller may change permissions on that query. The delete matches both
 * query id and SID through bound variables. It is followed by storing @@ROWCOUNT in the Count
 * output variable, which is then copied into the out argument. No trustee resolution or
 * user-account handling happens here, so a SID with no row yields a count of 0.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// This stored procedure is used to query permission delete.
    /// </summary>
    public class QueryPermissionRemove : GatewayStoredProcedure<QueryPermissionRemove, QueryPermissionRemove.Input, QueryPermissionRemove.Output, QueryPermissionRemove.Variables>
    {
        public struct Input
        {
            [InputMapping(0)] public int QueryId;
            [InputMapping(1)] public byte[] TrusteeSid;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="queryId">Query identifier.</param>
            /// <param name="trusteeSid">Trustee sid.</param>
            public Input(int queryId, byte[] trusteeSid)
            {
                QueryId = queryId;
                TrusteeSid = trusteeSid;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 2 follows the two input indices 0 and 1.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)] public int Count;
        }

        /// <summary>
        /// Stored procedure.
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="queryId">Query identifier.</param>
        /// <param name="trusteeSid">Trustee sid.</param>
        /// <param name="count">Delete count.</param>
        [SqlProcedure(Name = "QueryPermissionRemove")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);

            // Here count is assigned before the permission check, the reverse of
            // QueryPermissionAdd; both orders give it a value before a normal return.
            count = 0;
            if (!CanChangeQueryPermission(queryId))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionRemove stored procedure.");
            }

            // Both conditions must match. If several rows share the query id and SID, all are
            // removed and Count reports that number, for example 2, while a SID with no row gives
            // 0. @@ROWCOUNT is read in the statement right after the DELETE.
            var sql = Build(
                "DELETE FROM", typeof(QueryPermission),
                "WHERE", QueryPermission.QueryId, "=", Variables.QueryId,
                "AND", QueryPermission.TrusteeSid, "=", Variables.TrusteeSid,
                ";",
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (var command = CreateCommand(sql))
            {
                // Binds queryId and trusteeSid to the two input variables the WHERE clause uses.
                command.Parameters.AddRange(Parameters(new Input(queryId, trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Read after ExecuteAndSend so it reflects the delete that actually ran.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        #region Variables

        public enum Variables
        {
            [VariableAttribute(Direction.Input)] QueryId,
            [VariableAttribute(Direction.Input)] TrusteeSid,

            [VariableAttribute(Direction.Output)] Count,
        }

        #endregion
    }
}
