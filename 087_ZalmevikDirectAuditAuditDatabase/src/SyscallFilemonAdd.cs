/*
 * Stores one file-monitoring syscall record in SyscallFilemon. The string inputs are first
 * truncated to per-column limits, each with its own fallback argument. A thumbprint is then
 * computed over the truncated values and a byte size is estimated, and both are inserted alongside
 * the record through a context connection. Because the hash and the size follow truncation, they
 * are based on the values actually stored. Input mirrors the sixteen parameters after
 * clientVersion in order, and Output is empty.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class SyscallFilemonAdd : AuditDatabaseStoredProcedure<SyscallFilemonAdd, SyscallFilemonAdd.Input, SyscallFilemonAdd.Output, SyscallFilemonAdd.Variables>
    {
		/// <summary>
		/// SqlProcedure names the SQL object SyscallFilemonAdd, and ExecuteBy lists two callers,
		/// managementdb and collector.
		/// </summary>
		[SqlProcedure(Name = "SyscallFilemonAdd")]
		[StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, DateTime capturedTime, string machineName, string userName, string runAsUserName
		                                 , string groupId, string effectiveUserId, string syscallName, int accessType, string command, string filename, string workingDirectory
										 , int processId, int parentProcessId, int exitCode, bool succeeded)
		{
			CheckVersion(clientVersion);

            // The limits differ per field: 150 for the machine and user names, 511 for the group
            // and effective user ids, 256 for the syscall name, 449 for the command and filename,
            // and 2048 for the working directory.
            machineName = AuditTrailUtils.TruncateParameterValue(machineName, (String)null, 150) ?? string.Empty;
            userName = AuditTrailUtils.TruncateParameterValue(userName, (String)null, 150) ?? string.Empty;
            // This step must stay after the userName line, because its second argument is the user
            // name already truncated and made non-null.
            runAsUserName = AuditTrailUtils.TruncateParameterValue(runAsUserName, userName, 150);
            // groupId, effectiveUserId and filename get no ?? step, so the size sum checks each of
            // them for null before reading its length.
            groupId = AuditTrailUtils.TruncateParameterValue(groupId, "N/A", 511);
            effectiveUserId = AuditTrailUtils.TruncateParameterValue(effectiveUserId, "N/A", 511);
            // A missing machine name, user name, syscallName or command becomes an empty string
            // rather than null, so its length is always readable in the size sum.
            syscallName = AuditTrailUtils.TruncateParameterValue(syscallName, string.Empty, 256) ?? string.Empty;
            command = AuditTrailUtils.TruncateParameterValue(command, (String)null, 449) ?? string.Empty;
            filename = AuditTrailUtils.TruncateParameterValue(filename,  "N/A", 449);
            workingDirectory = AuditTrailUtils.TruncateParameterValue(workingDirectory,  "N/A", 2048);

			// The column list and the VALUES list are in the same order and must stay aligned when
			// a column is added.
			string query = @"INSERT INTO [dbo].[SyscallFilemon] ([SessionId], [CapturedTime], [MachineName], [UserName], [RunAsUserName], [GroupId], [EffectiveUserId], [SyscallName], [AccessType], [Command], [Filename], [WorkingDirectory], [ProcessId], [ParentProcessId], [ExitCode], [Succeeded], [Size], [Thumbprint]) VALUES (@SessionId, @CapturedTime, @MachineName, @UserName, @RunAsUserName, @GroupId, @EffectiveUserId, @SyscallName, @AccessType, @Command, @Filename, @WorkingDirectory, @ProcessId, @ParentProcessId, @ExitCode, @Succeeded, @Size, @Thumbprint)"; 
			// ComputeHash receives the truncated values in column order. The thumbprint may be
			// null, which changes the size term. For example, with a null thumbprint and a
			// 5-character machine name as the only non-empty string, size is 24 + 32 + 10 + 1 =
			// 67.
			string thumbprint = SqlInstance.Current.ComputeHash(sessionId, capturedTime, machineName, userName, runAsUserName, groupId, effectiveUserId, syscallName, accessType, command, filename, workingDirectory, processId, parentProcessId, exitCode, succeeded);
            // Size adds 6 ints, 32 or 112 bytes depending on whether a thumbprint exists, 2 bytes
            // per string character, and 1 byte for the flag. For example, 24 + 112 + 2 × 40
            // characters + 1 = 217. machineName, userName, command and workingDirectory are read
            // without a null check; none of them is null here.
            int size = sizeof(int) * 6 + (thumbprint == null ? sizeof(byte) * 32 : sizeof(byte) * 112)
			            + machineName.Length * 2 + userName.Length * 2 + (runAsUserName != null ? runAsUserName.Length * 2 : 0) + (groupId != null ? groupId.Length * 2 : 0) + (effectiveUserId != null ? effectiveUserId.Length * 2 : 0) + command.Length * 2 + (filename != null ? filename.Length * 2 : 0) + workingDirectory.Length * 2 + syscallName.Length * 2 /* string fileds */
                        + sizeof(sbyte); 

            // A dedicated context connection is opened and disposed here. The inner command is
            // named command2 because command is already the syscall parameter.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
			{
				connection.Open();
				using (SqlCommand command2 = CreateCommand(connection, query))
				{
                    // Every @-name must match the query text; @Size and @Thumbprint carry the two
                    // values computed above rather than caller input.
                    command2.Parameters.AddRange(new SqlParameter[] { 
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
						InputParameter("@Thumbprint", typeof(string), thumbprint),
					});
					// The insert is executed and nothing is read back, which matches the empty
					// Output.
					SqlContext.Pipe.ExecuteAndSend(command2);
				}
			}
		}

		/// <summary>
		/// Field positions 0 to 15 follow the StoredProcedure parameters after clientVersion; Size
		/// and Thumbprint have no field because they are computed inside the procedure.
		/// </summary>
		public struct Input
		{
			[InputMappingAttribute(0)]
			public Guid SessionId;
			[InputMappingAttribute(1)]
			public DateTime CapturedTime;
            [InputMappingAttribute(2)]
            public string MachineName;
			[InputMappingAttribute(3)]
            public string UserName;
			[InputMappingAttribute(4)]
			public string RunAsUserName;
			[InputMappingAttribute(5)]
			public string GroupId;
			[InputMappingAttribute(6)]
			public string EffectiveUserId;
			[InputMappingAttribute(7)]
			public string SyscallName;
			[InputMappingAttribute(8)]
			public Int32 AccessType;
			[InputMappingAttribute(9)]
			public string Command;
			[InputMappingAttribute(10)]
			public string Filename;
			[InputMappingAttribute(11)]
			public string WorkingDirectory;
			[InputMappingAttribute(12)]
			public Int32 ProcessId;
			[InputMappingAttribute(13)]
			public Int32 ParentProcessId;
			[InputMappingAttribute(14)]
			public Int32 ExitCode;
			[InputMappingAttribute(15)]
			public Boolean Succeeded;
			
			public Input(Guid sessionId, DateTime capturedTime, string machineName, string userName
						, string runAsUserName, string groupId, string effectiveUserId, string syscallName
						, Int32 accessType, string command, string filename, string workingDirectory
						, Int32 processId, Int32 parentProcessId, Int32 exitCode, Boolean succeeded)
			{
				this.SessionId = sessionId;
				this.CapturedTime = capturedTime;
				this.MachineName = machineName;
				this.UserName = userName;
				this.RunAsUserName = runAsUserName;
				this.GroupId = groupId;
				this.EffectiveUserId = effectiveUserId;
				this.SyscallName = syscallName;
				this.AccessType = accessType;
				this.Command = command;
				this.Filename = filename;
				this.WorkingDirectory = workingDirectory;
				this.ProcessId = processId;
				this.ParentProcessId = parentProcessId;
				this.ExitCode = exitCode;
				this.Succeeded = succeeded;
			}
			
		}

		public struct Output
		{
		}

		/// <summary>
		/// Only the sixteen inputs are listed, all with the default direction; size and thumbprint
		/// have no entry.
		/// </summary>
		public enum Variables
		{
			[Variable]
			SessionId,
			[Variable]
			CapturedTime,
            [Variable]
            MachineName,
			[Variable]
			UserName,
			[Variable]
			RunAsUserName,
			[Variable]
			GroupId,
			[Variable]
			EffectiveUserId,
			[Variable]
			SyscallName,
			[Variable]
			AccessType,
			[Variable]
			Command,
			[Variable]
			Filename,
			[Variable]
			WorkingDirectory,
			[Variable]
			ProcessId,
			[Variable]
			ParentProcessId,
			[Variable]
			ExitCode,
			[Variable]
			Succeeded,
		}
    }
}
