/*
 * Lists the events of one Windows session in SequenceNumber order, optionally limited to a module
 * and a process id. After the version and replay-permission checks, the WHERE clause grows by one
 * AND clause for each filter that is set. The query then runs against the audit store database
 * chosen by auditDatabaseId, with all four Input values bound as parameters. Unlike the search
 * procedures, it applies no full-text condition.
 */
using System;
using Microsoft.SqlServer.Server;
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
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            Module,
            [Variable(Direction.Input)]
            Pid
        }

        /// <summary>
        /// InputMapping positions 0 to 3 follow the Variables order. The constructor assigns fields
        /// in a different order, which does not affect the positions.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public string Module;
            /// <summary>
            /// A Pid of -1 means no process filter is applied.
            /// </summary>
            [InputMapping(3)]
            public long Pid;

            public Input(Guid sessionId, int auditDatabaseId, string module, long pid)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Module = module;
                Pid = pid;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Only SystemTime, TimeStamp and Event are mapped, at WashEvent column ordinals 3 to
            /// 5, with Event typed as WashEventType, while the query selects AllColumns.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 3)]
            public long SystemTime;
            [ColumnMapping(typeof(WashEvent), 4)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashEvent), 5)]
            public WashEventType Event;
        }

        [StoredProcedure(ExecuteAs= WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string module, long pid)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // The query starts with only the session condition, and optional filters are appended
            // after it.
            string sql = ToSql("SELECT", AllColumns, "FROM", typeof(WashEvent), "WITH (NOLOCK)", "WHERE", WashEvent.SessionId, "=", Variables.SessionId);
            // For example, module "m" with pid -1 adds only the Module clause, and a null module
            // with pid 1234 adds only the Pid clause.
            if (!string.IsNullOrEmpty(module))
            {
                sql += ToSql("AND", WashEvent.Module, "=", Variables.Module);
            }
            if (pid != -1)
            {
                sql += ToSql("AND", WashEvent.Pid, "=", Variables.Pid);
            }
            // ORDER BY is appended last, after every optional AND clause, because it must follow
            // the whole WHERE clause.
            sql += ToSql("ORDER BY", WashEvent.SequenceNumber);
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // All four values are bound whether or not the Module and Pid clauses were
                        // added.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, module, pid)));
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
