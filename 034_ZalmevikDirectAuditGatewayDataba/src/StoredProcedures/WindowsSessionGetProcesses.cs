//+------------------------------------------------------------------------+
//  Description:
//
//  Gets all processes within a Windows Session.
//
//-------------------------------------------------------------------------

using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using SqlClr = Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Lists one row per process in a session, taken from that process's earliest WashEvent row.
    /// The list can optionally be limited to one module.
    /// </summary>
    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetProcesses
        : GatewayStoredProcedure<
            WindowsSessionGetProcesses,
            WindowsSessionGetProcesses.Input,
            WindowsSessionGetProcesses.Output,
            WindowsSessionGetProcesses.Variables>
    {
        public enum Variables
        {
            [SqlClr.Variable(SqlClr.Direction.Input)]
            SessionId,

            [SqlClr.Variable(SqlClr.Direction.Input)]
            AuditDatabaseId,

            [SqlClr.Variable(SqlClr.Direction.Input)]
            Module
        }

        public struct Input
        {
            [SqlClr.InputMapping(0)]
            public Guid SessionId;
            [SqlClr.InputMapping(1)]
            public Int32 AuditDatabaseId;
            [SqlClr.InputMapping(2)]
            public String Module;

            public Input(Guid sessionId, Int32 auditDatabaseId, String module)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.Module = module;
            }
        }

        /// <summary>
        /// Each row carries the Pid, Module and Text values of the process's earliest event.
        /// </summary>
        public struct Output
        {
            [SqlClr.ColumnMapping(typeof(WashEvent), WashEvent.Columns.Pid)]
            public Int64 Pid;

            [SqlClr.ColumnMapping(typeof(WashEvent), WashEvent.Columns.Module)]
            public String Module;

            [SqlClr.ColumnMapping(typeof(WashEvent), WashEvent.Columns.Text)]
            public String Text;
        }

        /// <summary>
        /// The client version is checked first, then the permission check runs. Both happen before
        /// the script is built or any connection is opened.
        /// </summary>
        [SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int32 auditDatabaseId, String module)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Check permission
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Prepare scripts
            String script = ToSql(
                    "WITH Processes AS",
                    "(",
                    "SELECT", WashEvent.Pid, ", MIN(", WashEvent.SequenceNumber, ") AS SmallestSequenceNumber",
                    "FROM", typeof(WashEvent), "WITH (NOLOCK)",
                    "WHERE", WashEvent.SessionId, "=", Variables.SessionId
                );

            // A null or empty module adds no filter, so every process in the session is
            // considered. Otherwise the CTE looks only at events whose Module equals the argument.
            if (!String.IsNullOrEmpty(module))
            {
                script += ToSql(
                    "AND", WashEvent.Module, "=", Variables.Module
                    );
            }

            // The CTE keeps each Pid with its smallest sequence number. The join then fetches the
            // WashEvent row with that Pid and number, limited again to this session. For example,
            // Pid 42 with events at sequence 9, 3 and 15 yields the row at sequence 3.
            script += ToSql(
                    "GROUP BY", WashEvent.Pid,
                    ")",
                    "SELECT",
                    AllColumns,
                    "FROM Processes WITH (NOLOCK) LEFT JOIN",
                    typeof(WashEvent), "WITH (NOLOCK)",
                    "ON Processes.Pid = ", WashEvent.Pid,
                    "AND Processes.SmallestSequenceNumber =", WashEvent.SequenceNumber,
                    "WHERE", WashEvent.SessionId, "=", Variables.SessionId
                );

            try
            {
                String connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, script))
                    {
                        // Module is bound even when it is null or empty. The script refers to it
                        // only when the AND clause was appended.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId, module)));
                        Execute(command);
                    }
                }

            }
            catch (SqlException ex)
            {
                // Errors from the connection or the query are passed to RaiseError with the
                // original SqlException.
                RaiseError(ex);
            }
        }
    }
}
