/*
 * Lists the reviewers of one session. Each [SessionReviewer] row for the given id goes back
 * through the SQL CLR pipe as a reviewer SID in binary form plus a trustee type number. The
 * version check runs first. A default(Guid) id ends the call before any query is built.
 */
using System;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

using System.Data.SqlClient;
using System.Transactions;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SessionGetReviewers : AuditDatabaseStoredProcedure<
        SessionGetReviewers, SessionGetReviewers.Input, SessionGetReviewers.Output, SessionGetReviewers.Variables>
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
            /// <summary>
            /// Raw SID bytes as stored. SessionSetReviewers writes them from the string form with
            /// SecurityIdentifier.GetBinaryForm.
            /// </summary>
            [ColumnMapping(typeof(SessionReviewer), 2)]
            public byte[] ReviewerSid;
            [ColumnMapping(typeof(SessionReviewer), 3)]
            public int TrusteeType;
        }
        
        [Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            CheckVersion(clientVersion);

            // With default(Guid) the method returns before creating a command, so the caller gets
            // no result set at all rather than an empty one.
            if (sessionId == default(Guid))
                return;

            string sql =
                "SELECT [SessionReviewer].[ReviewerSid], [SessionReviewer].[TrusteeType] " +
                "FROM [SessionReviewer] WHERE [SessionReviewer].[SessionId] = @SessionId";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
