/*
 * Grants a set of trustees the right to review one recorded session in the gateway database, and
 * records the outcome in the audit trail. For each reviewer, SetReviewers adds a role assignment.
 * It then stores all reviewers together as one comma-separated string of "sid:type" pairs. It
 * sends a success notification only after both steps finish. A SqlException is logged, reported as
 * a failure and passed to ExceptionHandler. The installation name used in notifications is loaded
 * from the connection only on first use.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class SessionReviewer
    {
        public const string REVIEWERS_HIDDEN_ROLE_NAME = "Reviewers";
        /// <summary>
        /// Supplies both the connection string for every stored procedure call and the installation
        /// lookup.
        /// </summary>
        private Connection m_connection;
        private int m_auditStoreDatabaseId;
        /// <summary>
        /// Per instance, so each reviewer loads the installation through its own connection
        /// the first time InstallationName is read and reuses that value afterwards.
        /// </summary>
        private Installation m_installation;

        public SessionReviewer(Connection connection, int auditStoreDatabaseId)
        {
            m_connection = connection;
            m_auditStoreDatabaseId = auditStoreDatabaseId;
        }

        private string InstallationName
        {
            get
            {
                if (m_installation == null)
                {
                    m_installation = m_connection.LoadInstall();
                }

                return m_installation.Name;
            }
        }

        /// <summary>
        /// Authorize the reviewer to play the session
        /// </summary>
        /// <param name="sessionId">Session ID to be granted</param>
        /// <param name="reviewers">Reviewers to grant</param>
        public void SetReviewers(Guid sessionId, IEnumerable<Trustee> reviewers)
        {
            // An empty session ID is rejected before any database work, logging or audit
            // notification happens.
            if (sessionId == Guid.Empty)
            {
                throw new ArgumentException("SetReviewers.sessionId");
            }

            Log.Verbose("Setting reviewers for session {0}", sessionId);
            // Holds one "sid:type" entry per reviewer that was added successfully; a failed add
            // throws before its entry is appended.
            var reviewerString = new List<string>();
            // Each name is added before its stored procedure runs, so a failure notification
            // includes the reviewer whose add failed, along with those added before it.
            var reviewerNames = new List<string>();

            try
            {
                // With null reviewers no assignments are added, but SessionSetReviewers still runs
                // with an empty string.
                if (reviewers != null)
                {
                    ReviewersRoleAssignmentAdd.Output output;
                    foreach (var reviewer in reviewers)
                    {
                        reviewerNames.Add(reviewer.Name);
                        // The connection string is masked before logging so that a password does
                        // not appear in the log.
                        Log.Verbose("GatewayDatabase.ReviewersRoleAssignmentAdd: {0} {1} {2} {3} {4}",
                            Validation.MaskPasswordInConnectionString(m_connection.ConnectionString),
                            m_auditStoreDatabaseId,
                            sessionId,
                            Convert.ToBase64String(reviewer.SidBytes),
                            reviewer.Type);
                        output = StoredProcedure<ReviewersRoleAssignmentAdd,
                            ReviewersRoleAssignmentAdd.Input,
                            ReviewersRoleAssignmentAdd.Output,
                            ReviewersRoleAssignmentAdd.Variables>.ExecuteNonQuery(
                            m_connection.ConnectionString,
                            new ReviewersRoleAssignmentAdd.Input(
                                m_auditStoreDatabaseId,
                                sessionId,
                                reviewer.SidBytes,
                                (int)reviewer.Type)
                            );
                        Log.Verbose("GatewayDatabase.ReviewersRoleAssignmentAdd result: {0}", output.Count);
                        // The SID value is paired with the numeric trustee type; for example, two
                        // reviewers give "<sid1>:1,<sid2>:2".
                        reviewerString.Add(string.Format("{0}:{1}", reviewer.Sid.Value, (int)reviewer.Type));
                    }
                }

                var all = string.Join(",", reviewerString.ToArray());
                Log.Verbose("GatewayDatabase.SessionSetReviewers: {0} {1} {2}",
                    Validation.MaskPasswordInConnectionString(m_connection.ConnectionString),
                    sessionId,
                    all);
                // Runs only after every per-reviewer add has succeeded; any thrown add skips this
                // call.
                StoredProcedure<SessionSetReviewers,
                    SessionSetReviewers.Input,
                    SessionSetReviewers.Output,
                    SessionSetReviewers.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString,
                    new SessionSetReviewers.Input(
                        m_auditStoreDatabaseId,
                        sessionId,
                        all));
                // Reading InstallationName here may trigger the first install load on the
                // connection.
                AuditTrail.NotifySetSessionReviewersSucceeded(InstallationName, sessionId.ToString(), reviewerNames);
            }
            catch (SqlException ex)
            {
                Log.Error(
                    "Failed to set reviewers for session. (connection={0}) Reason: {1}",
                    Validation.MaskPasswordInConnectionString(m_connection.ConnectionString),
                    ex.Message);
                // This method does not undo role assignments that were already added before the
                // exception.
                AuditTrail.NotifySetSessionReviewersFailed(InstallationName, sessionId.ToString(), reviewerNames,
                    ex.Message);
                // Only SqlException is caught here; any other exception leaves the method with no
                // audit notification sent.
                ExceptionHandler.HandleSqlException(ex);
            }
        }
    }
}
