using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// SQLCLR stored procedure to add a new record in SyscallFilemon table
    /// </summary>
    public partial class SyscallFilemonAdd : AuditDatabaseStoredProcedure<SyscallFilemonAdd, SyscallFilemonAdd.Input, SyscallFilemonAdd.Output, SyscallFilemonAdd.Variables>
    {
        /// <summary>
        /// Creates a new SyscallFilemonAdd stored procedure instance
        /// </summary>
        public SyscallFilemonAdd() { }

        /// <summary> 
        /// Adds a new record in the SyscallFilemon table
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        [SqlProcedure(Name = "SyscallFilemonAdd")]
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
            int accessType,
            string command,
            string filename,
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
            // TruncateParameterValue leaves a null value null when the fallback is null or empty,
            // so a missing machine name or user name becomes an empty string here: the columns
            // take no NULL and the size sum below reads Length.
            userName = AuditTrailUtils.TruncateParameterValue(userName, null, 150) ?? string.Empty;
            // Must follow the trim of userName: a missing run-as user falls back to the trimmed
            // login user.
            runAsUserName = AuditTrailUtils.TruncateParameterValue(runAsUserName, userName, 150);
            // Group and effective user identifiers fall back to "N/A" and are capped at 511
            // characters.
            groupId = AuditTrailUtils.TruncateParameterValue(groupId, "N/A", 511);
            effectiveUserId = AuditTrailUtils.TruncateParameterValue(effectiveUserId, "N/A", 511);
            // A missing system call name becomes an empty string, adding zero to the size.
            syscallName = AuditTrailUtils.TruncateParameterValue(syscallName, string.Empty, 256) ?? string.Empty;
            // A missing command becomes an empty string too.
            command = AuditTrailUtils.TruncateParameterValue(command, null, 449) ?? string.Empty;
            // File name falls back to "N/A" and shares the 449 character cap used for command.
            filename = AuditTrailUtils.TruncateParameterValue(filename, "N/A", 449);
            // Working directory falls back to "N/A" and is capped at 2048 characters.
            workingDirectory = AuditTrailUtils.TruncateParameterValue(workingDirectory, "N/A", 2048);

            // Column order and parameter names must match the parameter list below; string.Format
            // has no placeholders and leaves the text unchanged.
            string sql = string.Format(@"INSERT INTO [dbo].[SyscallFilemon] ([SessionId], [CapturedTime], [MachineName], [UserName], [RunAsUserName], [GroupId], [EffectiveUserId], [SyscallName], [AccessType], [Command], [Filename], [WorkingDirectory], [ProcessId], [ParentProcessId], [ExitCode], [Succeeded], [Size], [Thumbprint]) VALUES (@SessionId, @CapturedTime, @MachineName, @UserName, @RunAsUserName, @GroupId, @EffectiveUserId, @SyscallName, @AccessType, @Command, @Filename, @WorkingDirectory, @ProcessId, @ParentProcessId, @ExitCode, @Succeeded, @Size, @Thumbprint)");
            // The hash covers the trimmed values in this order, including accessType; adding a
            // field or reordering changes every new thumbprint and breaks any later comparison
            // with stored rows.
            string thumburPrint = SqlInstance.Current.ComputeHash(sessionId, capturedTime, machineName, userName, runAsUserName, groupId, effectiveUserId, syscallName, accessType, command, filename, workingDirectory, processId, parentProcessId, exitCode, succeeded);
            // Fixed part is 57 without a thumbprint or 137 with one, one byte below the command
            // table, plus two bytes per text character. Example: with a thumbprint, machine
            // "host1" (5), user "root" (4), run-as "root" (4), "N/A" twice (3 each), command "cat"
            // (3), file "/etc/hosts" (10), directory "/tmp" (4), syscall "open" (4) give 137 + 2 ×
            // 40 = 217.
            int size = (thumburPrint == null ? 57 : 137) + machineName.Length * 2 + userName.Length * 2 + (runAsUserName != null?runAsUserName.Length * 2:0) + (groupId != null?groupId.Length * 2:0) + (effectiveUserId != null?effectiveUserId.Length * 2:0) + command.Length * 2 + (filename != null?filename.Length * 2:0) + workingDirectory.Length * 2 + syscallName.Length * 2;

            // The context connection shares the caller's session and transaction, so the row
            // commits or rolls back with the calling batch.
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                // The context connection must be opened before the command can run.
                conn.Open();
                // The third argument is passed as false; its meaning is defined by CreateCommand.
                using (SqlCommand comm = CreateCommand(conn, sql, false))
                {
                    // Every placeholder in the INSERT text, including @AccessType and @Filename,
                    // needs a parameter here or the statement fails at run time.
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
                        InputParameter("@AccessType", typeof(int), accessType),
                        InputParameter("@Command", typeof(string), command),
                        InputParameter("@Filename", typeof(string), filename),
                        InputParameter("@WorkingDirectory", typeof(string), workingDirectory),
                        InputParameter("@ProcessId", typeof(int), processId),
                        InputParameter("@ParentProcessId", typeof(int), parentProcessId),
                        InputParameter("@ExitCode", typeof(int), exitCode),
                        InputParameter("@Succeeded", typeof(bool), succeeded),
                        InputParameter("@Size", typeof(int), size),
                        InputParameter("@Thumbprint", typeof(string), thumburPrint)
                    });
                    // Runs the insert and returns its result to the caller through the pipe.
                    SqlContext.Pipe.ExecuteAndSend(comm);
                }
            }
        }

        /// <summary>
        /// SyscallFilemonAdd stored procedure inputs
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Creates a new SyscallFilemonAdd stored procedure input
            /// </summary>
            /// <param name="sessionId">Session identifier</param>
            /// <param name="capturedTime">Captured time in DateTime format</param>
            /// <param name="machineName">Name of the computer</param>
            /// <param name="userName">Login user of the session</param>
            /// <param name="runAsUserName">Real user account the command runs as</param>
            /// <param name="groupId">Real group identifier of the process</param>
            /// <param name="effectiveUserId">Effective uid id of the process</param>
            /// <param name="syscallName">System call name</param>
            /// <param name="accessType">Type of file access</param>
            /// <param name="command">Base name of the command that the application invoked</param>
            /// <param name="filename">File accessed by the application</param>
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
                int accessType, 
                string command, 
                string filename,
                string workingDirectory,
                int processId,
                int parentProcessId,
                int exitCode,
                bool succeeded)
            {
                // A struct constructor must assign every field before it returns, so each input is
                // set here.
                SessionId = sessionId;
                CapturedTime = capturedTime;
                MachineName = machineName;
                UserName = userName;
                RunAsUserName = runAsUserName;
                GroupId = groupId;
                EffectiveUserId = effectiveUserId;
                SyscallName = syscallName;
                AccessType = accessType;
                Command = command;
                Filename = filename;
                WorkingDirectory = workingDirectory;
                ProcessId = processId;
                ParentProcessId = parentProcessId;
                ExitCode = exitCode;
                Succeeded = succeeded;
            }

            /// <summary> 
            /// STORED PROCEDURE INPUTS 
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Each field is bound to its Variables member by integer value; inserting or
            /// reordering enum members changes the mapping.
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

            /// <summary>
            /// Access type is a plain integer stored as given; no range is checked here.
            /// </summary>
            [InputMapping((int) Variables.AccessType)]
            public int AccessType;

            [InputMapping((int) Variables.Command)]
            public string Command;
    
            /// <summary>
            /// File name is copied untrimmed here; the 449 character cap and "N/A" fallback apply
            /// only in the stored procedure.
            /// </summary>
            [InputMapping((int) Variables.Filename)]
            public string Filename;
            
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
        /// SyscallFilemonAdd variable identifiers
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
            /// Type of file access
            /// </summary>
            [Variable(Direction.Input)]
            AccessType,

            /// <summary>
            /// Base name of the command that the application invoked
            /// </summary>
            [Variable(Direction.Input)]
            Command,

            /// <summary>
            /// File accessed by the application
            /// </summary>
            [Variable(Direction.Input)]
            Filename,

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
