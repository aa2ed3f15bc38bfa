/*
 * Lists the events of one Windows session in SequenceNumber order, optionally limited to one
 * module and one process id, from the audit store chosen by auditDatabaseId. StoredProcedure
 * checks the client version and replay permission. It assembles the SQL with ToSql, appending the
 * optional filters to a base session filter and putting ORDER BY last. It then opens the audit
 * store and runs the command with parameters from an Input value. Output maps only the SystemTime,
 * TimeStamp and Event columns, the last as a WashEventType.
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
    public class WindowsSessionGetTimeline : GatewayStoredProcedure<WindowsSessionGetTimeline, WindowsSessionGetTimeline.Input, WindowsSessionGetTimeline.Output, WindowsSessionGetTimeline.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string module,
            long pid)
        {
            // Version and replay rights are checked ahead of building and running the query.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // There is no text search here; each optional condition is appended with AND after
            // this session filter.
            string sqlText = ToSql(
                "SELECT",
                AllColumns,
                "FROM",
                typeof(WashEvent),
                "WITH (NOLOCK)",
                "WHERE",
                WashEvent.SessionId,
                "=",
                Variables.SessionId);
            // A null or empty module skips the module filter.
            if (!string.IsNullOrEmpty(module))
            {
                sqlText += ToSql(
                    "AND", WashEvent.Module, "=", Variables.Module);
            }

            // -1 skips the process filter. Example: an empty module with pid 42 gives the session
            // filter AND Pid, ordered by SequenceNumber. An empty module with pid -1 returns the
            // whole session.
            if (pid != -1)
            {
                sqlText += ToSql(
                    "AND", WashEvent.Pid, "=", Variables.Pid);
            }

            // ORDER BY is appended last so that it follows whichever filters were added.
            sqlText += ToSql(
                "ORDER BY",
                WashEvent.SequenceNumber);
            // Only SqlException is caught and passed to RaiseError; other exceptions propagate.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sqlText))
                    {
                        // Module and Pid always go into Input, so their parameters exist even when
                        // those filters were skipped.
                        command.Parameters.AddRange(Parameters(new Input(sessionId,
                            auditDatabaseId, module, pid)));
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
        /// Each field maps to a Variables member by its integer value; the order of the
        /// constructor's assignments has no effect on that mapping.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
            [InputMapping((int)Variables.Module)]
            public string Module;
            [InputMapping((int)Variables.Pid)]
            public long Pid;

            public Input(Guid sessionId, int auditDatabaseId, string module, long pid)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Module = module;
                Pid = pid;
            }
        }

        #region Output ===
        // Note: Output must be well ordered!
        public struct Output
        {
            /// <summary>
            /// Only three columns are mapped here, and Event is typed as WashEventType rather than
            /// the int used by the search procedures.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.SystemTime)]
            public long SystemTime;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.TimeStamp)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.Event)]
            public WashEventType Event;
        }
        #endregion

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            Module,
            [Variable(Direction.Input)]
            Pid,
        }
        #endregion

    }
}
