/*
 * Returns the Comment column of the SessionDetail row for one session id as a result set sent
 * through the SqlContext pipe. The id is passed as a typed @SessionId parameter after the client
 * version check.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SessionCommentGet: AuditDatabaseStoredProcedure<SessionCommentGet, SessionCommentGet.Input, SessionCommentGet.Output, SessionCommentGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            CheckVersion(clientVersion);
            
            // When no SessionDetail row matches, the caller receives an empty result set rather
            // than an error. A matching row whose Comment is NULL yields one row holding NULL.
            string sql = @"SELECT  [SessionDetail].[Comment]  FROM  [SessionDetail]  WHERE  [SessionDetail].[SessionId]  =  @SessionId";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            public Input(Guid sessionId)
            {
                this.SessionId = sessionId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Tables.SessionDetail), 2)]
            public string Comment;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
        }
    }
}
