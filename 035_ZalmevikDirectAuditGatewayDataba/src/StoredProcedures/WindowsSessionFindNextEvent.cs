/*
 * Returns at most one WashEvent row. That row is the lowest-SequenceNumber event of a session
 * whose TimeStamp is at or after startFrom and whose Text matches a full-text phrase, optionally
 * narrowed to one module and one process id. After the version and replay-permission checks, the
 * query text is built in pieces, adding a filter clause only when its argument is set. It then
 * runs against the audit store database chosen by auditDatabaseId, with the Input values bound as
 * parameters.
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
    public class WindowsSessionFindNextEvent : GatewayStoredProcedure<WindowsSessionFindNextEvent, WindowsSessionFindNextEvent.Input, WindowsSessionFindNextEvent.Output, WindowsSessionFindNextEvent.Variables>
    {
        /// <summary>
        /// Member order follows the Input InputMapping positions 0 to 5. Module and Pid are
        /// declared even when the query leaves their clauses out.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            MatchingText,
            [Variable(Direction.Input)]
            StartFrom,
            [Variable(Direction.Input)]
            Module,
            [Variable(Direction.Input)]
            Pid
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public string MatchingText;
            /// <summary>
            /// StartFrom is compared with WashEvent.TimeStamp, not with SequenceNumber.
            /// </summary>
            [InputMapping(3)]
            public long StartFrom;
            [InputMapping(4)]
            public string Module;
            /// <summary>
            /// Pid is long here while the Output Pid field is int; the value -1 turns the Pid
            /// filter off.
            /// </summary>
            [InputMapping(5)]
            public long Pid;

            public Input(Guid sessionId, int auditDatabaseId, string matchngText, long startFrom, string module, long pid)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                MatchingText = matchngText;
                StartFrom = startFrom;
                Module = module;
                Pid = pid;
            }
        }
        public struct Output
        {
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

        [StoredProcedure(ExecuteAs= WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "WindowsSessionFindNextEvent")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string matchingText, long startFrom, string module, long pid)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // TOP(1) with ORDER BY SequenceNumber picks the earliest matching event in sequence
            // order, not the one with the smallest TimeStamp.
            string sql = ToSql("SELECT TOP(1)",
             AllColumns,
             "FROM", typeof(WashEvent), "WITH (NOLOCK)",
             "WHERE", WashEvent.SessionId, "=", Variables.SessionId);
            // A null or empty module skips the Module filter and pid -1 skips the Pid filter. For
            // example, module "" with pid -1 leaves only the session, timestamp and text
            // conditions, while a set module with pid 42 adds both AND clauses.
            if (!string.IsNullOrEmpty(module))
            {
                sql += ToSql("AND", WashEvent.Module, "=", Variables.Module);
            }
            if (pid != -1)
            {
                sql += ToSql("AND", WashEvent.Pid, "=", Variables.Pid);
            }
            // The TimeStamp comparison is inclusive. Passing the TimeStamp of an event already
            // found returns that same event again if it still comes first by SequenceNumber, so a
            // caller stepping forward must move startFrom past it. The search text is escaped and
            // embedded as a double-quoted CONTAINS phrase, and NOLOCK lets uncommitted rows be
            // read.
            sql += ToSql("AND", WashEvent.TimeStamp, ">=", Variables.StartFrom,
            "AND", "CONTAINS(", WashEvent.Text, ", '\"" + StringPredicate.EscapeContainsString(matchingText) + "\"')",
            "ORDER BY",
              WashEvent.SequenceNumber);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // All six Input values are bound whether or not their clauses were added,
                        // so the parameter list does not depend on module and pid.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, matchingText, startFrom, module, pid)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught and passed to RaiseError; other exceptions
                // propagate.
                RaiseError(e);
            }
        }
    }
}
