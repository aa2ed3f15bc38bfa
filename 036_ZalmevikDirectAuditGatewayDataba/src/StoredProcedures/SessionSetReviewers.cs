/*
 * Replaces the reviewers of one session in an audit store database by calling a stored procedure
 * there with the session id and a string of reviewer SIDs. After the client version check, the
 * caller must pass three permission checks on the session: replay, status update and delete.
 * auditDatabaseId selects the audit store connection and feeds the permission checks, but it is
 * not sent to the procedure that is called.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class SessionSetReviewers : GatewayStoredProcedure<SessionSetReviewers, SessionSetReviewers.Input, SessionSetReviewers.Output, SessionSetReviewers.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            ReviewerSids
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.ReviewerSids)]
            public string ReviewerSids;

            public Input(
                int auditDatabaseId,
                Guid sessionId,
                string reviewerSids
                )
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                ReviewerSids = reviewerSids;
            }
        }

        /// <summary>
        /// Set reviewers of the specified session. 
        /// </summary>
        /// <param name="clientVersion">Version of the invoking entensions.</param>
        /// <param name="auditDatabaseId">Id of the audit store database in which this session is saved.</param>
        /// <param name="sessionId">Id of the specfied session.</param>
        /// <param name="reviewerSids">Comma seprated SIDs of new reviewers.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int auditDatabaseId,
            Guid sessionId,
            string reviewerSids
            )
        {
            CheckVersion(clientVersion);

            // canDelete must be exactly true, so a null result denies just as false does, while
            // the replay and status checks deny only when they return false.
            bool? canDelete = CanDeleteAuditTrail(sessionId, auditDatabaseId);
            if (CanReplayAuditTrail(sessionId, auditDatabaseId) == false ||
                CanUpdateAuditTrailStatus(sessionId, auditDatabaseId) == false ||
                (canDelete != true))
            {
                // Reached when any one of the three checks fails.
                RaiseUnauthorizedException("You have no permission to set reviewers for this session");
            }

            try
            {
                string auditStroeConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var auditStoreConnection = new SqlConnection(auditStroeConnectionString))
                {
                    auditStoreConnection.Open();
                    // This command runs the procedure named by
                    // Constants.ProcedureNames.SessionSetReviewers directly, so the parameters are
                    // added by name rather than through the Variables mappings.
                    using (var command = CreateCommand(auditStoreConnection, Constants.ProcedureNames.SessionSetReviewers, /*isStoredProcedure*/ true))
                    {
                        command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                        // reviewerSids is passed on as one comma-separated string, without being
                        // split or checked here.
                        command.Parameters.Add(new SqlParameter("@ReviewerSids", reviewerSids));

                        // The update takes effect inside the audit store; nothing is returned to
                        // the caller.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only a SqlException is passed to RaiseError; other exceptions propagate
                // unchanged.
                RaiseError(ex);
            }
        }
    }
}
