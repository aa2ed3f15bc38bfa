using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using TStatus = Zalmevik.DirectAudit.AuditDatabase.Tables.Status;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class SessionReviewList
    : AuditDatabaseStoredProcedure<
        SessionReviewList,
        SessionReviewList.Input,
        SessionReviewList.Output,
        SessionReviewList.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            // Runs before the query, so a client whose version is rejected gets no rows.
            CheckVersion(clientVersion);

            // Newest entries come first because of ORDER BY Time DESC; a session with no status
            // rows returns an empty result set, not an error.
            const string StoredProcedureSqlStatement = "SELECT [Status].[SessionId], [Status].[Auditor], [Status].[State], [Status].[Time], [Status].[Comment] FROM [Status] WHERE [Status].[SessionId] = @SessionId ORDER BY [Status].[Time] DESC";


            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // The session id is passed as a parameter, never concatenated into the SQL text.
                command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                // Rows stream straight to the caller through the pipe, and nothing is buffered
                // here.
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
            /// Output fields follow the SELECT column order: SessionId, Auditor, State, Time,
            /// Comment.
            /// </summary>
            [ColumnMapping(typeof(TStatus), TStatus.Session_Id)]
            public String SessionId;

            [ColumnMapping(typeof(TStatus), TStatus.Auditor)]
            public String Auditor;

            [ColumnMapping(typeof(TStatus), TStatus.State)]
            public SessionStatus State;

            [ColumnMapping(typeof(TStatus), TStatus.Time)]
            public DateTime Time;

            [ColumnMapping(typeof(TStatus), TStatus.Comment)]
            public String Comment;
        }
    }
}
