/*
 * Reads a session's review history from the [status] table and shapes it like SessionReviewList's
 * result. It aliases session_id to SessionId and adds a NULL Comment column, so both return the
 * same five column names in the same order. Rows come newest first and are streamed to the client
 * through the pipe.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// This class implements the version 1 of stored procedure <see cref="T:Zalmevik.DirectAudit.AuditDatabase.SessionReviewList"/>.
    /// This class should be used only internally <see cref="T:StoredProcedureRunner.DatabaseUpgrade.DatabaseVersion1"/>.
    /// </summary>
    public class Version1SessionReviewList : AuditDatabaseStoredProcedure<Version1SessionReviewList, Version1SessionReviewList.Input, Version1SessionReviewList.Output, Version1SessionReviewList.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            Version1SessionReviewList.CheckVersion(clientVersion);

            // Comment is a literal NULL, so every row carries NULL there whatever the table holds.
            // Time DESC puts the latest state first, and an unknown session yields an empty set.
            string commandText =
@"SELECT 
  [status].[session_id] AS SessionId, 
  [status].[Auditor], 
  [status].[State], 
  [status].[Time],
  NULL AS Comment
FROM [status] 
WHERE [status].[session_id] = @SessionId
ORDER BY [status].[Time] DESC";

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
        /// This Output differs from SessionReviewList's: SessionId is a string, not a Guid. Comment
        /// has a bare ColumnMapping because its value comes from the NULL literal rather than from
        /// a UStatus column.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.UStatus), Tables.UStatus.Session_Id)]
            public string SessionId;

            [ColumnMapping(typeof(Tables.UStatus), Tables.UStatus.Auditor)]
            public string Auditor;

            [ColumnMapping(typeof(Tables.UStatus), Tables.UStatus.State)]
            public SessionStatus State;

            [ColumnMapping(typeof(Tables.UStatus), Tables.UStatus.Time)]
            public DateTime Time;

            [ColumnMapping]
            public string Comment;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

        }
    }
}
