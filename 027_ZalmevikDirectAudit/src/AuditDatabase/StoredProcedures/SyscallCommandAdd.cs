using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// SQLCLR stored procedure to add a new record in SyscallCommand table
    /// </summary>
    public partial class SyscallCommandAdd : AuditDatabaseStoredProcedure<SyscallCommandAdd, SyscallCommandAdd.Input, SyscallCommandAdd.Output, SyscallCommandAdd.Variables>
    {
        /// <summary>
        /// Creates a new SyscallCommandAdd stored procedure instance
        /// </summary>
        public SyscallCommandAdd() {}

        /// <summary> 
        /// Adds a new record in the SyscallCommand table
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        [SqlProcedure(Name = "SyscallCommandAdd")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            DateTime capturedTime,
            string machineName,
            string userName,
            string runAsUserName,
            string groupId,
            string effectiveUserId,
            string syscallName,
            string command,
            bool isMonitored,
            int numberOfArguments,
            string arguments,
            string workingDirectory,
            int processId,
            int parentProcessId,
            int exitCode,
            bool succeeded)
        {
            // check for incompatibilities
            CheckVersion(clientVersion);

            // prepare the source parameter variables values for insert in the local system database
            machineName = AuditTrailUtils.TruncateParameterValue(machineName, null, 150) ?? string.Empty;
            // The second argument is the fallback used when the value is missing; a null or empty
            // fallback leaves a null value null, so a missing machine name or user name becomes an
            // empty string here: the columns take no NULL and the size sum below reads Length.
            userName = AuditTrailUtils.TruncateParameterValue(userName, null, 150) ?? string.Empty;
            // Must run after userName is trimmed: a missing run-as user falls back to the already
            // trimmed login user, so both columns hold the same text.
            runAsUserName = AuditTrailUtils.TruncateParameterValue(runAsUserName, userName, 150);
            // Group and effective user identifiers fall back to "N/A" and are capped at 511
            // characters.
            groupId = AuditTrailUtils.TruncateParameterValue(groupId, "N/A", 511);
            effectiveUserId = AuditTrailUtils.TruncateParameterValue(effectiveUserId, "N/A", 511);
            // A missing system call name becomes an empty string, so it adds nothing to the size
            // but never makes Length fail.
            syscallName = AuditTrailUtils.TruncateParameterValue(syscallName, string.Empty, 256) ?? string.Empty;
            // A missing command becomes an empty string too.
            command = AuditTrailUtils.TruncateParameterValue(command, null, 449) ?? string.Empty;
            // Arguments fall back to an empty string and are capped at 2048 characters, so an
            // empty argument list adds zero to the size.
            arguments = AuditTrailUtils.TruncateParameterValue(arguments, string.Empty, 2048);
            // Working directory falls back to "N/A" and is capped at 2048 characters.
            workingDirectory = AuditTrailUtils.TruncateParameterValue(workingDirectory, "N/A", 2048);

            // Column order and parameter names must match the parameter list below; string.Format
            // has no placeholders here, so the text passes through unchanged.
            string sql = string.Format(@"INSERT INTO [dbo].[SyscallCommand] ([SessionId], [CapturedTime], [MachineName], [UserName], [RunAsUserName], [GroupId], [EffectiveUserId], [SyscallName], [Command], [IsMonitored], [NumberOfArguments], [Arguments], [WorkingDirectory], [ProcessId], [ParentProcessId], [ExitCode], [Succeeded], [Size], [Thumbprint]) VALUES (@SessionId, @CapturedTime, @MachineName, @UserName, @RunAsUserName, @GroupId, @EffectiveUserId, @SyscallName, @Command, @IsMonitored, @NumberOfArguments, @Arguments, @WorkingDirectory, @ProcessId, @ParentProcessId, @ExitCode, @Succeeded, @Size, @Thumbprint)");
            // The hash must be taken after trimming and over the same values that are inserted, in
            // this order, or a later check against the stored row would not match; a change to
            // fields or order changes every new thumbprint.
            string thumburPrint = SqlInstance.Current.ComputeHash(sessionId, capturedTime, machineName, userName, runAsUserName, groupId, effectiveUserId, syscallName, command, isMonitored, numberOfArguments, arguments, workingDirectory, processId, parentProcessId, exitCode, succeeded);
            // Row size in bytes: a fixed part of 58 without a thumbprint or 138 with one, plus two
            // bytes per character of each text field. Example: with a thumbprint, machine "host1"
            // (5), user "root" (4), run-as "root" (4), "N/A" twice (3 each), command "ls" (2),
            // arguments "-l" (2), directory "/tmp" (4), syscall "execve" (6) give 138 + 2 × 33 =
            // 204.
            int size = (thumburPrint == null ? 58 : 138) + machineName.Length * 2 + userName.Length * 2 + (runAsUserName != null?runAsUserName.Length * 2:0) + (groupId != null?groupId.Length * 2:0) + (effectiveUserId != null?effectiveUserId.Length * 2:0) + command.Length * 2 + (arguments != null?arguments.Length * 2:0) + workingDirectory.Length * 2 + syscallName.Length * 2;

            // The context connection runs inside the caller's session and transaction, so the
            // insert commits or rolls back with the calling batch.
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                // The context connection must be opened before a command can run on it.
                conn.Open();
                // The third argument is passed as false; its meaning is defined by CreateCommand.
                using (SqlCommand comm = CreateCommand(conn, sql, false))
                {
                    // Every placeholder in the INSERT text needs a parameter here; a missing one
                    // makes the statement fail at run time.
                    comm.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@CapturedTime", typeof(DateTime), capturedTime),
                            InputParameter("@MachineName", typeof(string), machineName),
                            InputParameter("@UserName", typeof(string), userName),
                            InputParameter("@RunAsUserName", typeof(string), runAsUserName),
                            InputParameter("@GroupId", typeof(string), groupId),
                            InputParameter("@EffectiveUserId", typeof(string), effectiveUserId),
                            InputParameter("@SyscallName", typeof(string), syscallName),
                            InputParameter("@Command", typeof(string), command),
                            InputParameter("@IsMonitored", typeof(bool), isMonitored),
                            InputParameter("@NumberOfArguments", typeof(int), numberOfArguments),
                            InputParameter("@Arguments", typeof(string), arguments),
                            InputParameter("@WorkingDirectory", typeof(string), workingDirectory),
                            InputParameter("@ProcessId", typeof(int), processId),
                            InputParameter("@ParentProcessId", typeof(int), parentProcessId),
                            InputParameter("@ExitCode", typeof(int), exitCode),
                            InputParameter("@Succeeded", typeof(bool), succeeded),
                            InputParameter("@Size", typeof(int), size),
                            InputParameter("@Thumbprint", typeof(string), thumburPrint)
                        });
                    // Runs the insert and sends its result to the caller through the pipe, so the
                    // row count reaches the client.
                    SqlContext.Pipe.ExecuteAndSend(comm);
                }
            }
        }

        /// <summary>
        /// SyscallCommandAdd stored procedure inputs
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Creates a new SyscallCommandAdd stored procedure input
            /// </summary>
            /// <param name="sessionId">Session identifier</param>
            /// <param name="capturedTime">Captured time in DateTime format</param>
            /// <param name="machineName">Name of the computer</param>
            /// <param name="userName">Login user of the session</param>
            /// <param name="runAsUserName">Real user account the command runs as</param>
            /// <param name="groupId">Real group identifier of the process</param>
            /// <param name="effectiveUserId">Effective uid id of the process</param>
            /// <param name="syscallName">System call name</param>
            /// <param name="command">Base name of the command that the application invoked</param>
            /// <param name="isMonitored">Flag to indicates whether it is a monitored group</param>
            /// <param name="numberOfArguments">Number of arguments of the command</param>
            /// <param name="arguments">Parameters of the command</param>
            /// <param name="workingDirectory">The current directory command launched</param>
            /// <param name="processId">Real PID</param>
            /// <param name="parentProcessId">Real parent PID</param>
            /// <param name="exitCode">The return with which the application terminated</param>
            /// <param name="succeeded">System call successful or not</param>
            public Input
                (Guid sessionId, 
                DateTime capturedTime, 
                string machineName,
                string userName,
                string runAsUserName,
                string groupId, 
                string effectiveUserId,
                string syscallName,
                string command, 
                bool isMonitored,
                int numberOfArguments,
                string arguments,
                string workingDirectory,
                int processId,
                int parentProcessId,
                int exitCode,
                bool succeeded)
            {
                // Every field of a struct must be assigned before its constructor returns, so each
                // input is set here even when it is unchanged.
                SessionId = sessionId;
                CapturedTime = capturedTime;
                MachineName = machineName;
                UserName = userName;
                RunAsUserName = runAsUserName;
                GroupId = groupId;
                EffectiveUserId = effectiveUserId;
                SyscallName = syscallName;
                Command = command;
                IsMonitored = isMonitored;
                NumberOfArguments = numberOfArguments;
                Arguments = arguments;
                WorkingDirectory = workingDirectory;
                ProcessId = processId;
                ParentProcessId = parentProcessId;
                ExitCode = exitCode;
                Succeeded = succeeded;
            }

            /// <summary> 
            /// STORED PROCEDURE INPUTS 
            /// </summary>
            [InputMapping((int) Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Each field is tied to its Variables member by the integer value; reordering the enum
            /// changes which input each field maps to.
            /// </summary>
            [InputMapping((int) Variables.CapturedTime)]
            public DateTime CapturedTime;

            [InputMapping((int) Variables.MachineName)]
            public string MachineName;

            [InputMapping((int) Variables.UserName)]
            public string UserName;

            [InputMapping((int) Variables.RunAsUserName)]
            public string RunAsUserName;

            [InputMapping((int) Variables.GroupId)]
            public string GroupId;

            [InputMapping((int) Variables.EffectiveUserId)]
            public string EffectiveUserId;

            [InputMapping((int) Variables.SyscallName)]
            public string SyscallName;

            [InputMapping((int) Variables.Command)]
            public string Command;
    
            /// <summary>
            /// Flag fields are copied as given; only the text fields are trimmed, and that happens
            /// in the stored procedure.
            /// </summary>
            [InputMapping((int) Variables.IsMonitored)]
            public bool IsMonitored;
        
            [InputMapping((int) Variables.NumberOfArguments)]
            public int NumberOfArguments;

            [InputMapping((int) Variables.Arguments)]
            public string Arguments;

            [InputMapping((int) Variables.WorkingDirectory)]
            public string WorkingDirectory;

            [InputMapping((int) Variables.ProcessId)]
            public int ProcessId;
    
            [InputMapping((int) Variables.ParentProcessId)]
            public int ParentProcessId;

            [InputMapping((int) Variables.ExitCode)]
            public int ExitCode;

            [InputMapping((int) Variables.Succeeded)]
            public bool Succeeded;
        }

        /// <summary>
        /// SyscallCommandeAdd variable identifiers
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Session identifier
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary>
            /// Captured time in DateTime format
            /// </summary>
            [Variable(Direction.Input)]
            CapturedTime,

            /// <summary>
            /// Name of the computer
            /// </summary>
            [Variable(Direction.Input)]
            MachineName,

            /// <summary>
            /// Login user of the session
            /// </summary>
            [Variable(Direction.Input)]
            UserName,
            
            /// <summary>
            /// Real user account the command runs as
            /// </summary>
            [Variable(Direction.Input)]
            RunAsUserName,

            /// <summary>
            /// Real group identifier of the process
            /// </summary>
            [Variable(Direction.Input)]
            GroupId,

            /// <summary>
            /// Effective uid id of the process
            /// </summary>
            [Variable(Direction.Input)]
            EffectiveUserId,

            /// <summary>
            /// System call name
            /// </summary>
            [Variable(Direction.Input)]
            SyscallName,

            /// <summary>
            /// Base name of the command that the application invoked
            /// </summary>
            [Variable(Direction.Input)]
            Command,

            /// <summary>
            /// Flag to indicates whether it is a monitored group
            /// </summary>
            [Variable(Direction.Input)]
            IsMonitored,

            /// <summary>
            /// Number of arguments of the command
            /// </summary>
            [Variable(Direction.Input)]
            NumberOfArguments,

            /// <summary>
            /// Parameters of the command
            /// </summary>
            [Variable(Direction.Input)]
            Arguments,

            /// <summary>
            /// The current directory command launched
            /// </summary>
            [Variable(Direction.Input)]
            WorkingDirectory,

            /// <summary>
            /// Real PID
            /// </summary>
            [Variable(Direction.Input)]
            ProcessId,

            /// <summary>
            /// Real parent PID
            /// </summary>
            [Variable(Direction.Input)]
            ParentProcessId,
            
            /// <summary>
            /// The return with which the application terminated 
            /// </summary>
            [Variable(Direction.Input)]
            ExitCode,

            /// <summary>
            /// System call successful or not
            /// </summary>
            [Variable(Direction.Input)]
            Succeeded,
        }
    }
}
