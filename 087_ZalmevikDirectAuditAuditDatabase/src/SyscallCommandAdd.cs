/*
 * Registers a SQL CLR stored procedure that stores one captured system-call record as a new row of
 * the dbo.SyscallCommand table. After the client version check, it caps each text argument at a
 * fixed length and replaces missing ones with fallbacks. It then hashes all seventeen values into
 * a thumbprint and estimates the row's size in bytes. The insert runs on the context connection,
 * with every value plus the size and the thumbprint passed as typed input parameters, and any
 * results are sent through the SqlContext pipe. The Input struct and the Variables enum map each
 * argument to a procedure variable for the generic base class.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SyscallCommandAdd : AuditDatabaseStoredProcedure<SyscallCommandAdd, SyscallCommandAdd.Input, SyscallCommandAdd.Output, SyscallCommandAdd.Variables>
    {
        /// <summary>
        /// The seventeen fields follow the order of the procedure's arguments after clientVersion,
        /// and each InputMapping names the Variables entry that the field feeds.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.CapturedTime)]
            public DateTime CapturedTime;
            [InputMapping((int)Variables.MachineName)]
            public string MachineName;
            [InputMapping((int)Variables.UserName)]
            public string UserName;
            [InputMapping((int)Variables.RunAsUserName)]
            public string RunAsUserName;
            [InputMapping((int)Variables.GroupId)]
            public string GroupId;
            [InputMapping((int)Variables.EffectiveUserId)]
            public string EffectiveUserId;
            [InputMapping((int)Variables.SyscallName)]
            public string SyscallName;
            [InputMapping((int)Variables.Command)]
            public string Command;
            [InputMapping((int)Variables.IsMonitored)]
            public bool IsMonitored;
            [InputMapping((int)Variables.NumberOfArguments)]
            public int NumberOfArguments;
            [InputMapping((int)Variables.Arguments)]
            public string Arguments;
            [InputMapping((int)Variables.WorkingDirectory)]
            public string WorkingDirectory;
            [InputMapping((int)Variables.ProcessId)]
            public int ProcessId;
            [InputMapping((int)Variables.ParentProcessId)]
            public int ParentProcessId;
            [InputMapping((int)Variables.ExitCode)]
            public int ExitCode;
            [InputMapping((int)Variables.Succeeded)]
            public bool Succeeded;

            /// <summary>
            /// The constructor takes its arguments in the same order as the procedure's inputs, so
            /// callers can pass them positionally.
            /// </summary>
            public Input(Guid sessionId, DateTime capturedTime, string machineName, string userName, string runAsUserName, string groupId, string effectiveUserId, string syscallName, string command, bool isMonitored, int numberOfArguments, string arguments, string workingDirectory, int processId, int parentProcessId, int exitCode, bool succeeded)
            {
                this.SessionId = sessionId;
                this.CapturedTime = capturedTime;
                this.MachineName = machineName;
                this.UserName = userName;
                this.RunAsUserName = runAsUserName;
                this.GroupId = groupId;
                this.EffectiveUserId = effectiveUserId;
                this.SyscallName = syscallName;
                this.Command = command;
                this.IsMonitored = isMonitored;
                this.NumberOfArguments = numberOfArguments;
                this.Arguments = arguments;
                this.WorkingDirectory = workingDirectory;
                this.ProcessId = processId;
                this.ParentProcessId = parentProcessId;
                this.ExitCode = exitCode;
                this.Succeeded = succeeded;
            }
        }   //  struct Input

        /// <summary>
        /// Every entry here is an input. Size and Thumbprint are computed inside the procedure, so
        /// they have no entry.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            CapturedTime,
            [Variable(Direction.Input)]
            MachineName,
            [Variable(Direction.Input)]
            UserName,
            [Variable(Direction.Input)]
            RunAsUserName,
            [Variable(Direction.Input)]
            GroupId,
            [Variable(Direction.Input)]
            EffectiveUserId,
            [Variable(Direction.Input)]
            SyscallName,
            [Variable(Direction.Input)]
            Command,
            [Variable(Direction.Input)]
            IsMonitored,
            [Variable(Direction.Input)]
            NumberOfArguments,
            [Variable(Direction.Input)]
            Arguments,
            [Variable(Direction.Input)]
            WorkingDirectory,
            [Variable(Direction.Input)]
            ProcessId,
            [Variable(Direction.Input)]
            ParentProcessId,
            [Variable(Direction.Input)]
            ExitCode,
            [Variable(Direction.Input)]
            Succeeded,            
        }   //  enum Variables

        /// <summary>
        /// The procedure is exposed to SQL under this name. Here ExecuteBy lists two callers,
        /// separated by a comma.
        /// </summary>
        [SqlProcedure(Name = "SyscallCommandAdd")]
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "managementdb,collector")]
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
            // The version check runs before any argument is altered, so truncation and fallbacks
            // apply only once it has returned.
            CheckVersion(clientVersion);

            // TruncateParameterValue takes a fallback value and a maximum length; a null or empty
            // fallback leaves a null value null. Machine and user names become empty strings
            // instead, since their lengths are read unguarded when the size is computed below.
            machineName = machineName.TruncateParameterValue(null, 150) ?? string.Empty;
            userName = userName.TruncateParameterValue(null, 150) ?? string.Empty;
            // A null run-as user name takes the already truncated user name. If that user name is
            // the empty string, the rule above leaves the run-as name null, and the size sum below
            // guards against that.
            runAsUserName = runAsUserName.TruncateParameterValue(userName, 150);

            // With the non-empty fallback N/A, a missing group ID or effective user ID is stored
            // as N/A, which adds 6 bytes to the size below.
            groupId = groupId.TruncateParameterValue("N/A", 511);
            effectiveUserId = effectiveUserId.TruncateParameterValue("N/A", 511);

            // The empty fallback leaves a null syscall name null, so the ?? supplies the empty
            // string that the size sum needs, because it reads this length with no null check.
            syscallName = syscallName.TruncateParameterValue(string.Empty, 256) ?? string.Empty;

            // Command is capped at 449 characters and becomes an empty string when missing, since
            // its length is also read unguarded when the size is computed.
            command = command.TruncateParameterValue(null, 449) ?? string.Empty;
            // Arguments also has an empty fallback but no ??, so it can stay null. The size sum
            // checks it for null before reading its length.
            arguments = arguments.TruncateParameterValue(string.Empty, 2048);
            // A missing working directory becomes N/A. The size sum depends on that fallback,
            // because it reads this length without a null check.
            workingDirectory = workingDirectory.TruncateParameterValue("N/A", 2048);

            // The statement lists nineteen columns: the seventeen inputs plus Size and Thumbprint.
            // They appear in the same order as the parameters added below.
            const string sql = "INSERT INTO [dbo].[SyscallCommand] ([SessionId], [CapturedTime], [MachineName], [UserName], [RunAsUserName], [GroupId], [EffectiveUserId], [SyscallName], [Command], [IsMonitored], [NumberOfArguments], [Arguments], [WorkingDirectory], [ProcessId], [ParentProcessId], [ExitCode], [Succeeded], [Size], [Thumbprint]) VALUES (@SessionId, @CapturedTime, @MachineName, @UserName, @RunAsUserName, @GroupId, @EffectiveUserId, @SyscallName, @Command, @IsMonitored, @NumberOfArguments, @Arguments, @WorkingDirectory, @ProcessId, @ParentProcessId, @ExitCode, @Succeeded, @Size, @Thumbprint)";

            // The hash is computed after truncation and fallbacks, so the thumbprint covers the
            // values actually stored rather than the raw arguments. A null thumbprint adds nothing
            // to the size.
            string thumbprint = SqlInstance.Current.ComputeHash(sessionId, capturedTime, machineName, userName, runAsUserName, groupId, effectiveUserId, syscallName, command, isMonitored, numberOfArguments, arguments, workingDirectory, processId, parentProcessId, exitCode, succeeded);

            // The size is 58 bytes for the fixed-size fields, plus 80 for a non-null thumbprint,
            // plus two bytes per character of each string. For example, take machine host1 (5
            // characters), user bob (3), run-as bob (3), group ID and effective user ID N/A (3
            // each), syscall execve (6), command /bin/ls (7), null arguments, and working
            // directory /tmp (4). That gives 58 + 80 + 2 × 34 = 206.
            int size = 58                                       // Size for all fields without strings
                + (thumbprint == null ? 0 : 80)                 // Thumbprint
                + machineName.Length * 2                        // MachineName       
                + userName.Length * 2                           // UserName     
                + (runAsUserName == null ? 0 : runAsUserName.Length * 2)   // RunAsUserName 
                + (groupId == null ? 0 : groupId.Length * 2)       // GroupId 
                + (effectiveUserId == null ? 0 : effectiveUserId.Length * 2)       // EffectiveUserId 
                + command.Length * 2                            // Command   
                + (arguments == null ? 0 : arguments.Length * 2)
                + workingDirectory.Length * 2
                + syscallName.Length * 2;

            // Open db connection (for inserition) in the current context
            using (var sqlConnection = new SqlConnection("context connection=true"))
            {
                // The context connection binds to the session that called the procedure, so the
                // insert runs inside that caller's transaction context.
                sqlConnection.Open();

                // insert
                using (SqlCommand sqlCommand = CreateCommand(sqlConnection, sql, false))
                {
                    // Input parameters
                    sqlCommand.Parameters.AddRange(new[]
                    {
                        InputParameter("@SessionId",             typeof(Guid),                   sessionId),                        
                        InputParameter("@CapturedTime",          typeof(DateTime),               capturedTime),                        
                        InputParameter("@MachineName",           typeof(string),                 machineName),
                        InputParameter("@UserName",              typeof(string),                 userName),
                        InputParameter("@RunAsUserName",         typeof(string),                 runAsUserName),
                        InputParameter("@GroupId",               typeof(string),                 groupId),
                        InputParameter("@EffectiveUserId",       typeof(string),                 effectiveUserId),
                        InputParameter("@SyscallName",           typeof(string),                 syscallName),
                        InputParameter("@Command",               typeof(string),                 command),
                        InputParameter("@IsMonitored",           typeof(bool),                   isMonitored),
                        InputParameter("@NumberOfArguments",     typeof(int),                    numberOfArguments),
                        InputParameter("@Arguments",             typeof(string),                 arguments),
                        InputParameter("@WorkingDirectory",      typeof(string),                 workingDirectory),
                        InputParameter("@ProcessId",             typeof(int),                    processId),
                        InputParameter("@ParentProcessId",       typeof(int),                    parentProcessId),
                        InputParameter("@ExitCode",              typeof(int),                    exitCode),
                        InputParameter("@Succeeded",             typeof(bool),                   succeeded),
                        InputParameter("@Size",                  typeof(int),                    size),
                        InputParameter("@Thumbprint",            typeof(string),                 thumbprint),
                    });

                    // Any results of the insert are sent to the caller. No handler wraps this
                    // procedure, so a failure reaches the caller as an exception, and the using
                    // blocks still dispose of the command and the connection.
                    SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                }
            }
        }   //  SyscallCommandAdd()
    }   //  class SyscallCommandAdd
}   //  namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
