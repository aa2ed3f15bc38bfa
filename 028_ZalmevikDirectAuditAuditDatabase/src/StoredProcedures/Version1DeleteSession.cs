/*
 * Deletes one session row by id and reports how many rows went, so the count is 1 when the id
 * exists and 0 when it does not. StoredProcedure builds a single T-SQL batch with ToSql from the
 * session table type, its Id column and the Variables members. The batch has its own transaction
 * and TRY/CATCH. The session id is bound from an Input value, and after execution the count is
 * read back from the output variable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class Version1DeleteSession : AuditDatabaseStoredProcedure<Version1DeleteSession, Version1DeleteSession.Input, Version1DeleteSession.Output, Version1DeleteSession.Variables>
    {
        [Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sqlBuilder.AppendLine("BEGIN TRANSACTION");
            sqlBuilder.AppendLine("BEGIN TRY");
            sqlBuilder.AppendLine(ToSql("DELETE FROM", typeof(USession), "WHERE", USession.Id, "=", Variables.SessionId));
            // @@ROWCOUNT must be captured right after the DELETE, because COMMIT TRANSACTION
            // resets it to 0.
            sqlBuilder.AppendLine(ToSql("SET", Variables.Count, "= @@ROWCOUNT"));
            sqlBuilder.AppendLine("COMMIT TRANSACTION");
            sqlBuilder.AppendLine("END TRY");
            sqlBuilder.AppendLine("BEGIN CATCH");
            // On failure the delete is undone and the count reset to 0. RethrowError then passes
            // the error on, so the caller sees it instead of a silent 0.
            sqlBuilder.AppendLine("ROLLBACK TRANSACTION");
            sqlBuilder.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sqlBuilder.AppendLine("EXEC RethrowError");
            sqlBuilder.AppendLine("END CATCH");
            string sql = sqlBuilder.ToString();
            using (SqlCommand sqlCommand = CreateCommand(sql))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(sessionId)));
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                // count was set to 0 above, so the out parameter is already assigned before it is
                // passed by ref here.
                SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);
            }
        }


        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="sessionId"></param>
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Output struct.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Position 1 matches Variables.Count and follows the SessionId input at position 0.
            /// </summary>
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables enum.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
            [Variable(Direction.Output)]
            Count = 1,
        }
    }
}
