/*
 * Deletes the USession row with the given Id inside a transaction and returns the number of rows
 * removed. The method assembles a T-SQL batch line by line, binds the Id through the Input struct,
 * runs it through the pipe and reads @Count back. A failure inside the batch is rolled back and
 * handed to RethrowError, which raises it again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class Version1DeleteSession : AuditDatabaseStoredProcedure<Version1DeleteSession,
        Version1DeleteSession.Input, Version1DeleteSession.Output, Version1DeleteSession.Variables> {
        /// <summary>
        ///     StoredProcedure Input/Output
        /// </summary>
        public struct Input {
            /// <summary>
            /// Index 0 here and Count's index 1 follow the order of Variables.
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId) {
                SessionId = sessionId;
            }
        }

        public struct Output {
            [OutputMapping(1, SqlDbType.Int)] public int Count;
        }

        /// <summary>
        ///     StoredProcedure Call
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int count) {
            CheckVersion(clientVersion);
            count = 0;

            var sqlCommand = new StringBuilder();
            // Count starts at 0 so a batch that stops early still leaves a defined value.
            sqlCommand.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sqlCommand.AppendLine("BEGIN TRANSACTION");
            sqlCommand.AppendLine("BEGIN TRY");
            sqlCommand.AppendLine(ToSql("DELETE FROM", typeof(USession), "WHERE", USession.Id, "=", Variables.SessionId));
            // This must come directly after the DELETE, because any later statement resets
            // @@ROWCOUNT. An Id that matches nothing gives 0.
            sqlCommand.AppendLine(ToSql("SET", Variables.Count, "= @@ROWCOUNT"));
            sqlCommand.AppendLine("COMMIT TRANSACTION");
            sqlCommand.AppendLine("END TRY");
            sqlCommand.AppendLine("BEGIN CATCH");
            // The CATCH path undoes the delete, resets Count to 0, then raises the error again
            // through RethrowError. RethrowError raises only when ERROR_NUMBER() is set, as it is
            // in this CATCH scope.
            sqlCommand.AppendLine("ROLLBACK TRANSACTION");
            sqlCommand.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sqlCommand.AppendLine("EXEC RethrowError");
            sqlCommand.AppendLine("END CATCH");

            var command = sqlCommand.ToString();
            using (var sqlCmd = CreateCommand(command)) {
                sqlCmd.Parameters.AddRange(Parameters(new Input(sessionId)));
                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                SqlHelper.GetValue(sqlCmd, Variables.Count, ref count);
            }
        }

        public enum Variables {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Output)]
            Count
        }
    }
}
