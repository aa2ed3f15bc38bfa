#if !OBSOLETE
#pragma warning disable SL0066 // Specify EXTERNAL_ACCESS option
#endif

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Security.Principal;
    using System.Data.SqlTypes;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Stored procedure wrapper for action SyscallFilemonAdd
    /// 
    /// Syscall file monitor audit trail event
    /// </summary>
    public partial class SyscallFilemonAdd: AuditDatabaseStoredProcedure<
            SyscallFilemonAdd
            , SyscallFilemonAdd.Input
            , SyscallFilemonAdd.Output
            , SyscallFilemonAdd.Variables
            >
    {
        public struct Output { }
        /// <summary>
        /// Stored procedure definition of action SyscallFilemonAdd
        /// 
        /// Syscall file monitor audit trail event
        /// </summary>
        /// <param name="clientVersion">Version of the caller module</param>
        /// <param name="sessionId">Session ID</param>
        /// <param name="capturedTime">Timestamp for audit trail captured into audit file on monitored machine.</param>
        /// <param name="machineName">Machine name</param>
        /// <param name="userName">User name</param>
        /// <param name="runAsUserName">Target user name when RunAs session</param>
        /// <param name="groupId">Group ID</param>
        /// <param name="effectiveUserId">Effective User ID</param>
        /// <param name="syscallName">Syscall Name</param>
        /// <param name="accessType">Access type</param>
        /// <param name="command">Command</param>
        /// <param name="filename">File name</param>
        /// <param name="workingDirectory">Current working directory</param>
        /// <param name="processId">Process ID</param>
        /// <param name="parentProcessId">Parent Process ID</param>
        /// <param name="exitCode">Exit status</param>
        /// <param name="succeeded">Whether the operation succeeded</param>
        [SqlProcedure(Name = "SyscallFilemonAdd")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb,collector")]
        public static void StoredProcedure(
            string clientVersion
            , [InputMapping((int)Variables.SessionId)] Guid sessionId
            , [InputMapping((int)Variables.CapturedTime)] DateTime capturedTime
            , [InputMapping((int)Variables.MachineName)] string machineName
            , [InputMapping((int)Variables.UserName)] string userName
            , [InputMapping((int)Variables.RunAsUserName)] string runAsUserName
            , [InputMapping((int)Variables.GroupId)] string groupId
            , [InputMapping((int)Variables.EffectiveUserId)] string effectiveUserId
            , [InputMapping((int)Variables.SyscallName)] string syscallName
            , [InputMapping((int)Variables.AccessType)] int accessType
            , [InputMapping((int)Variables.Command)] string command
            , [InputMapping((int)Variables.Filename)] string filename
            , [InputMapping((int)Variables.WorkingDirectory)] string workingDirectory
            , [InputMapping((int)Variables.ProcessId)] int processId
            , [InputMapping((int)Variables.ParentProcessId)] int parentProcessId
            , [InputMapping((int)Variables.ExitCode)] int exitCode
            , [InputMapping((int)Variables.Succeeded)] bool succeeded
            )
        {
            CheckVersion(clientVersion);
            machineName = AuditTrailUtils.TruncateParameterValue(machineName, null, Tables.MaxLengthConstraints.SyscallFilemon_MachineName) ?? String.Empty;
            userName = AuditTrailUtils.TruncateParameterValue(userName, null, Tables.MaxLengthConstraints.SyscallFilemon_UserName) ?? String.Empty;
            runAsUserName = AuditTrailUtils.TruncateParameterValue(runAsUserName, userName, 150);
            groupId = AuditTrailUtils.TruncateParameterValue(groupId, "N/A", Tables.MaxLengthConstraints.SyscallFilemon_GroupId);
            effectiveUserId = AuditTrailUtils.TruncateParameterValue(effectiveUserId, "N/A", Tables.MaxLengthConstraints.SyscallFilemon_EffectiveUserId);
            syscallName = AuditTrailUtils.TruncateParameterValue(syscallName, String.Empty, Tables.MaxLengthConstraints.SyscallFilemon_SyscallName) ?? String.Empty;
            command = AuditTrailUtils.TruncateParameterValue(command, null, Tables.MaxLengthConstraints.SyscallFilemon_Command) ?? String.Empty;
            filename = AuditTrailUtils.TruncateParameterValue(filename, "N/A", Tables.MaxLengthConstraints.SyscallFilemon_Filename);
            workingDirectory = AuditTrailUtils.TruncateParameterValue(workingDirectory, "N/A", Tables.MaxLengthConstraints.SyscallFilemon_WorkingDirectory);

            const string CommandText = "INSERT INTO [dbo].[SyscallFilemon] ([SessionId], [CapturedTime], [MachineName], [UserName], [RunAsUserName], [GroupId], [EffectiveUserId], [SyscallName], [AccessType], [Command], [Filename], [WorkingDirectory], [ProcessId], [ParentProcessId], [ExitCode], [Succeeded], [Size], [Thumbprint]) VALUES (@SessionId, @CapturedTime, @MachineName, @UserName, @RunAsUserName, @GroupId, @EffectiveUserId, @SyscallName, @AccessType, @Command, @Filename, @WorkingDirectory, @ProcessId, @ParentProcessId, @ExitCode, @Succeeded, @Size, @Thumbprint)";

            Object[] content = { sessionId, capturedTime, machineName, userName, runAsUserName, groupId, effectiveUserId, syscallName, accessType, command, filename, workingDirectory, processId, parentProcessId, exitCode, succeeded };
            String thumbprint = SqlInstance.Current.ComputeHash(content);
            int size = thumbprint == null? 57: 57 + 80;
            size = size + (machineName.Length * 2);
            size = size + (userName.Length * 2);
            size = size + ((runAsUserName == null) ? 0 : runAsUserName.Length * 2);
            size = size + ((groupId == null) ? 0 : groupId.Length * 2);
            size = size + ((effectiveUserId == null) ? 0 : effectiveUserId.Length * 2);
            size = size + (command.Length * 2);
            size = size + ((filename == null) ? 0 : filename.Length * 2);
            size = size + (workingDirectory.Length * 2);
            size = size + (syscallName.Length * 2);

            using (var sqlConnection = new System.Data.SqlClient.SqlConnection("context connection=true"))
            {
                sqlConnection.Open();
                using (var command1 = CreateCommand(sqlConnection, CommandText, false))
                {
                    command1.Parameters.AddRange(
                        new System.Data.SqlClient.SqlParameter[] {
                            InputParameter("@SessionId", typeof(Guid), sessionId)
                            , InputParameter("@CapturedTime", typeof(DateTime), capturedTime)
                            , InputParameter("@MachineName", typeof(string), machineName)
                            , InputParameter("@UserName", typeof(string), userName)
                            , InputParameter("@RunAsUserName", typeof(string), runAsUserName)
                            , InputParameter("@GroupId", typeof(string), groupId)
                            , InputParameter("@EffectiveUserId", typeof(string), effectiveUserId)
                            , InputParameter("@SyscallName", typeof(string), syscallName)
                            , InputParameter("@AccessType", typeof(int), accessType)
                            , InputParameter("@Command", typeof(string), command)
                            , InputParameter("@Filename", typeof(string), filename)
                            , InputParameter("@WorkingDirectory", typeof(string), workingDirectory)
                            , InputParameter("@ProcessId", typeof(int), processId)
                            , InputParameter("@ParentProcessId", typeof(int), parentProcessId)
                            , InputParameter("@ExitCode", typeof(int), exitCode)
                            , InputParameter("@Succeeded", typeof(bool), succeeded)
                            , InputParameter("@Size", typeof(int), size)
                            , InputParameter("@Thumbprint", typeof(String), thumbprint)
                        }
                    );
                    SqlContext.Pipe.ExecuteAndSend(command1);
                }
            }
        }

        /// <summary>
        /// Input parameters for action SyscallFilemonAdd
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
            [InputMapping((int)Variables.AccessType)]
            public int AccessType;
            [InputMapping((int)Variables.Command)]
            public string Command;
            [InputMapping((int)Variables.Filename)]
            public string Filename;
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

            /// <param name="sessionId">Session ID</param>
            /// <param name="capturedTime">Timestamp for audit trail captured into audit file on monitored machine.</param>
            /// <param name="machineName">Machine name</param>
            /// <param name="userName">User name</param>
            /// <param name="runAsUserName">Target user name when RunAs session</param>
            /// <param name="groupId">Group ID</param>
            /// <param name="effectiveUserId">Effective User ID</param>
            /// <param name="syscallName">Syscall Name</param>
            /// <param name="accessType">Access type</param>
            /// <param name="command">Command</param>
            /// <param name="filename">File name</param>
            /// <param name="workingDirectory">Current working directory</param>
            /// <param name="processId">Process ID</param>
            /// <param name="parentProcessId">Parent Process ID</param>
            /// <param name="exitCode">Exit status</param>
            /// <param name="succeeded">Whether the operation succeeded</param>
            public Input(
                Guid sessionId, DateTime capturedTime, string machineName, string userName, string runAsUserName, string groupId, string effectiveUserId, string syscallName, int accessType, string command, string filename, string workingDirectory, int processId, int parentProcessId, int exitCode, bool succeeded)
            {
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
        }

        /// <summary>
        /// Variables of action SyscallFilemonAdd
        /// </summary>
        public enum Variables {
            [Variable(Direction.Input)]
            SessionId = 0,
            [Variable(Direction.Input)]
            CapturedTime = 1,
            [Variable(Direction.Input)]
            MachineName = 2,
            [Variable(Direction.Input)]
            UserName = 3,
            [Variable(Direction.Input)]
            RunAsUserName = 4,
            [Variable(Direction.Input)]
            GroupId = 5,
            [Variable(Direction.Input)]
            EffectiveUserId = 6,
            [Variable(Direction.Input)]
            SyscallName = 7,
            [Variable(Direction.Input)]
            AccessType = 8,
            [Variable(Direction.Input)]
            Command = 9,
            [Variable(Direction.Input)]
            Filename = 10,
            [Variable(Direction.Input)]
            WorkingDirectory = 11,
            [Variable(Direction.Input)]
            ProcessId = 12,
            [Variable(Direction.Input)]
            ParentProcessId = 13,
            [Variable(Direction.Input)]
            ExitCode = 14,
            [Variable(Direction.Input)]
            Succeeded = 15,
        }
    }

    /// <summary>
    /// Stored procedure wrapper for action CollectorUpdateV2_1
    /// 
    /// Update collector status.  Adds a new collector if one does not exist.  New collectors will
    /// have Authorized set to Pending.
    /// </summary>
    public class CollectorUpdateV2_1: AuditDatabaseStoredProcedure<
            CollectorUpdateV2_1
            , CollectorUpdateV2_1.Input
            , CollectorUpdateV2_1.Output
            , CollectorUpdateV2_1.Variables
            >
    {
        /// <summary>
        /// Stored procedure definition of action CollectorUpdateV2_1
        /// 
        /// Update collector status.  Adds a new collector if one does not exist.  New collectors will
        /// have Authorized set to Pending.
        /// </summary>
        /// <param name="clientVersion">Version of the caller module</param>
        /// <param name="collectorSid">Collector SID.</param>
        /// <param name="collectorName">Collector computer name.</param>
        /// <param name="ipAddress">Collector IP address.</param>
        /// <param name="portNumber">Collector listening port.</param>
        /// <param name="updateInterval">Collector heartbeat interval in milliseconds.  Range: 100-86400000 (1 day)</param>
        /// <param name="startupTime">Collector's local time when it started.</param>
        /// <param name="upTimeTicks">Collector service uptime.  This value was added in v2.1.0.</param>
        /// <param name="state">Collector state: Offline = 0 stopped or encountered unrecoverable error, Online = 1 worker process and listener are running, Standby = 2 listener is running, worker process is stopped for database maintenance, Uninitialized = 100 initializing and no active workers</param>
        /// <param name="stateDescription">Description related to the Collector's State property.</param>
        /// <param name="collectorVersion">Collector version.</param>
        /// <param name="auditStoreDBVersion">Collector backend database version.</param>
        /// <param name="count">Returns the count for the average per day</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(
            string clientVersion
            , [InputMapping((int)Variables.CollectorSid)] byte[] collectorSid
            , [InputMapping((int)Variables.CollectorName)] string collectorName
            , [InputMapping((int)Variables.IPAddress)] string ipAddress
            , [InputMapping((int)Variables.PortNumber)] int portNumber
            , [InputMapping((int)Variables.UpdateInterval)] int updateInterval
            , [InputMapping((int)Variables.StartupTime)] DateTime startupTime
            , [InputMapping((int)Variables.UpTimeTicks), StoredProcedureParameter(DefaultValue = null, HasDefaultValue = true)] SqlInt64 upTimeTicks
            , [InputMapping((int)Variables.State)] byte state
            , [InputMapping((int)Variables.StateDescription)] string stateDescription
            , [InputMapping((int)Variables.CollectorVersion)] string collectorVersion
            , [InputMapping((int)Variables.AuditStoreDBVersion)] string auditStoreDBVersion
            , [OutputMapping((int)Variables.Count)] out int count
            )
        {
            CheckVersion(clientVersion);
            DateTime now = DateTime.UtcNow;
            if (!upTimeTicks.IsNull)
            {
                startupTime = now - TimeSpan.FromTicks(upTimeTicks.Value);
            }
            const string CommandText = @"IF NOT EXISTS(SELECT  [Collector].[CollectorSid]  FROM  [Collector]  WHERE  [Collector].[CollectorSid]  =  @CollectorSid  )  BEGIN  INSERT INTO  [Collector]  (   [Collector].[CollectorSid] ,  [Collector].[CollectorName] ,  [Collector].[IPAddress] ,  [Collector].[PortNumber] ,  [Collector].[UpdateInterval] ,  [Collector].[StartupTime] ,  [Collector].[LastUpdateTime] ,  [Collector].[State] ,  [Collector].[StateDescription] ,  [Collector].[CollectorVersion] ,  [Collector].[AuditStoreDBVersion]   ) VALUES(   @CollectorSid ,  @CollectorName ,  @IPAddress ,  @PortNumber ,  @UpdateInterval ,  '{0}' ,  '{1}' ,  @State ,  @StateDescription ,  @CollectorVersion ,  @AuditStoreDBVersion   )  END ELSE  BEGIN  UPDATE  [Collector]  SET    [Collector].[CollectorName]  =  @CollectorName  ,   [Collector].[IPAddress]  =  @IPAddress  ,   [Collector].[PortNumber]  =  @PortNumber  ,   [Collector].[UpdateInterval]  =  @UpdateInterval  ,   [Collector].[LastUpdateTime]  =  '{1}'  ,   [Collector].[StartupTime]  =  '{0}'  ,   [Collector].[State]  =  @State  ,   [Collector].[StateDescription]  =  @StateDescription  ,   [Collector].[CollectorVersion]  =  @CollectorVersion  ,   [Collector].[AuditStoreDBVersion]  =  @AuditStoreDBVersion    WHERE  [Collector].[CollectorSid]  =  @CollectorSid  END  SET  @Count  =@@ROWCOUNT ";

            using (System.Data.SqlClient.SqlCommand command = CreateCommand(string.Format(System.Globalization.CultureInfo.InvariantCulture, CommandText,startupTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))))
            {
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        SqlHelper.DefineReferenceTableColumn(
                            SqlHelper.DefineReferenceTableColumn(
                                SqlHelper.DefineReferenceTableColumn(new System.Data.SqlClient.SqlParameter[] {
                                    InputParameter("@CollectorSid", typeof(byte[]), collectorSid)
                                    , InputParameter("@CollectorName", typeof(string), collectorName)
                                    , InputParameter("@IPAddress", typeof(string), ipAddress)
                                    , InputParameter("@PortNumber", typeof(int), portNumber)
                                    , InputParameter("@UpdateInterval", typeof(int), updateInterval)
                                    , InputParameter("@State", typeof(CollectorState), (CollectorState)state)
                                    , InputParameter("@StateDescription", typeof(string), stateDescription)
                                    , InputParameter("@CollectorVersion", typeof(string), collectorVersion)
                                    , InputParameter("@AuditStoreDBVersion", typeof(string), auditStoreDBVersion)
                                    , OutputParameter("@Count", System.Data.SqlDbType.Int, 0)
                                    }
                                    , Variables.CollectorName, 255)
                                , Variables.StateDescription, 255)
                            , Variables.CollectorVersion, 255)
                        , Variables.AuditStoreDBVersion, 255)
                    );
                SqlContext.Pipe.ExecuteAndSend(command);
                count = default(int);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Input parameters for action CollectorUpdateV2_1
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;
            [InputMapping((int)Variables.CollectorName)]
            public string CollectorName;
            [InputMapping((int)Variables.IPAddress)]
            public string IPAddress;
            [InputMapping((int)Variables.PortNumber)]
            public int PortNumber;
            [InputMapping((int)Variables.UpdateInterval)]
            public int UpdateInterval;
            [InputMapping((int)Variables.StartupTime)]
            public DateTime StartupTime;
            [InputMapping((int)Variables.UpTimeTicks)]
            public long? UpTimeTicks;
            [InputMapping((int)Variables.State)]
            public CollectorState State;
            [InputMapping((int)Variables.StateDescription)]
            public string StateDescription;
            [InputMapping((int)Variables.CollectorVersion)]
            public string CollectorVersion;
            [InputMapping((int)Variables.AuditStoreDBVersion)]
            public string AuditStoreDBVersion;

            /// <param name="collectorSid">Collector SID.</param>
            /// <param name="collectorName">Collector computer name.</param>
            /// <param name="ipAddress">Collector IP address.</param>
            /// <param name="portNumber">Collector listening port.</param>
            /// <param name="updateInterval">Collector heartbeat interval in milliseconds.  Range: 100-86400000 (1 day)</param>
            /// <param name="startupTime">Collector's local time when it started.</param>
            /// <param name="upTimeTicks">Collector service uptime.  This value was added in v2.1.0.</param>
            /// <param name="state">Collector state: Offline = 0 stopped or encountered unrecoverable error, Online = 1 worker process and listener are running, Standby = 2 listener is running, worker process is stopped for database maintenance, Uninitialized = 100 initializing and no active workers</param>
            /// <param name="stateDescription">Description related to the Collector's State property.</param>
            /// <param name="collectorVersion">Collector version.</param>
            /// <param name="auditStoreDBVersion">Collector backend database version.</param>
            public Input(
                byte[] collectorSid, string collectorName, string ipAddress, int portNumber, int updateInterval, DateTime startupTime, long? upTimeTicks, CollectorState state, string stateDescription, string collectorVersion, string auditStoreDBVersion)
            {
                CollectorSid = collectorSid;
                CollectorName = collectorName;
                IPAddress = ipAddress;
                PortNumber = portNumber;
                UpdateInterval = updateInterval;
                StartupTime = startupTime;
                UpTimeTicks = upTimeTicks;
                State = state;
                StateDescription = stateDescription;
                CollectorVersion = collectorVersion;
                AuditStoreDBVersion = auditStoreDBVersion;
            }
        }

        /// <summary>
        /// Output parameters for action CollectorUpdateV2_1
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables of action CollectorUpdateV2_1
        /// </summary>
        public enum Variables {
            [Variable(Direction.Input)]
            CollectorSid = 0,
            [Variable(Direction.Input)]
            CollectorName = 1,
            [Variable(Direction.Input)]
            IPAddress = 2,
            [Variable(Direction.Input)]
            PortNumber = 3,
            [Variable(Direction.Input)]
            UpdateInterval = 4,
            [Variable(Direction.Input)]
            StartupTime = 5,
            [Variable(Direction.Input)]
            UpTimeTicks = 6,
            [Variable(Direction.Input)]
            State = 7,
            [Variable(Direction.Input)]
            StateDescription = 8,
            [Variable(Direction.Input)]
            CollectorVersion = 9,
            [Variable(Direction.Input)]
            AuditStoreDBVersion = 10,
            [Variable(Direction.Output)]
            Count = 11,
        }
    }
}
