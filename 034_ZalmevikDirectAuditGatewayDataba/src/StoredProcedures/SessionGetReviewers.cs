/*
 * Returns the reviewers recorded for one audit session. The gateway procedure checks the client
 * version and the caller's right to read the session's audit trail. It then connects to the audit
 * store database selected by auditDatabaseId and calls that database's own SessionGetReviewers
 * procedure, handing the command to Execute. Each result row fills an Output with a reviewer SID
 * and trustee type.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SessionGetReviewers : GatewayStoredProcedure<SessionGetReviewers, SessionGetReviewers.Input, SessionGetReviewers.Output, SessionGetReviewers.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            SessionId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditDatabaseId;
            [InputMapping(1)]
            public Guid SessionId;

            public Input(Int32 auditDatabaseId, Guid sessionId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// These fields take columns 2 and 3 of the SessionReviewer table.
            /// </summary>
            [ColumnMapping(typeof(SessionReviewer), 2)]
            public byte[] ReviewerSid;

            [ColumnMapping(typeof(SessionReviewer), 3)]
            public int TrusteeType;
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditDatabaseId, Guid sessionId)
        {
            CheckVersion(clientVersion);

            // The permission check runs before the audit store connection string is looked up or
            // any connection opened.
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this session");
            }

            string connString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connString))
            {
                connection.Open();

                using (SqlCommand cmd = CreateCommand(connection, "SessionGetReviewers", true))
                {
                    // Only the session id is passed on, because auditDatabaseId has already served
                    // to pick the target database.
                    cmd.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                    Execute(cmd);
                }
            }
        }
    }
}
