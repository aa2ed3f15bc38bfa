/*
 * Records one captured system call as a row in the SyscallCommand table. The string arguments are
 * first normalised, with missing values replaced, over-long values cut to each column's maximum
 * length, and several fields forced to non-null. A thumbprint is then computed over all the
 * normalised values, and a byte size is estimated from the fixed part, the thumbprint and the
 * string lengths. Finally, a single parameterised INSERT runs over the context connection. The
 * procedure returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using T = Zalmevik.DirectAudit.AuditDatabase.Tables;
using SP = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using TBL = Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SyscallCommandAdd : AuditDatabaseStoredProcedure<SyscallCommandAdd, SyscallCommandAdd.Input, SyscallCommandAdd.Output, SyscallCommandAdd.Variables>
    {
        /// <summary>
        /// Empty because the procedure returns no values.
        /// </summary>
        public struct Output { }
        /// <summary>
        /// The InputMapping positions 0 to 16 follow the order of StoredProcedure's parameters
        /// after clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public DateTime CapturedTime;
            [InputMapping(2)]
            public string MachineName;
            [InputMapping(3)]
            public string UserName;
            [InputMapping(4)]
            public string RunAsUserName;
            [InputMapping(5)]
            public string GroupId;
            [InputMapping(6)]
            public string EffectiveUserId;
            [InputMapping(7)]
            public string SyscallName;
            [InputMapping(8)]
            public string Command;
            [InputMapping(9)]
            public bool IsMonitored;
            [InputMapping(10)]
            public int NumberOfArguments;
            [InputMapping(11)]
            public string Arguments;
            [InputMapping(12)]
            public string WorkingDirectory;
            [InputMapping(13)]
            public int ProcessId;
            [InputMapping(14)]
            public int ParentProcessId;
            [InputMapping(15)]
            public int ExitCode;
            [InputMapping(16)]
            public bool Succeeded;

            public Input(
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
        }

        /// <summary>
        /// Declares the same seventeen fields as Input, all as inputs, and none as outputs, which
        /// matches the empty Output.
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
        }

        [SqlProcedure(Name = "SyscallCommandAdd"), StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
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
            // The version is checked before any normalisation or database work, so a rejected call
            // writes nothing.
            SP.SyscallCommandAdd.CheckVersion(clientVersion);

            // The second argument is the replacement used in place of a missing value, and the
            // third is the maximum length kept. A null or empty replacement leaves a null value
            // null, so a missing machine name or user name becomes an empty string here.
            machineName = AuditTrailUtils.TruncateParameterValue(machineName, null, TBL.MaxLengthConstraints.SyscallCommand_MachineName) ?? string.Empty;
            userName = AuditTrailUtils.TruncateParameterValue(userName, null, TBL.MaxLengthConstraints.SyscallCommand_UserName) ?? string.Empty;
            // Falls back to the user name, which is already normalised at this point, and keeps at
            // most 150 characters; if that user name is empty, a missing run-as name stays null.
            runAsUserName = AuditTrailUtils.TruncateParameterValue(runAsUserName, userName, 150);
            groupId = AuditTrailUtils.TruncateParameterValue(groupId, "N/A", TBL.MaxLengthConstraints.SyscallCommand_GroupId);
            effectiveUserId = AuditTrailUtils.TruncateParameterValue(effectiveUserId, "N/A", TBL.MaxLengthConstraints.SyscallCommand_EffectiveUserId);
            // An empty replacement leaves null as null, so the ?? is what makes the system call
            // name an empty string.
            syscallName = AuditTrailUtils.TruncateParameterValue(syscallName, string.Empty, TBL.MaxLengthConstraints.SyscallCommand_SyscallName) ?? string.Empty;
            // System call name, command, machine name and user name are never left null: their
            // columns take no NULL and their Length is read unguarded in the size sum.
            command = AuditTrailUtils.TruncateParameterValue(command, null, TBL.MaxLengthConstraints.SyscallCommand_Command) ?? string.Empty;
            // With an empty replacement, a missing argument list can stay null, which is why the
            // size sum checks it for null.
            arguments = AuditTrailUtils.TruncateParameterValue(arguments, string.Empty, TBL.MaxLengthConstraints.SyscallCommand_Arguments);
            // The "N/A" replacement keeps the working directory non-null, and its Length is read
            // unguarded in the size sum.
            workingDirectory = AuditTrailUtils.TruncateParameterValue(workingDirectory, "N/A", TBL.MaxLengthConstraints.SyscallCommand_WorkingDirectory);

            // Size and Thumbprint are not caller inputs; both are computed below. The format text
            // has no placeholders, so string.Format returns it as written.
            string sql = string.Format("INSERT INTO [dbo].[SyscallCommand] ([SessionId], [CapturedTime], [MachineName], [UserName], [RunAsUserName], [GroupId], [EffectiveUserId], [SyscallName], [Command], [IsMonitored], [NumberOfArguments], [Arguments], [WorkingDirectory], [ProcessId], [ParentProcessId], [ExitCode], [Succeeded], [Size], [Thumbprint]) VALUES (@SessionId, @CapturedTime, @MachineName, @UserName, @RunAsUserName, @GroupId, @EffectiveUserId, @SyscallName, @Command, @IsMonitored, @NumberOfArguments, @Arguments, @WorkingDirectory, @ProcessId, @ParentProcessId, @ExitCode, @Succeeded, @Size, @Thumbprint)");

            // The hash is taken after normalisation, so it covers the values actually stored
            // rather than the raw arguments.
            var thumbprint = SqlInstance.Current.ComputeHash(
                sessionId, capturedTime, machineName, userName, runAsUserName, groupId, 
                effectiveUserId, syscallName, command, isMonitored, 
                numberOfArguments, arguments, workingDirectory, 
                processId, parentProcessId, exitCode, succeeded);
            // The estimate is 58 bytes, plus 80 when a thumbprint exists, plus two bytes per
            // character of each string. For example, with machine "host1", user and run-as user
            // "root", group, effective user and directory "N/A", command "/bin/ls", system call
            // "execve" and no arguments, the total is 58+80+10+8+8+6+6+14+0+6+12 = 208.
            var size = 58 + (thumbprint == null ? 0 : 80) + machineName.Length * 2
                + userName.Length * 2 + (runAsUserName == null ? 0 : runAsUserName.Length * 2)
                + (groupId == null ? 0 : groupId.Length * 2)
                + (effectiveUserId == null ? 0 : effectiveUserId.Length * 2)
                + command.Length * 2 + (arguments == null ? 0 : arguments.Length * 2)
                + workingDirectory.Length * 2 + syscallName.Length * 2;

            // A context connection runs the insert on the calling session's own connection instead
            // of opening a new one.
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                conn.Open();
                using (SqlCommand cmd = CreateCommand(conn, sql, false))
                {
                    // Each parameter name matches its column in the INSERT text, and both the
                    // computed size and the thumbprint are passed as ordinary inputs.
                    cmd.Parameters.AddRange(new[] {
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
                        InputParameter("@Thumbprint", typeof(string), thumbprint) });
                    // Runs the insert in the caller's context, and any result or message goes back
                    // to the client.
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
        }

    }
}
