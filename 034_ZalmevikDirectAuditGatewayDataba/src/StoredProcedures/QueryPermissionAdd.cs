/*
 * Adds one permission row for a saved query after two checks pass: the client version and
 * CanChangeQueryPermission for that query id. The trustee SID must then resolve to an account name
 * through ResolveTrusteeName, otherwise an ArgumentException stops the call before any SQL is
 * built. A single INSERT with bound variables writes the query id, SID, trustee type and access
 * right. @@ROWCOUNT is then stored in the Count output variable and copied into the out argument.
 * Unlike QueryPermissionSet, it leaves other rows for the query in place and adds no user
 * accounts.
 */
using System;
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
    /// This stored procedure is used to query permission insert.
    /// </summary>
    public class QueryPermissionAdd : GatewayStoredProcedure<QueryPermissionAdd, QueryPermissionAdd.Input, QueryPermissionAdd.Output, QueryPermissionAdd.Variables>
    {
        public struct Input
        {
            /// <summary>
            /// Indices 0 to 3 match the order of the procedure's data parameters, and the Count
            /// output continues at 4.
            /// </summary>
            [InputMapping(0)] public int QueryId;
            [InputMapping(1)] public byte[] TrusteeSid;
            [InputMapping(2)] public int TrusteeType;
            [InputMapping(3)] public int AccessRight;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="queryId">Query identifier.</param>
            /// <param name="trusteeSid">Trustee sid.</param>
            /// <param name="trusteeType">Trustee type.</param>
            /// <param name="accessRight">Access right.</param>
            public Input(int queryId, byte[] trusteeSid, int trusteeType, int accessRight)
            {
                QueryId = queryId;
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
                AccessRight = accessRight;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)] public int Count;
        }

        /// <summary>
        /// Stored procedure.
        /// </summary>
        /// <param name="clientVersion">Client Version.</param>
        /// <param name="queryId">Query identifier.</param>
        /// <param name="trusteeSid">Trustee Sid buffer.</param>
        /// <param name="trusteeType">Trustee type.</param>
        /// <param name="accessRight">Access right.</param>
        /// <param name="count">Insert count.</param>
        [SqlProcedure(Name = "QueryPermissionAdd")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
                                           int queryId, byte[] trusteeSid, int trusteeType, int accessRight,
                                           out int count)
        {
            CheckVersion(clientVersion);
            // The permission check comes before count is assigned; an out argument only needs a
            // value if the method returns normally.
            if (!CanChangeQueryPermission(queryId))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionAdd stored procedure.");
            }

            count = 0;

            // The Input and Variables.TrusteeSid tell ResolveTrusteeName which value to resolve,
            // and a null or empty result rejects the SID.
            var trusteeName = ResolveTrusteeName(new Input(queryId, trusteeSid, trusteeType, accessRight),
                Variables.TrusteeSid);
            if (string.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // Values are bound as the four input variables rather than written into the text.
            // @@ROWCOUNT is read in the statement right after the single-row INSERT, so it is 1 on
            // success, before any later statement could reset it.
            var sql = Build(
                "INSERT INTO", typeof(QueryPermission), "(",
                List(
                    QueryPermission.QueryId,
                    QueryPermission.TrusteeSid,
                    QueryPermission.TrusteeType,
                    QueryPermission.AccessRight),
                ") VALUES (",
                List(
                    Variables.QueryId,
                    Variables.TrusteeSid,
                    Variables.TrusteeType,
                    Variables.AccessRight),
                ");",
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (var command = CreateCommand(sql))
            {
                // A fresh Input with the same four values supplies the parameters the INSERT
                // refers to.
                command.Parameters.AddRange(Parameters(new Input(queryId, trusteeSid, trusteeType, accessRight)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Copies the row count into the out argument once the batch has run.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        #region Variables

        /// <summary>
        /// The four input variables mirror the Input fields and the INSERT columns; Count is the
        /// only output.
        /// </summary>
        public enum Variables
        {
            [VariableAttribute(Direction.Input)] QueryId,
            [VariableAttribute(Direction.Input)] TrusteeSid,
            [VariableAttribute(Direction.Input)] TrusteeType,
            [VariableAttribute(Direction.Input)] AccessRight,

            [VariableAttribute(Direction.Output)] Count,
        }

        #endregion
    }
}
