using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Gets the set of reviewers on a per-session basis
    /// </summary>
    public class SessionGetReviewers : GatewayStoredProcedure<SessionGetReviewers, SessionGetReviewers.Input, SessionGetReviewers.Output, SessionGetReviewers.Variables>
    {
        /// <summary>
        /// One single instance
        /// </summary>
        /// <param name="clientVersion">Version of the calling component (must match DatabaseConstants.GatewayVersion)</param>
        /// <param name="auditDatabaseId">Audit database Id</param>
        /// <param name="sessionId">Session Id</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId, Guid sessionId)
        {
            // Check the client version against assembly version
            CheckVersion(clientVersion);

            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this session");
            }

            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

            // Get database connection
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Open database connection
                connection.Open();

                // Create command based on database connection
                using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<SessionGetReviewers, Input, Output, Variables>.CreateCommand(connection, "SessionGetReviewers", true))
                {
                    command.Parameters.Add(new SqlParameter("@SessionId", sessionId));

                    // Execute
                    Execute(command);
                }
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
            /// Constructs the input parameters
            /// </summary>
            /// <param name="auditDatabaseId">Audit database Id</param>
            /// <param name="sessionId">Session Id</param>
            public Input(int auditDatabaseId, Guid sessionId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Contains output parameter and values.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Reviewer sid
            /// </summary>
            [ColumnMapping(typeof(SessionReviewer), 2)]
            public byte[] ReviewerSid;

            /// <summary>
            /// Trustee type
            /// </summary>
            [ColumnMapping(typeof(SessionReviewer), 3)]
            public int TrusteeType;
        }

        /// <summary>
        /// Contains parameter and variable names.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Audit databaseId for read
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId,
            /// <summary>
            /// Session Id for read
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,
        }
    }
}
