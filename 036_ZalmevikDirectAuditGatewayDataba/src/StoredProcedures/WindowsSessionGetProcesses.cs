/*
 * Lists the processes seen in one recorded session, returning for each Pid the WashEvent row with
 * that process's smallest sequence number. A common table expression groups the session's events
 * by Pid and keeps each group's minimum SequenceNumber. The outer query joins back to WashEvent on
 * Pid and that number to fetch the full row. An optional module filter is spliced into the CTE's
 * WHERE clause. The replay permission is checked before the SQL is built or any connection is
 * opened.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetProcesses : GatewayStoredProcedure<WindowsSessionGetProcesses, WindowsSessionGetProcesses.Input, WindowsSessionGetProcesses.Output, WindowsSessionGetProcesses.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, string module)
        {
            CheckVersion(clientVersion);

            // check replay permission
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Build the select statement
            string sql = ToSql(new object[] {
                        "WITH Processes AS",
                        "(",
                            "SELECT",
                                Tables.WashEvent.Pid,
                                ", MIN(",
                                Tables.WashEvent.SequenceNumber,
                                ") AS SmallestSequenceNumber",
                            "FROM",
                                typeof(Tables.WashEvent),
                            "WITH (NOLOCK)",
                            "WHERE",
                                Tables.WashEvent.SessionId,
                                "=",
                                Variables.SessionId,
            });

            // A null or empty module means no filter, so an empty string returns every process
            // rather than none.
            if (!string.IsNullOrEmpty(module))
            {
                // This fragment must be appended between the WHERE and GROUP BY pieces; it limits
                // which events are grouped, and therefore which Pids appear and which minimum each
                // gets.
                sql += ToSql(new object[] {
                                "AND",
                                    Tables.WashEvent.Module,
                                    "=",
                                    Variables.Module,
                });
            }

            // The outer WHERE repeats the session filter because the join only matches Pid and
            // sequence number, which could also match rows from other sessions.
            sql += ToSql(new object[] {
                            "GROUP BY",
                                Tables.WashEvent.Pid,
                          ")",
                          "SELECT",
                                AllColumns,
                          "FROM Processes WITH (NOLOCK) LEFT JOIN",
                                typeof(Tables.WashEvent),
                          "WITH (NOLOCK)",
                          "ON Processes.Pid = ",
                                Tables.WashEvent.Pid,
                          "AND Processes.SmallestSequenceNumber =",
                                Tables.WashEvent.SequenceNumber,
                          "WHERE",
                                Tables.WashEvent.SessionId,
                                "=",
                                Variables.SessionId,
            });

            // Do the work
            try
            {
                string cs = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (SqlConnection connection = new SqlConnection(cs))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // Module is passed as a parameter even when the filter is omitted and
                        // @Module does not appear in the SQL.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, module)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public int AuditDatabaseId;
            /// <summary>
            /// May be null or empty; the SQL filter is added only when it is neither.
            /// </summary>
            [InputMapping(2)] public string Module;

            public Input(Guid sessionId, int auditDatabaseId, string module)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Module = module;
            }
        }
        /// <summary>
        /// Each output row gives the process id, plus the module and text from that process's
        /// earliest event in the session.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.WashEvent), Tables.WashEvent.Pid)]
            public long Pid;

            [ColumnMapping(typeof(Tables.WashEvent), Tables.WashEvent.Module)]
            public string Module;

            [ColumnMapping(typeof(Tables.WashEvent), Tables.WashEvent.Text)]
            public string Text;
        }
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] AuditDatabaseId,
            [Variable(Direction.Input)] Module,
        }
    }
}
