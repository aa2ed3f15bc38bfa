extern alias gateway;
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using System.Data.SqlClient;
using System.Linq;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// The Session class provides API interface to perform operations on sessions.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// The hidden audit role assigned to the users with session reviewers role assignment.
        /// </summary>
        public const string REVIEWERS_HIDDEN_ROLE_NAME = "Reviewers";

        /// <summary>
        /// The database connection.
        /// </summary>
        private Connection m_connection;

        /// <summary>
        /// The audit store database id.
        /// </summary>
        private int m_auditStoreDatabaseId;

        /// <summary>
        /// The installation information.
        /// </summary>
        static private Installation m_installation = null;
        
        /// <summary>
        /// Start a new instance of Session.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="auditStoreDatabaseId">The audit store database id.</param>
        public Session(Connection connection, int auditStoreDatabaseId)
        {
            m_connection = connection;
            m_auditStoreDatabaseId = auditStoreDatabaseId;
        }

        /// <summary>
        /// Gets the installation name.
        /// </summary>
        private string InstallationName
        {
            get
            {
                // This lazy load is not guarded by a lock; two threads may both load the
                // installation, and the later assignment wins.
                if (m_installation == null)
                {
                    m_installation = this.m_connection.LoadInstall();
                }

                return m_installation.Name;
            }
        }

        /// <summary>
        /// Set reviewers for a session.
        /// </summary>
        /// <param name="sessionId">Session ID.</param>
        /// <param name="reviewers">The reviewers.</param>
        public void SetReviewers(Guid sessionId, IEnumerable<Trustee> reviewers)
        {
            // An empty GUID is rejected before any database call, so no assignment is ever written
            // for it.
            if (sessionId == default(Guid))
            {
                throw new ArgumentException("SetReviewers.sessionId");
            }

            Cfw.Log.Verbose("Setting reviewers for session {0}", sessionId);

            List<string> reviewerList = new List<string>();
            List<string> reviewerNames = new List<string>();

            try
            {
                // Add new assignments to the Reviewers audit role database.
                if (reviewers != null)
                {
                    foreach (Trustee reviewer in reviewers)
                    {
                        reviewerNames.Add(reviewer.Name);

                        // The password is masked in the connection string and the SID is logged as
                        // Base64, so the log line is readable text.
                        Cfw.Log.Verbose("GatewayDatabase.ReviewersRoleAssignmentAdd: {0} {1} {2} {3} {4}",
                            Validation.MaskPasswordInConnectionString(m_connection.ConnectionString),
                            m_auditStoreDatabaseId,
                            sessionId,
                            Convert.ToBase64String(reviewer.SidBytes),
                            reviewer.Type);

                        ReviewersRoleAssignmentAdd.Output outReviewersRoleAssignmentAdd = StoredProcedure<ReviewersRoleAssignmentAdd, ReviewersRoleAssignmentAdd.Input, ReviewersRoleAssignmentAdd.Output, ReviewersRoleAssignmentAdd.Variables>.ExecuteNonQuery(m_connection.ConnectionString,
                            new ReviewersRoleAssignmentAdd.Input(m_auditStoreDatabaseId, sessionId, reviewer.SidBytes, (int)reviewer.Type));

                        Cfw.Log.Verbose("GatewayDatabase.ReviewersRoleAssignmentAdd result: {0}", outReviewersRoleAssignmentAdd.Count);

                        // Each entry is "SID:type" and entries are joined with commas, for example
                        // "S-1-5-21-1:1,S-1-5-21-2:2".
                        reviewerList.Add(string.Format("{0}:{1}", reviewer.Sid.Value, (int)reviewer.Type));
                    }
                }

                // Set reviewers for the session.
                string reviewerValue = String.Join(",", reviewerList.ToArray());

                Cfw.Log.Verbose("GatewayDatabase.SessionSetReviewers: {0} {1} {2}", Validation.MaskPasswordInConnectionString(m_connection.ConnectionString), sessionId, reviewerValue);

                // Runs after all role assignments, so if it fails those assignments have already
                // been written and are not rolled back here.
                StoredProcedure<SessionSetReviewers, SessionSetReviewers.Input, SessionSetReviewers.Output, SessionSetReviewers.Variables>.ExecuteNonQuery(m_connection.ConnectionString,
                    new SessionSetReviewers.Input(m_auditStoreDatabaseId, sessionId, reviewerValue));

                AuditTrail.NotifySetSessionReviewersSucceeded(this.InstallationName, sessionId.ToString(), reviewerNames);
            }
            catch (SqlException error)
            {
                Cfw.Log.Error("Failed to set reviewers for session. (connection={0}) Reason: {1}", Validation.MaskPasswordInConnectionString(m_connection.ConnectionString), error.Message);

                // The failure notice lists every reviewer name gathered before the error, not only
                // those whose assignment succeeded.
                AuditTrail.NotifySetSessionReviewersFailed(this.InstallationName, sessionId.ToString(), reviewerNames, error.Message);

                // Only SqlException is caught; any other exception escapes with no audit trail
                // notification.
                ExceptionHandler.HandleSqlException(error);
            }
        }

        /// <summary>
        /// Change the status of a session.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="status">The status.</param>
        /// <param name="modifyTime">The modifying time.</param>
        /// <param name="newComment">The new comment.</param>
        /// <returns>Returns the result of changing status</returns>
        public SessionInsertStatusV2.Output ChangeReviewStatus(Guid sessionId, SessionStatus status, DateTime modifyTime, string newComment)
        {
            SessionInsertStatusV2.Output result = new SessionInsertStatusV2.Output();

            try
            {
                // Changing status of a session causes a default comment to be generated (if none specified)
                // and insert tracking record (which is used to identify if a session should appear in the audit role reviewers list
                // that's why for 5.2 we call SessionInsertStatusV2 instead of SessionInsertStatus
                SessionInsertStatusV2.Input statusParams = new SessionInsertStatusV2.Input(m_auditStoreDatabaseId, sessionId,
                    status, modifyTime, newComment);
                result = StoredProcedure<SessionInsertStatusV2, SessionInsertStatusV2.Input,
                    SessionInsertStatusV2.Output, SessionInsertStatusV2.Variables>.ExecuteNonQuery(m_connection.ConnectionString, statusParams);

                // A successful notification is sent only when rows were changed; a call that
                // affected no rows sends neither success nor failure.
                if (result.Count > 0)
                {
                    // Audit the session status change successfully.
                    AuditTrail.NotifySetSessionReviewStatusSucceeded(sessionId.ToString(), status.ToString(), InstallationName);
                }
            }
            catch (SqlException error)
            {
                Cfw.Log.Error("Failed to update session status. {0}", error.Message);

                AuditTrail.NotifySetSessionReviewStatusFailed(sessionId.ToString(), status.ToString(), error.Message, InstallationName);

                ExceptionHandler.HandleSqlException(error);
            }

            // When the handler does not rethrow, the caller receives the empty Output created at
            // the start.
            return result;
        }

        /// <summary>
        /// Change the comment of a session.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="comment">The comment.</param>
        /// <exception cref="System.Data.SqlClient.SqlException">Detail error message is in error.Message.</exception>
        public SessionUpdateComment.Output ChangeReviewComment(Guid sessionId, string comment)
        {
            SessionUpdateComment.Output result = new SessionUpdateComment.Output();

            try
            {
                SessionUpdateComment.Input commentParams = new SessionUpdateComment.Input(m_auditStoreDatabaseId, sessionId, comment);
                result = StoredProcedure<SessionUpdateComment, SessionUpdateComment.Input,
                    SessionUpdateComment.Output, SessionUpdateComment.Variables>.ExecuteNonQuery (m_connection.ConnectionString, commentParams);
            }
            catch (SqlException error)
            {
                // The whole exception is logged here, not just its message, and no audit trail
                // notification is sent for comment changes.
                Cfw.Log.Error("Failed to save comment\n{0}", error);
                ExceptionHandler.HandleSqlException(error);
            }

            // On a handled SQL error the caller receives the empty Output created at the start.
            return result;
        }
    }
}
