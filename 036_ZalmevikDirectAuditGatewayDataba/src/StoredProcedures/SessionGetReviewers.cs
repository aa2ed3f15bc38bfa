/*
 * Returns the reviewers of one recorded session. It first checks the caller's client version and
 * read permission, then runs a stored procedure in the audit store database that holds the
 * session. Input maps the two Variables members by attribute, and Output maps reviewer SID and
 * trustee type to columns of SessionReviewer.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SessionGetReviewers : GatewayStoredProcedure<SessionGetReviewers, SessionGetReviewers.Input, SessionGetReviewers.Output, SessionGetReviewers.Variables>
    {
        /// <summary>
        /// Input fields refer to these members by their integer value, so reordering them changes
        /// those mappings.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            SessionId
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            public Input(
                int auditDatabaseId,
                Guid sessionId
                )
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The numbers are column positions in SessionReviewer, so they follow that table's
            /// layout.
            /// </summary>
            [ColumnMapping(typeof(SessionReviewer), 2)]
            public byte[] ReviewerSid;
            [ColumnMapping(typeof(SessionReviewer), 3)]
            public int TrusteeType;
        }

        /// <summary>
        /// Get reviewers of the specified session.
        /// </summary>
        /// <param name="clientVersion">Version of the invoking entensions.</param>
        /// <param name="auditDatabaseId">Id of the audit store database in which this session is saved.</param>
        /// <param name="sessionId">Id of the specfied session.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int auditDatabaseId,
            Guid sessionId
            )
        {
            CheckVersion(clientVersion);

            // Permission is checked against both the session and its audit database before that
            // database's connection string is looked up.
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this session");
            }

            string auditStroeConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (var auditStoreConnection = new SqlConnection(auditStroeConnectionString))
            {
                auditStoreConnection.Open();
                // The final argument marks this as a stored procedure call, so @SessionId binds as
                // its parameter; auditDatabaseId only selects the connection.
                using (var command = CreateCommand(auditStoreConnection, Constants.ProcedureNames.SessionGetReviewers, /*isStoredProcedure*/ true))
                {
                    command.Parameters.Add(new SqlParameter("@SessionId", sessionId));

                    // The command and the connection are both disposed when their using blocks
                    // exit.
                    Execute(command);
                }
            }
        }
    }
}
