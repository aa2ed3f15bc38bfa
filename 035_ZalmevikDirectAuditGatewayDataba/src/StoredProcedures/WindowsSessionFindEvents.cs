/*
 * Queries every WashEvent row of one Windows session whose Text matches a full-text phrase,
 * ordered by SequenceNumber. The stored procedure checks the client version and the caller's
 * replay permission. It then builds the query text from table, column and Variables references and
 * opens a connection to the audit store database chosen by auditDatabaseId. Last, it binds the
 * Input values as parameters and hands the command to Execute. The Variables, Input and Output
 * types describe the parameters and result columns the base class works with.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.35.0.0")]
    public class WindowsSessionFindEvents : GatewayStoredProcedure<WindowsSessionFindEvents, WindowsSessionFindEvents.Input, WindowsSessionFindEvents.Output, WindowsSessionFindEvents.Variables>
    {
        /// <summary>
        /// Names the SQL parameters the query refers to, in the same order as the InputMapping
        /// positions of the Input fields, SessionId at 0 through MatchingText at 2.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            MatchingText
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public string MatchingText;

            public Input(Guid sessionId, int auditDatabaseId, string matchngText)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                MatchingText = matchngText;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Output fields map to WashEvent column ordinals 1 through 13, the row shape the
            /// SELECT returns through AllColumns.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 1)]
            public Guid SessionId;
            [ColumnMapping(typeof(WashEvent), 2)]
            public int SequenceNumber;
            [ColumnMapping(typeof(WashEvent), 3)]
            public long SystemTime;
            [ColumnMapping(typeof(WashEvent), 4)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashEvent), 5)]
            public int Event;
            [ColumnMapping(typeof(WashEvent), 6)]
            public int Pid;
            [ColumnMapping(typeof(WashEvent), 7)]
            public long WindowId;
            [ColumnMapping(typeof(WashEvent), 8)]
            public string Module;
            [ColumnMapping(typeof(WashEvent), 9)]
            public string Text;
            [ColumnMapping(typeof(WashEvent), 10)]
            public int X;
            [ColumnMapping(typeof(WashEvent), 11)]
            public int Y;
            [ColumnMapping(typeof(WashEvent), 12)]
            public int Width;
            [ColumnMapping(typeof(WashEvent), 13)]
            public int Height;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string matchingText)
        {
            // The version check and the replay-permission check both come before any SQL is built
            // or any connection opened.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // matchingText is escaped by EscapeContainsString and wrapped in double quotes inside
            // the single-quoted CONTAINS argument, so the full-text search treats it as one
            // phrase. It becomes part of the SQL text rather than a bound parameter. CONTAINS
            // needs a full-text index on the Text column, and WITH (NOLOCK) reads without shared
            // locks, so rows from uncommitted writes can appear.
            string sql = Build("SELECT",
             AllColumns,
             "FROM", typeof(WashEvent), "WITH (NOLOCK)",
             "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
             "AND", "CONTAINS(", WashEvent.Text, ", '\"" + StringPredicate.EscapeContainsString(matchingText) + "\"')",
             "ORDER BY",
              WashEvent.SequenceNumber);

            try
            {
                // The connection string is looked up on each call from auditDatabaseId. The using
                // blocks dispose the command and connection even if Execute throws.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // Parameters turns the Input values into parameters for the Variables
                        // names used in the query text.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, matchingText)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught and passed to RaiseError; any other exception
                // propagates out of the procedure.
                RaiseError(e);
            }
        }
    }
}
