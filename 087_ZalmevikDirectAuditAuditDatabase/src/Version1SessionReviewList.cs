using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class Version1SessionReviewList
    : AuditDatabaseStoredProcedure<
        Version1SessionReviewList,
        Version1SessionReviewList.Input,
        Version1SessionReviewList.Output,
        Version1SessionReviewList.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            CheckVersion(clientVersion);

            const string SessionId = "SessionId";
            // The older table has a session_id column and no comment column, so the id is aliased
            // to SessionId and Comment is returned as NULL; this keeps the result shape the same
            // as SessionReviewList.
            const string StoredProcedureSqlStatement = @"SELECT [status].[session_id] AS " + SessionId + @", [status].[Auditor], [status].[State], [status].[Time], NULL AS Comment FROM [status] WHERE [status].[session_id] = @SessionId ORDER BY [status].[Time] DESC";

            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // The session id is passed as a parameter, never concatenated into the SQL text.
                command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                // Rows go straight to the caller, newest first; an unknown session gives an empty
                // set.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Contains the variables used within the stored procedure's sql.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// &#64;sessionId
            /// </summary>
            [Variable]
            SessionId,
        }

        /// <summary>
        /// Contains the parameters mapping into the stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// @sessionId
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="sessionId">@sessionId</param>
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Contains the columns mapping from the stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Maps onto the UStatus columns; Comment is always NULL in this result.
            /// </summary>
            [ColumnMapping(typeof(UStatus), UStatus.Session_Id)]
            public String SessionId;

            [ColumnMapping(typeof(UStatus), UStatus.Auditor)]
            public String Auditor;

            [ColumnMapping(typeof(UStatus), UStatus.State)]
            public SessionStatus State;

            [ColumnMapping(typeof(UStatus), UStatus.Time)]
            public DateTime Time;

            [ColumnMapping(typeof(UStatus), UStatus.Comment)]
            public String Comment;
        }
    }
}
