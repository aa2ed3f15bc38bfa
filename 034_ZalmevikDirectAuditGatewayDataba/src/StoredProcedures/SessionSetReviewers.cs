/*
 * Sets the reviewer list of one session in a given audit database. It first checks that the caller
 * may replay, update the status of, and delete that session's audit trail. Once the checks pass,
 * it opens the audit database by id and hands the session id and the reviewer SIDs string,
 * unchanged, to that database's SessionSetReviewers procedure.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SessionSetReviewers : GatewayStoredProcedure<SessionSetReviewers, SessionSetReviewers.Input, SessionSetReviewers.Output, SessionSetReviewers.Variables>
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

        /// <summary>
        /// The InputMapping indexes 0 to 2 follow the positions of AuditDatabaseId, SessionId and
        /// ReviewerSids in Variables.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditDatabaseId;
            [InputMapping(1)]
            public Guid SessionId;
            [InputMapping(2)]
            public String ReviewerSids;

            public Input(Int32 auditDatabaseId, Guid sessionId, String reviewerSids)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                ReviewerSids = reviewerSids;
            }
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditDatabaseId, Guid sessionId, String reviewerSids)
        {
            CheckVersion(clientVersion);
            // The delete check is nullable, and only an explicit true passes; null counts as
            // denied. It runs before the if, so it is evaluated even when one of the other two
            // checks, which short-circuit, fails first.
            bool? canDelete = CanDeleteAuditTrail(sessionId, auditDatabaseId);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId) ||
                !CanUpdateAuditTrailStatus(sessionId, auditDatabaseId) ||
                canDelete != true)
                RaiseUnauthorizedException("You have no permission to set reviewers for this session");
            // The permission checks sit outside this try. Only SQL errors from the connection and
            // the procedure call reach RaiseError.
            try
            {
                string connString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "SessionSetReviewers", true))
                    {
                        cmd.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                        cmd.Parameters.Add(new SqlParameter("@ReviewerSids", reviewerSids));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
