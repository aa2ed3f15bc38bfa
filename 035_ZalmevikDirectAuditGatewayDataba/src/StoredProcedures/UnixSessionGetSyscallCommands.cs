/*
 * Lists the captured system-call commands of one Unix session from the SyscallCommand table,
 * ordered by capture time, and can narrow the list to monitored commands. It checks the client
 * version, then requires both read and replay permission on the session. It picks one of two fixed
 * SQL strings, binds the session id by name and hands the command to Execute. The Output struct
 * maps eighteen SyscallCommand columns, and Input and Variables list session, monitored flag and
 * audit database in one order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetSyscallCommands : GatewayStoredProcedure<UnixSessionGetSyscallCommands, UnixSessionGetSyscallCommands.Input, UnixSessionGetSyscallCommands.Output, UnixSessionGetSyscallCommands.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetSyscallCommands")]
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, bool monitoredCommandsOnly,
            int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            // User must be granted permission to view the syscall commands and have permission to replay this session
            if (CanReadAuditTrail(sessionId, auditDatabaseId) == false ||
                CanReplayAuditTrail(sessionId, auditDatabaseId) == false)
            {
                RaiseUnauthorizedException("You have no permission to read data from or replay this Unix session");
            }
            try
            {
                // Get connection string for auditstore database
                string auditStoreConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                string SQL = null;
                // Only the choice between two fixed statements depends on the flag; no caller
                // value is concatenated into the SQL.
                if (monitoredCommandsOnly == true)
                {
                    // The same as the statement below plus the IsMonitored = 1 condition. Both
                    // sort by CapturedTime, so the flag only removes rows and never changes their
                    // order.
                    SQL = "SELECT * FROM [SyscallCommand] WHERE [SyscallCommand].[SessionId] = @SessionId AND [IsMonitored] = 1 ORDER BY  [SyscallCommand].[CapturedTime]";
                }
                else
                {
                    SQL = "SELECT * FROM [SyscallCommand] WHERE [SyscallCommand].[SessionId] = @SessionId ORDER BY  [SyscallCommand].[CapturedTime]";
                }
                using (SqlConnection connection = new SqlConnection(auditStoreConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, SQL))
                    {
                        // Parameters are built here by name with InputParameter rather than from
                        // the Input struct, so each name must match a placeholder such as
                        // @SessionId in the SQL strings above.
                        cmd.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof (Guid), sessionId),
                            InputParameter("@AuditDatabaseId", typeof (int), auditDatabaseId)
                        });
                        Execute(cmd);
                    }

                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Mapping order 0 to 2 (session, monitored flag, audit database) matches the order of
        /// StoredProcedure's arguments after clientVersion and the order of the Variables members.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public bool MonitoredCommandsOnly;

            [InputMapping(2)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, bool monitoredCommandsOnly, int auditDatabaseId)
            {
                // Fields are assigned by name, so the order of these assignments has no effect on
                // the result.
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                MonitoredCommandsOnly = monitoredCommandsOnly;
            }
        }

        /// <summary>
        /// Eighteen fields map ordinals 0 through 17 against SyscallCommand, one field per ordinal.
        /// Both statements use SELECT *, so each row carries whatever columns the table defines, in
        /// the table's own order.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(SyscallCommand), 0)]
            public Int64 Id;

            [ColumnMapping(typeof(SyscallCommand), 1)]
            public Guid SessionId;

            [ColumnMapping(typeof(SyscallCommand), 2)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(SyscallCommand), 3)]
            public String MachineName;

            [ColumnMapping(typeof(SyscallCommand), 4)]
            public String UserName;

            [ColumnMapping(typeof(SyscallCommand), 5)]
            public String RunAsUserName;

            [ColumnMapping(typeof(SyscallCommand), 6)]
            public String GroupId;

            [ColumnMapping(typeof(SyscallCommand), 7)]
            public String EffectiveUserId;

            [ColumnMapping(typeof(SyscallCommand), 8)]
            public String SyscallName;

            [ColumnMapping(typeof(SyscallCommand), 9)]
            public String Command;

            /// <summary>
            /// Is set to 1 on every row when monitoredCommandsOnly is true, because that statement
            /// filters on IsMonitored = 1.
            /// </summary>
            [ColumnMapping(typeof(SyscallCommand), 10)]
            public bool IsMonitored;

            [ColumnMapping(typeof(SyscallCommand), 11)]
            public int NumberOfArguments;

            [ColumnMapping(typeof(SyscallCommand), 12)]
            public String Arguments;

            [ColumnMapping(typeof(SyscallCommand), 13)]
            public String WorkingDirectory;

            [ColumnMapping(typeof(SyscallCommand), 14)]
            public int ProcessId;

            [ColumnMapping(typeof(SyscallCommand), 15)]
            public int ParentProcessId;

            [ColumnMapping(typeof(SyscallCommand), 16)]
            public int ExitCode;

            [ColumnMapping(typeof(SyscallCommand), 17)]
            public bool Succeeded;
        }

        /// <summary>
        /// The members follow the same order as the InputMapping indexes in Input, and all three
        /// are inputs; this procedure has no output variable.
        /// </summary>
        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            MonitoredCommandsOnly,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            AuditDatabaseId
        }
    }
}
