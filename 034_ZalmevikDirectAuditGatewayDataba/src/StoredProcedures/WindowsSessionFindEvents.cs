/*
 * Queries every event row of one Windows session whose Text contains a given phrase, ordered by
 * SequenceNumber, from the audit store database chosen by auditDatabaseId. StoredProcedure checks
 * the client version and replay permission, then builds the SQL text with the inherited Build
 * helper. It then opens a connection to that audit store and runs the command with parameters
 * taken from an Input value. Variables names the placeholders the SQL refers to, Input ties each
 * argument to one of them through InputMapping, and Output ties each WashEvent column to a field
 * through ColumnMapping.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.35.0.0")]
    public class WindowsSessionFindEvents : GatewayStoredProcedure<WindowsSessionFindEvents, WindowsSessionFindEvents.Input, WindowsSessionFindEvents.Output, WindowsSessionFindEvents.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId,
            int auditDatabaseId, string matchingText)
        {
            // The client version is checked first, then replay rights for this session in the
            // given audit database; both come ahead of building and running the query.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // The phrase is not bound as a parameter: it goes through
            // StringPredicate.EscapeContainsString and is spliced in as a double-quoted phrase
            // inside a single-quoted literal, so matchingText save file yields a CONTAINS term on
            // Text with "save file" in double quotes. The session filter instead uses the
            // SessionId variable, bound later from Input. WITH (NOLOCK) reads without shared
            // locks, so rows from writes not yet committed can appear.
            string sqlText = Build(
                "SELECT",
                AllColumns,
                "FROM",
                typeof(WashEvent),
                "WITH (NOLOCK)",
                "WHERE",
                WashEvent.SessionId,
                "=",
                Variables.SessionId,
                "AND",
                "CONTAINS(", WashEvent.Text, ", " + "'\"" + StringPredicate.EscapeContainsString(matchingText) + "\"')",
                "ORDER BY",
                WashEvent.SequenceNumber);
            // Only SqlException is caught and handed to RaiseError; any other exception leaves the
            // method as is.
            try
            {
                // auditDatabaseId selects which audit store is queried; it is also bound as a
                // parameter, though the SQL text never refers to it.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sqlText))
                    {
                        // The using blocks dispose the command and the connection even when
                        // Execute throws.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, matchingText)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }

        #region Input/Output Parameters

        /// <summary>
        /// Carries the call arguments; each field's InputMapping points at the Variables member, by
        /// its integer value, that the SQL placeholder uses.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
            [InputMapping((int)Variables.MatchingText)]
            public string MatchingText;

            public Input(Guid sessionId, int auditDatabaseId, string matchngText)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                MatchingText = matchngText;
            }
        }

        #region Output ===
        // Note: Output must be well ordered!
        public struct Output
        {
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.SessionId)]
            public Guid SessionId;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.SequenceNumber)]
            public int SequenceNumber;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.SystemTime)]
            public long SystemTime;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.TimeStamp)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Event)]
            public int Event;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Pid)]
            public int Pid;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.WindowId)]
            public long WindowId;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Module)]
            public string Module;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Text)]
            public string Text;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.X)]
            public int X;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Y)]
            public int Y;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Width)]
            public int Width;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Height)]
            public int Height;
        }
        #endregion

        /// <summary>
        /// Every member is input-direction, and Input fields refer to them by their integer values.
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
        #endregion
    }
}
