using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Sets reviewers on a per-session basis.
    /// </summary>
    public partial class SessionSetReviewers : GatewayStoredProcedure<SessionSetReviewers, SessionSetReviewers.Input, SessionSetReviewers.Output, SessionSetReviewers.Variables>
    {
        /// <summary>
        /// One single instance
        /// </summary>
        /// <param name="clientVersion">Version of the calling component (must match DatabaseConstants.GatewayVersion)</param>
        /// <param name="auditDatabaseId">Audit database Id</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="reviewerSids">Reviewer Ids</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId, Guid sessionId, string reviewerSids)
        {
            // Check the client version against assembly version
            CheckVersion(clientVersion);

            // The delete check returns a nullable bool, and null is refused exactly like false. It
            // is evaluated before the condition below, so it always runs even when an earlier
            // check fails.
            bool? canDelete = CanDeleteAuditTrail(sessionId, auditDatabaseId);

            // Setting reviewers requires all three rights on the session: replay, status update
            // and delete. The replay and status checks short-circuit, so the status check is
            // skipped once replay is denied.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId) ||
                !CanUpdateAuditTrailStatus(sessionId, auditDatabaseId) ||
                !canDelete.HasValue || !canDelete.Value)
            {
                // The refusal is raised before any connection to the audit store is opened.
                RaiseUnauthorizedException("You have no permission to set reviewers for this session");
            }

            try
            {
                // Resolving the connection string sits inside the try, so a SqlException from
                // resolving it, connecting or executing goes to RaiseError. Other exception types
                // pass through.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // Get database connection
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // Open database connection
                    connection.Open();

                    // Create command based on database connection
                    using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<SessionSetReviewers, Input, Output, Variables>.CreateCommand(connection, "SessionSetReviewers", true))
                    {
                        command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                        // The reviewer list goes to the database procedure as a single string.
                        // This method neither splits nor checks it.
                        command.Parameters.Add(new SqlParameter("@ReviewerSids", reviewerSids));
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Contains input parameter and values.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit database Id
            /// </summary>
            [InputMapping(0)]
            public int AuditDatabaseId;
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping(1)]
            public Guid SessionId;
            /// <summary>
            /// Reviewer Ids
            /// </summary>
            [InputMapping(2)]
            public string ReviewerSids;

            /// <summary>
            /// Constructs the input parameters
            /// </summary>
            /// <param name="auditDatabaseId">Audit database Id</param>
            /// <param name="sessionId">Session Id</param>
            /// <param name="reviewerSids">Reviewer Ids</param>
            public Input(int auditDatabaseId, Guid sessionId, string reviewerSids)
            {
                // The InputMapping positions 0, 1 and 2 fix the parameter order independently of
                // these assignments.
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                ReviewerSids = reviewerSids;
            }
        }

        /// <summary>
        /// Contains parameter and variable names.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Audit database Id for read
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId,
            /// <summary>
            /// Session Id for read
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,
            /// <summary>
            /// Reviewer Ids for read
            /// </summary>
            [Variable(Direction.Input)]
            ReviewerSids,
        }
        /// <summary>
        /// The procedure returns nothing, but the generic base still needs an Output type argument,
        /// so this struct stays empty.
        /// </summary>
        public struct Output { }
    }
}
