/*
 * Returns the recorded system-call commands of one Unix session as rows ordered by capture time,
 * optionally limited to those flagged as monitored. Unlike the single-bit procedures, Variables
 * declares only inputs. The row shape comes from Output, whose fields map one-to-one onto
 * SyscallCommand columns by index. StoredProcedure checks the client version and requires both
 * read and replay permission for the session. It then resolves the audit store connection from the
 * audit database id, runs a parameterized query and hands the command to Execute. SQL errors
 * raised inside that block go to RaiseError.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetSyscallCommands : GatewayStoredProcedure<UnixSessionGetSyscallCommands, UnixSessionGetSyscallCommands.Input, UnixSessionGetSyscallCommands.Output, UnixSessionGetSyscallCommands.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.MonitoredCommandsOnly)]
            public bool MonitoredCommandsOnly;

            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, bool monitoredCommandsOnly, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.MonitoredCommandsOnly = monitoredCommandsOnly;
            }
        }

        /// <summary>
        /// Each field pairs the SyscallCommand table type with one column index, so adding or
        /// reordering columns there affects this mapping.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.Id)]
            public long Id;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.SessionId)]
            public Guid SessionId;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.CapturedTime)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.MachineName)]
            public string MachineName;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.UserName)]
            public string UserName;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.RunAsUserName)]
            public string RunAsUserName;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.GroupId)]
            public string GroupId;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.EffectiveUserId)]
            public string EffectiveUserId;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.SyscallName)]
            public string SyscallName;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.Command)]
            public string Command;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.IsMonitored)]
            public bool IsMonitored;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.NumberOfArguments)]
            public int NumberOfArguments;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.Arguments)]
            public string Arguments;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.WorkingDirectory)]
            public string WorkingDirectory;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.ProcessId)]
            public int ProcessId;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.ParentProcessId)]
            public int ParentProcessId;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.ExitCode)]
            public int ExitCode;

            [ColumnMapping(typeof(SyscallCommand), (int)SyscallCommand.Succeeded)]
            public bool Succeeded;
        }

        /// <summary>
        /// No member has Output direction, because the data comes back as a result set rather than
        /// through out parameters.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            MonitoredCommandsOnly,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        /// <summary>
        /// The procedure name is set explicitly here, alongside the execution attribute shared with
        /// the other procedures.
        /// </summary>
        [SqlProcedure(Name = "UnixSessionGetSyscallCommands")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            bool monitoredCommandsOnly,
            int auditDatabaseId)
        {
            // The version is checked before the permission checks.
            CheckVersion(clientVersion);

            // Both permissions are required: a caller allowed to read but not to replay the
            // session still reaches RaiseUnauthorizedException.
            if (false == CanReadAuditTrail(sessionId, auditDatabaseId) || false == CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read data from or replay this Unix session");
            }

            try
            {
                // This overload takes only the id, so the target store is chosen from the audit
                // database id rather than from server or database names supplied by the caller.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                string query = null;
                // The two texts differ only in the IsMonitored = 1 filter. Both sort by
                // CapturedTime, so rows come back in capture order either way.
                if (monitoredCommandsOnly)
                {
                    query =
                        "SELECT * FROM [SyscallCommand] WHERE [SyscallCommand].[SessionId] = @SessionId AND [IsMonitored] = 1 " +
                        "ORDER BY  [SyscallCommand].[CapturedTime]";
                }
                else
                {
                    query =
                        "SELECT * FROM [SyscallCommand] WHERE [SyscallCommand].[SessionId] = @SessionId " +
                        "ORDER BY  [SyscallCommand].[CapturedTime]";
                }

                // The permission checks and query selection happen before this point, outside any
                // open connection.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, query))
                    {
                        // The session id travels as a typed Guid parameter, so it never becomes
                        // part of the SQL text.
                        command.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId)
                        });

                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught, and only for the connection and query steps.
                // Failures in the version or permission checks happen before the try block and are
                // not routed here.
                RaiseError(e);
            }
        }
    }
}
