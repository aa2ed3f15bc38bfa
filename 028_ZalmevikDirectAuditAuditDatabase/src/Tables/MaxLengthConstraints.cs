namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    using System.Reflection;

    /// <summary>
    /// Defines the maximum lengths for string columns
    /// </summary>
    public class MaxLengthConstraints
    {
        /// <summary>
        /// Session: MachineName
        /// </summary>
        public const int Session_MachineName = 255;

        /// <summary>
        /// Session: MachinePrincipal
        /// </summary>
        public const int Session_MachinePrincipal = 255;

        /// <summary>
        /// Session: UserName
        /// </summary>
        public const int Session_UserName = 511;

        /// <summary>
        /// Session: UnixName
        /// </summary>
        public const int Session_UnixName = 50;

        /// <summary>
        /// Session: DisplayName
        /// </summary>
        public const int Session_DisplayName = 255;

        /// <summary>
        /// Session: Tty
        /// </summary>
        public const int Session_Tty = 128;

        /// <summary>
        /// Session: ClientName
        /// </summary>
        public const int Session_ClientName = 255;

        /// <summary>
        /// Session: Thumbprint
        /// </summary>
        public const int Session_Thumbprint = 40;

        /// <summary>
        /// Session: Signature
        /// </summary>
        public const int Session_Signature = 255;

        /// <summary>
        /// Command: Command
        /// </summary>
        public const int Command_Command = 2048;

        /// <summary>
        /// Command: Thumbprint
        /// </summary>
        public const int Command_Thumbprint = 40;

        /// <summary>
        /// RawData: Tag
        /// </summary>
        public const int RawData_Tag = -1;

        /// <summary>
        /// RawData: Thumbprint
        /// </summary>
        public const int RawData_Thumbprint = 40;

        /// <summary>
        /// Collector: CollectorName
        /// </summary>
        public const int Collector_CollectorName = 255;

        /// <summary>
        /// Collector: StateDescription
        /// </summary>
        public const int Collector_StateDescription = 255;

        /// <summary>
        /// Collector: CollectorVersion
        /// </summary>
        public const int Collector_CollectorVersion = 255;

        /// <summary>
        /// Collector: AuditStoreDBVersion
        /// </summary>
        public const int Collector_AuditStoreDBVersion = 255;

        /// <summary>
        /// Agent: AuditMachineName
        /// </summary>
        public const int Agent_AuditMachineName = 255;

        /// <summary>
        /// Agent: StateDescription
        /// </summary>
        public const int Agent_StateDescription = 255;

        /// <summary>
        /// Agent: AgentVersion
        /// </summary>
        public const int Agent_AgentVersion = 255;

        /// <summary>
        /// Agent: Site
        /// </summary>
        public const int Agent_Site = 255;

        /// <summary>
        /// WashData: Thumbprint
        /// </summary>
        public const int WashData_Thumbprint = 40;

        /// <summary>
        /// WashEvent: Module
        /// </summary>
        public const int WashEvent_Module = 512;

        /// <summary>
        /// WashEvent: Text
        /// </summary>
        public const int WashEvent_Text = -1;

        /// <summary>
        /// WashEvent: Thumbprint
        /// </summary>
        public const int WashEvent_Thumbprint = 40;

        /// <summary>
        /// SessionDetail: Comment
        /// </summary>
        public const int SessionDetail_Comment = -1;

        /// <summary>
        /// Status: Comment
        /// </summary>
        public const int Status_Comment = -1;

        /// <summary>
        /// SyscallCommand: MachineName
        /// </summary>
        public const int SyscallCommand_MachineName = 150;

        /// <summary>
        /// SyscallCommand: UserName
        /// </summary>
        public const int SyscallCommand_UserName = 150;

        /// <summary>
        /// SyscallCommand: Command
        /// </summary>
        public const int SyscallCommand_Command = 449;

        /// <summary>
        /// SyscallCommand: Arguments
        /// </summary>
        public const int SyscallCommand_Arguments = 2048;

        /// <summary>
        /// SyscallCommand: WorkingDirectory
        /// </summary>
        public const int SyscallCommand_WorkingDirectory = 2048;

        /// <summary>
        /// SyscallCommand: GroupId
        /// </summary>
        public const int SyscallCommand_GroupId = 511;

        /// <summary>
        /// SyscallCommand: EffectiveUserId
        /// </summary>
        public const int SyscallCommand_EffectiveUserId = 511;

        /// <summary>
        /// SyscallCommand: SyscallName
        /// </summary>
        public const int SyscallCommand_SyscallName = 256;

        /// <summary>
        /// SyscallCommand: Thumbprint
        /// </summary>
        public const int SyscallCommand_Thumbprint = 40;

        /// <summary>
        /// SyscallFilemon: MachineName
        /// </summary>
        public const int SyscallFilemon_MachineName = 150;

        /// <summary>
        /// SyscallFilemon: UserName
        /// </summary>
        public const int SyscallFilemon_UserName = 150;

        /// <summary>
        /// SyscallFilemon: Command
        /// </summary>
        public const int SyscallFilemon_Command = 449;

        /// <summary>
        /// SyscallFilemon: Filename
        /// </summary>
        public const int SyscallFilemon_Filename = 449;

        /// <summary>
        /// SyscallFilemon: WorkingDirectory
        /// </summary>
        public const int SyscallFilemon_WorkingDirectory = 2048;

        /// <summary>
        /// SyscallFilemon: GroupId
        /// </summary>
        public const int SyscallFilemon_GroupId = 511;

        /// <summary>
        /// SyscallFilemon: EffectiveUserId
        /// </summary>
        public const int SyscallFilemon_EffectiveUserId = 511;

        /// <summary>
        /// SyscallFilemon: SyscallName
        /// </summary>
        public const int SyscallFilemon_SyscallName = 256;

        /// <summary>
        /// SyscallFilemon: Thumbprint
        /// </summary>
        public const int SyscallFilemon_Thumbprint = 40;

        /// <summary>
        /// AuditTrailEventSpool: Product
        /// </summary>
        public const int AuditTrailEventSpool_Product = 511;

        /// <summary>
        /// AuditTrailEventSpool: Category
        /// </summary>
        public const int AuditTrailEventSpool_Category = 511;

        /// <summary>
        /// AuditTrailEventSpool: MachineName
        /// </summary>
        public const int AuditTrailEventSpool_MachineName = 255;

        /// <summary>
        /// AuditTrailEventSpool: UserName
        /// </summary>
        public const int AuditTrailEventSpool_UserName = 255;

        /// <summary>
        /// AuditTrailEventSpool: UserSid
        /// </summary>
        public const int AuditTrailEventSpool_UserSid = 85;

        /// <summary>
        /// AuditTrailEventSpool: Parameters
        /// </summary>
        public const int AuditTrailEventSpool_Parameters = -1;

        /// <summary>
        /// Trace: TraceFile
        /// </summary>
        public const int Trace_TraceFile = 245;

        /// <summary>
        /// X11Data: Thumbprint
        /// </summary>
        public const int X11Data_Thumbprint = 40;

        /// <summary>
        /// X11Data: Data
        /// </summary>
        public const int X11Data_Data = -1;

        /// <summary>
        /// X11Event: Module
        /// </summary>
        public const int X11Event_Module = 512;

        /// <summary>
        /// X11Event: Text
        /// </summary>
        public const int X11Event_Text = -1;

        /// <summary>
        /// X11Event: Thumbprint
        /// </summary>
        public const int X11Event_Thumbprint = 40;
    }
}
