/*
 * Finds the first event of one Windows session, in SequenceNumber order, whose Text contains a
 * given phrase and whose TimeStamp is at or after startFrom. The search can be narrowed to one
 * module and one process id. StoredProcedure checks the client version and replay permission, then
 * builds the SQL in pieces with ToSql, adding a module or pid condition only when the caller
 * supplies one. It then opens the audit store named by auditDatabaseId and runs the command with
 * parameters from an Input value. Variables, Input and Output tie placeholders, arguments and
 * WashEvent columns together.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.35.0.0")]
    public class WindowsSessionFindNextEvent : GatewayStoredProcedure<WindowsSessionFindNextEvent, WindowsSessionFindNextEvent.Input, WindowsSessionFindNextEvent.Output, WindowsSessionFindNextEvent.Variables>
    {
        [SqlProcedure(Name = "WindowsSessionFindNextEvent")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId,
            int auditDatabaseId, string matchingText, long startFrom, string module, long pid)
        {
            // The version is checked, then replay rights, both ahead of building and running the
            // query.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // TOP(1) together with the later ORDER BY SequenceNumber yields at most one row: the
            // matching event with the lowest sequence number. The base WHERE holds only the
            // session filter, so the optional conditions below can each be appended with AND.
            string sqlText = ToSql(
                "SELECT TOP(1)",
                AllColumns,
                "FROM",
                typeof(WashEvent),
                "WITH (NOLOCK)",
                "WHERE",
                WashEvent.SessionId,
                "=",
                Variables.SessionId);
            // A null or empty module means no module filter, yet Module is still bound as a
            // parameter through Input.
            if (!string.IsNullOrEmpty(module))
            {
                sqlText += ToSql(
                    "AND", WashEvent.Module, "=", Variables.Module);
            }

            // -1 turns off the process filter; any other pid, 0 included, adds a Pid equality
            // condition. Example: module x with pid -1 gives the session filter, AND Module, then
            // the TimeStamp and CONTAINS conditions.
            if (pid != -1)
            {
                sqlText += ToSql(
                    "AND", WashEvent.Pid, "=", Variables.Pid);
            }

            // The >= comparison means an event whose TimeStamp equals startFrom still matches. The
            // phrase is escaped by StringPredicate.EscapeContainsString and set in double quotes
            // inside the literal, not passed as a parameter.
            sqlText += ToSql(
                "AND",
                WashEvent.TimeStamp, ">=", Variables.StartFrom,
                "AND",
                "CONTAINS(", WashEvent.Text, ", " + "'\"" + StringPredicate.EscapeContainsString(matchingText) + "\"')",
                "ORDER BY",
                WashEvent.SequenceNumber
            );
            // Only SqlException is caught and passed to RaiseError; anything else propagates.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sqlText))
                    {
                        // All six arguments go into Input, so Module and Pid are bound even when
                        // the SQL text does not refer to them.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, matchingText,
                            startFrom, module, pid)));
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
        /// Fields line up one to one with Variables through InputMapping. Pid is long here while
        /// Output.Pid is int.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
            [InputMapping((int)Variables.MatchingText)]
            public string MatchingText;
            [InputMapping((int)Variables.StartFrom)]
            public long StartFrom;
            [InputMapping((int)Variables.Module)]
            public string Module;
            [InputMapping((int)Variables.Pid)]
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
        /// Every member is input-direction; Input refers to them by their integer values.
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
            Pid,
        }
        #endregion
    }
}
