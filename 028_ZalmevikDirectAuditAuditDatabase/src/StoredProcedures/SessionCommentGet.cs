/*
 * Returns the stored comment for one session. After the client version check, one SELECT on
 * [SessionDetail] filtered by session id runs, and its rows go straight back to the caller through
 * the SQL CLR pipe.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SessionCommentGet : AuditDatabaseStoredProcedure<
        SessionCommentGet, SessionCommentGet.Input, SessionCommentGet.Output, SessionCommentGet.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
        }

        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(SessionDetail), 2)]
            public string Comment;
        }

        [Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            // Called before the query is built, so a client version that fails the check never
            // reaches the table.
            CheckVersion(clientVersion);

            string sql =
                @"SELECT " +
                "[SessionDetail].[Comment] " +
                "FROM [SessionDetail] " +
                "WHERE [SessionDetail].[SessionId] = @SessionId";

            using (SqlCommand command = CreateCommand(sql))
            {
                // The id is bound as a parameter rather than written into the SQL text.
                command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                // ExecuteAndSend streams the result set to the caller. A session id with no detail
                // row gives an empty result set, not an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
