/*
 * Returns the access right the calling login has on one saved query by ORing
 * QueryPermission.AccessRight across rows for that query whose TrusteeSid is in the LoginToken
 * list. The query id enters as an input variable from the Input struct, and the output variable
 * starts at 0 in the batch. After ExecuteAndSend, the accumulated value is copied into the out
 * argument. QueryPermissionAdd, QueryPermissionRemove and QueryPermissionSet write the same
 * QueryPermission table that this procedure reads.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// This stored procedure is used to get audit saved query access right.
    /// </summary>
    public class GetQueryPermission : GatewayStoredProcedure<GetQueryPermission, GetQueryPermission.Input, GetQueryPermission.Output, GetQueryPermission.Variables>
    {
        public struct Input
        {
            /// <summary>
            /// Index 0 for the query id; the output's index 1 follows it.
            /// </summary>
            [InputMapping(0)] public int QueryId;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="queryId">Query identifier.</param>
            public Input(int queryId)
            {
                QueryId = queryId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)] public int AccessRight;
        }

        /// <summary>
        /// Stored procedure.
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="queryId">Query identifier.</param>
        /// <param name="accessRight">Access right.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId, out int accessRight)
        {
            CheckVersion(clientVersion);

            accessRight = 0;

            // With one row granting 1 and another granting 6 for the same query, the result is 7.
            // Rows for other query ids are excluded by the WHERE even if the trustee matches, and
            // no matching row leaves 0.
            var sql = Build(
                "SET", Variables.AccessRight, "=", accessRight,
                "SELECT", Variables.AccessRight, "=", Variables.AccessRight, "|", QueryPermission.AccessRight,
                "FROM", typeof(QueryPermission),
                "WHERE", QueryPermission.QueryId, "=", Variables.QueryId,
                "AND", QueryPermission.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (var command = CreateCommand(sql))
            {
                // Passing queryId through Input binds it to the QueryId variable used in the WHERE
                // clause.
                command.Parameters.AddRange(Parameters(new Input(queryId)));
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.AccessRight, ref accessRight);
            }
        }

        #region Variables

        public enum Variables
        {
            /// <summary>
            /// Input variable referenced by the WHERE clause; AccessRight below receives the fold.
            /// </summary>
            [VariableAttribute(Direction.Input)] QueryId,

            [VariableAttribute(Direction.Output)] AccessRight,
        }

        #endregion
    }
}
