/*
 * A SQL CLR stored procedure that adds one permission row for a trustee on a saved query to the
 * QueryPermission table and returns the affected row count. The nested Input, Output and Variables
 * types describe the procedure's values to the GatewayStoredProcedure base, whose Build,
 * Parameters and CreateCommand helpers turn them into SQL text and parameters. The steps run in
 * order: client version check, permission check on the query, trustee name resolution, then the
 * insert.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class QueryPermissionAdd :
            GatewayStoredProcedure<QueryPermissionAdd, QueryPermissionAdd.Input, QueryPermissionAdd.Output, QueryPermissionAdd.Variables>
    {
                #region Nested type: Input

        /// <summary>
        /// The InputMapping indexes 0–3 and the OutputMapping index 4 follow the order of the
        /// Variables members, so keep all three aligned when adding a value.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int QueryId;

            [InputMapping(1)]
            public byte[] TrusteeSid;

            [InputMapping(2)]
            public int TrusteeType;

            [InputMapping(3)]
            public int AccessRight;

            public Input(int queryId, byte[] trusteeSid, int trusteeType, int accessRight)
            {
                QueryId = queryId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
                AccessRight = accessRight;
            }
        }

        #endregion        

        #region Nested class: Output

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }

        #endregion

        #region Nested type: Variables

        public enum Variables
        {
            [Variable(Direction.Input)]
            QueryId,

            [Variable(Direction.Input)]
            TrusteeSid,

            [Variable(Direction.Input)]
            TrusteeType,

            [Variable(Direction.Input)]
            AccessRight,

            [Variable(Direction.Output)]
            Count
        }

        #endregion  

        #region Public methods

        /// <summary>
        /// Add a permission to the permission list of a query.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "QueryPermissionAdd")]
        public static void StoredProcedure(string clientVersion, int queryId, byte[] trusteeSid, int trusteeType, int accessRight, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeQueryPermission(queryId))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionAdd stored procedure.");
            }

            // The out parameter is set before the trustee check, so it holds 0 until the row count
            // is read back after the insert.
            count = 0;

            // A trustee SID that resolves to no account name stops the procedure with
            // ArgumentException before any row is written.
            string trusteeName = ResolveTrusteeName(new Input(queryId, trusteeSid, trusteeType, accessRight), Variables.TrusteeSid);
            if (string.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // The trailing SET copies @@ROWCOUNT into the Count output variable, so a successful
            // single-row insert reports 1.
            string sql = Build(
                "INSERT INTO",
                typeof(QueryPermission),
                "(",
                List(QueryPermission.QueryId, QueryPermission.TrusteeSid, QueryPermission.TrusteeType, QueryPermission.AccessRight),
                ") VALUES (",
                    List(Variables.QueryId, Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight),
                ");",
                "SET",
                Variables.Count,
                "=@@ROWCOUNT"
            );

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(queryId, trusteeSid, trusteeType, accessRight)));

                // ExecuteAndSend runs the command on the caller's context connection and sends any
                // results and messages on to the client.
                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        #endregion
    }
}
