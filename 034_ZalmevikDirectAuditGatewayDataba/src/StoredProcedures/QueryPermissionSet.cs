/*
 * Replaces the whole permission list of a saved query with the ACE entries in a serialized buffer.
 * After the version and CanChangeQueryPermission checks, it deserializes the buffer into AceEntry
 * objects and reads the query's current trustee SIDs through QueryPermissionList on the context
 * connection. From these it works out which trustees are absent from the new entries. User
 * accounts for the new entries are added first, then one transactional batch deletes every row for
 * the query and inserts one row per entry, counting the inserts. Accounts of removed trustees are
 * removed only after that batch returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// This stored procedure is used to register query permission.
    /// </summary>
    public class QueryPermissionSet : GatewayStoredProcedure<QueryPermissionSet, QueryPermissionSet.Input, QueryPermissionSet.Output, QueryPermissionSet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)] public int QueryId;
            [InputMapping(1)] public byte[] AceBuffer;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="queryId">Query identifier.</param>
            /// <param name="aceBuffer">Ace entries buffer.</param>
            public Input(int queryId, byte[] aceBuffer)
            {
                QueryId = queryId;
                AceBuffer = aceBuffer;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)] public int Count;
        }

        /// <summary>
        /// Stored procedure.
        /// </summary>
        /// <param name="clientVersion">Client Version.</param>
        /// <param name="queryId">Query identifier.</param>
        /// <param name="aceBuffer">Ace entries buffer.</param>
        /// <param name="count">Changes count.</param>
        [SqlProcedure(Name = "QueryPermissionSet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int queryId, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanChangeQueryPermission(queryId))
            {
                RaiseUnauthorizedException("You have no permission to execute QueryPermissionSet stored procedure.");
            }

            count = 0;
            // The cast requires the deserialized buffer to be an AceEntry array.
            var entries = (AceEntry[])DeserializeBuffer(aceBuffer, typeof(AceEntry).FullName);

            // enumerate existing trustees
            var existingTrusteeSids = new List<byte[]>();
            // Existing trustees must be captured before the batch deletes the rows, otherwise the
            // removed set could not be computed.
            Permission.GetExistingTrusteeSids(
                QueryPermissionList.Execute("context connection=true",
                    new QueryPermissionList.Input(queryId)), o => existingTrusteeSids.Add(o.TrusteeSid));

            // enumerate removed trustees
            var removedTrusteeSids = Permission.GetRemovedTrusteeSids(entries, existingTrusteeSids);

            // add user accounts
            UserAccountsAdd.Process(entries);

            var sql = new StringBuilder();
            // Count starts at 0 and only inserts add to it, so rows removed by the DELETE are not
            // counted. Three entries give 3, and an empty entry list deletes every row and gives
            // 0.
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            // The delete and all inserts share one transaction, so a failing insert cannot leave
            // the query with its old rows gone and only part of the new ones written.
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");
            sql.AppendLine(ToSql("DELETE FROM", typeof(QueryPermission),
                "WHERE", QueryPermission.QueryId, "=", Variables.QueryId));
            // Each entry's SID, type and right are written into the SQL text through ToSql and
            // ToString; only QueryId comes from a bound variable.
            foreach (var s in entries)
            {
                sql.AppendLine(ToSql(
                    "INSERT INTO", typeof(QueryPermission),
                    "(",
                    List(
                        QueryPermission.QueryId,
                        QueryPermission.TrusteeSid,
                        QueryPermission.TrusteeType,
                        QueryPermission.AccessRight),
                    ") VALUES (",
                    List(
                        Variables.QueryId,
                        s.TrusteeSid,
                        s.TrusteeType.ToString(),
                        s.AccessRight.ToString()),
                    ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }

            // COMMIT is the last statement in the TRY block, so it is reached only when the delete
            // and every insert succeed.
            sql.AppendLine("COMMIT TRANSACTION");
            sql.AppendLine("END TRY");
            sql.AppendLine("BEGIN CATCH");
            // After rollback, Count is reset to 0 so a failure never reports inserts that were
            // undone, and then the RethrowError procedure runs.
            sql.AppendLine("ROLLBACK TRANSACTION");
            sql.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sql.AppendLine("EXEC RethrowError");
            sql.AppendLine("END CATCH");

            using (var command = CreateCommand(sql.ToString()))
            {
                command.Parameters.AddRange(
                    Parameters(new Input(queryId, aceBuffer)));
                // If the batch raises an error this call throws, so RemoveUserAccounts after the
                // using block does not run and removed trustees keep their accounts.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Zeroed again just before reading, so the out value comes from the executed
                // batch's Count.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // remove user accounts
            Permission.RemoveUserAccounts(removedTrusteeSids);
        }

        #region Variables

        public enum Variables
        {
            [VariableAttribute(Direction.Input)] QueryId,
            [VariableAttribute(Direction.Input)] AceBuffer,

            [VariableAttribute(Direction.Output)] Count,
        }

        #endregion
    }
}
