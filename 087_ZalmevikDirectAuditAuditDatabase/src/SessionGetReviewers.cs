/*
 * Sends the caller the reviewer rows stored for one session, each holding a binary SID and a
 * trustee type from SessionReviewer. The rows come through the SQL CLR pipe as a result set, not
 * through output parameters. An empty session id returns without sending any result set.
 * SessionSetReviewers writes these rows.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    // Name:     SessionGetReviewers                       
    // Purpose:  Retrieves the reviewers of the specified session  
    // Updated:  07/2013
    public class SessionGetReviewers : AuditDatabaseStoredProcedure<SessionGetReviewers, SessionGetReviewers.Input, SessionGetReviewers.Output, SessionGetReviewers.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            // Here the version check runs before the empty-id test, which is the reverse of the
            // order in SessionSetReviewers.
            CheckVersion(clientVersion);

            //skip if no session id provided
            if (sessionId == Guid.Empty)
                return;

            const string query = @"SELECT [SessionReviewer].[ReviewerSid], [SessionReviewer].[TrusteeType] FROM [SessionReviewer] WHERE [SessionReviewer].[SessionId] = @SessionId";

            using (var command = CreateCommand(query))
            {
                // The session id is bound as a parameter, not formatted into the SQL text.
                command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                //
                //  Bind back to client
                //
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }
        
        public struct Output
        {
            /// <summary>
            /// Positions 2 and 3 refer to SessionReviewer columns as ColumnMapping numbers them,
            /// matching the two selected columns in order.
            /// </summary>
            [ColumnMapping(typeof(SessionReviewer), 2)]
            public byte[] ReviewerSid;

            [ColumnMapping(typeof(SessionReviewer), 3)]
            public int TrusteeType;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId
        }
    }
}
