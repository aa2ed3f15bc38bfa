/*
 * Returns the status history of one session. After checking the caller's version it selects every
 * [Status] row with the given SessionId and streams the rows, newest first, straight to the client
 * through the SQL pipe, so nothing comes back to the .NET caller. Output describes the five
 * columns of each row in select order, and Input carries the single key.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SessionReviewList : AuditDatabaseStoredProcedure<SessionReviewList, SessionReviewList.Input, SessionReviewList.Output, SessionReviewList.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            SessionReviewList.CheckVersion(clientVersion);

            // Rows are ordered by Time descending, so the latest review state comes first. A
            // session with no rows yields an empty result set rather than an error.
            string commandText =
@"SELECT
    [Status].[SessionId],
    [Status].[Auditor],
    [Status].[State],
    [Status].[Time],
    [Status].[Comment]
FROM [Status]
WHERE [Status].[SessionId] = @SessionId
ORDER BY [Status].[Time] DESC";

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // init input parameters
                cmd.Parameters.Add(InputParameter(Variables.SessionId, sessionId));

                // execute command
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        public struct Input
        {
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
        }

        /// <summary>
        /// Field names and order match the SELECT list, and Version1SessionReviewList reproduces
        /// the same column names through aliases.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.Status), Tables.Status.SessionId)]
            public Guid SessionId;

            [ColumnMapping(typeof(Tables.Status), Tables.Status.Auditor)]
            public string Auditor;

            [ColumnMapping(typeof(Tables.Status), Tables.Status.State)]
            public SessionStatus State;

            [ColumnMapping(typeof(Tables.Status), Tables.Status.Time)]
            public DateTime Time;

            [ColumnMapping(typeof(Tables.Status), Tables.Status.Comment)]
            public string Comment;

        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

        }
    }
}
