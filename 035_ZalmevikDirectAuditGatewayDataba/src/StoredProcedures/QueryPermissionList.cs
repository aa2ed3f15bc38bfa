/*
 * A SQL CLR stored procedure that returns the QueryPermission rows of one query directly to the
 * calling client. After the client version check and a read-permission check on the query, it
 * builds a SELECT filtered on the QueryId variable. The result set goes back through
 * SqlContext.Pipe, and nothing is returned through parameters.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryPermissionList :
    	GatewayStoredProcedure<QueryPermissionList, QueryPermissionList.Input, QueryPermissionList.Output, QueryPermissionList.Variables>
    {
        #region Nested type: Input

        public struct Input
        {
            [InputMapping(0)] public int QueryId;

            public Input(int queryId)
            {
                QueryId = queryId;
            }
        }

        #endregion

        #region Nested type: Output
        
        public struct Output
        {
            /// <summary>
            /// ColumnMapping indexes 0–3 follow the SELECT list order below, with TrusteeSid first,
            /// so reordering one means reordering the other.
            /// </summary>
            [ColumnMapping(typeof(QueryPermission), 0)]
            public byte[] TrusteeSid;

            [ColumnMapping(typeof(QueryPermission), 1)]
            public int TrusteeType;

            [ColumnMapping(typeof(QueryPermission), 2)]
            public int QueryId;

            [ColumnMapping(typeof(QueryPermission), 3)]
            public int AccessRight;
        }

        #endregion

        #region Nested type: Variables

        public enum Variables
        {
            [Variable(Direction.Input)] QueryId
        };

        #endregion         

        #region Public methods
        
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]        
        [SqlProcedure(Name = "QueryPermissionList")]
        public static void StoredProcedure(string clientVersion, int queryId)
        {
            CheckVersion(clientVersion);

            if (!CanReadQuery(queryId))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionList stored procedure.");
            }

            // The query id is compared through the QueryId variable, whose value comes from the
            // parameters added below.
            string sql = Build(
                "SELECT",
                List(QueryPermission.TrusteeSid, QueryPermission.TrusteeType, QueryPermission.QueryId, QueryPermission.AccessRight),
                "FROM",
                typeof(QueryPermission),
                "WHERE",
                QueryPermission.QueryId,
                "=",
                Variables.QueryId);

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(queryId)));

                // Rows stream straight to the client as a result set, and the procedure itself
                // returns no value.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion
    }
}
