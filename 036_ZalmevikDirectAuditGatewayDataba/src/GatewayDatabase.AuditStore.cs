/*
 * Defines the enums that name database kinds, agent, collector and service states, affinity, and
 * the flag sets of rights on installations, management databases, audit stores, audit roles,
 * queries and audit trails. Every member except those of DatabaseType carries the SqlClr Text
 * attribute. The rights enums are marked Flags and give each member its own single bit, so rights
 * combine by bitwise OR.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase
{
    using System;
    using Zalmevik.DirectAudit.Common.SqlClr;

    public enum DatabaseType
    {
        Management,
        Audit
    }

    // All types must be in correspond to that in AgentType in SharedType.cs
    public enum AgentType : byte
    {
        /// <summary>
        /// Unknown is pinned to 0, so default(AgentType) reads as Unknown; Windows and Unix follow
        /// as 1 and 2 by position.
        /// </summary>
        [Text]
        Unknown = 0,
        [Text]
        Windows,
        [Text]
        Unix
    }

    /// <summary>
    /// Only Unknown has an explicit value and the rest count up by position, so Running is 9 and
    /// AuditStoreFull is 12; inserting a member shifts every later value.
    /// </summary>
    public enum CollectorState : byte
    {
        [Text]
        Unknown = 0,
        [Text]
        Stopped,
        [Text]
        Initializing,
        [Text]
        DeterminingInstallation,
        [Text]
        InstallationNotConfigured,
        [Text]
        DeterminingAuditStore,
        [Text]
        CollectorNotInAuditStoreScope,
        [Text]
        AuditStoreNotConnected,
        [Text]
        AddressInUse,
        [Text]
        Running,
        [Text]
        AuditStoreDiskSpaceLow,
        [Text]
        AuditStoreNotCompatible,
        [Text]
        AuditStoreFull,
    }

    /// <summary>
    /// Values 0 through 5 share names and numbers with CollectorState, and Running is 9 in both;
    /// the two enums part at 6.
    /// </summary>
    public enum AgentState : byte
    {
        [Text]
        Unknown = 0,
        [Text]
        Stopped,
        [Text]
        Initializing,
        [Text]
        DeterminingInstallation,
        [Text]
        InstallationNotConfigured,
        [Text]
        DeterminingAuditStore,
        [Text]
        AgentNotInAuditStoreScope,
        [Text]
        CollectorNotConnected,
        [Text]
        SpoolPartitionFull,
        [Text]
        Running,
        [Text]
        Initialized,
        [Text]
        AwaitingCertificate
    }

    public enum SiteType
    {
        [Text]
        ADSite,
        [Text]
        Subnet
    }

    /// <summary>
    /// Counts up from Unknown = 0 by position, giving Running 7 and ManagementDatabaseNotConnected
    /// 8.
    /// </summary>
    public enum ReportingEngineState : byte
    {
        [Text]
        Unknown = 0,
        [Text]
        Stopped,
        [Text]
        Initializing,
        [Text]
        DeterminingInstallation,
        [Text]
        InstallationNotConfigured,
        [Text]
        ReportingNotEnabled,
        [Text]
        EngineNotAuthorized,
        [Text]
        Running,
        [Text]
        ManagementDatabaseNotConnected,
    }

    /// <summary>
    /// Shares values 0 through 5 by name with ReportingEngineState, including ReportingNotEnabled
    /// at 5, and also puts Running at 7.
    /// </summary>
    public enum AlertingServiceState : byte
    {
        [Text]
        Unknown = 0,
        [Text]
        Stopped,
        [Text]
        Initializing,
        [Text]
        DeterminingInstallation,
        [Text]
        InstallationNotConfigured,
        [Text]
        ReportingNotEnabled,
        [Text]
        MachineNotAuthorized,
        [Text]
        Running,
    }

    /// <summary>
    /// WindowsAndUnix takes 0, the default value of the type; Windows is 1 and Unix 2.
    /// </summary>
    public enum AffinityType : byte
    {
        [Text]
        WindowsAndUnix = 0,
        [Text]
        Windows,
        [Text]
        Unix,
    }

    /// <summary>
    /// Sixteen single-bit rights from 0x01 to 0x8000; for example, ChangePermission | View is
    /// 0x4001, and HasFlag(View) on that value is true.
    /// </summary>
    [FlagsAttribute]
    public enum InstallationRight
    {
        [Text]
        ChangePermission = 0x01,
        [Text]
        ModifyName = 0x02,
        [Text]
        ManageMangementDatabaseList = 0x04,
        [Text]
        ManageAuditDatabaseList = 0x08,
        [Text]
        ManageCollector = 0x00010,
        [Text]
        ManageAuditedMachine = 0x00020,
        [Text]
        ManageAuditRole = 0x00040,
        [Text]
        ManageQuery = 0x00080,
        [Text]
        ManagePublication = 0x00100,
        [Text]
        ManageLicense = 0x00200,
        [Text]
        ManageReporting = 0x00400,
        [Text]
        ManageAlerts = 0x00800,
        [Text]
        ManagePopup = 0x01000,
        [Text]
        ManageAuditOption = 0x02000,
        [Text]
        View = 0x04000,
        [Text]
        DeleteAuditTrailEvents = 0x08000,
    }

    /// <summary>
    /// The low five bits run from 0x01 to 0x10, and ManageTrace jumps to 0x800, the same value as
    /// AuditStoreRight.ManageTrace.
    /// </summary>
    [FlagsAttribute]
    public enum ManagementDatabaseRight
    {
        [Text]
        ChangePermission = 0x01,
        [Text]
        ModifyName = 0x02,
        [Text]
        ManageSite = 0x04,
        [Text]
        RemoveDatabase = 0x08,
        [Text]
        ManageSQLLogin = 0x10,
        [Text]
        ManageTrace = 0x00800,
    }

    /// <summary>
    /// ManageCollector and ManageAuditedMachine use 0x10 and 0x20, the same bits those rights have
    /// in InstallationRight.
    /// </summary>
    [FlagsAttribute]
    public enum AuditStoreRight
    {
        [Text]
        ChangePermission = 0x01,
        [Text]
        ModifyName = 0x02,
        [Text]
        ManageSite = 0x04,
        [Text]
        ManageSQLLogin = 0x08,
        [Text]
        ManageCollector = 0x00010,
        [Text]
        ManageAuditedMachine = 0x00020,
        [Text]
        ManageDatabase = 0x00040,
        [Text]
        ManageTrace = 0x00800
    }

    [FlagsAttribute]
    public enum AuditRoleRight
    {
        [Text]
        ChangePermission = 0x01,
        [Text]
        ChangeMembership = 0x02,
        [Text]
        ChangeDefinition = 0x04,
    }

    [FlagsAttribute]
    public enum QueryRight
    {
        [Text]
        ChangePermission = 0x01,
        [Text]
        Read = 0x02,
        [Text]
        Delete = 0x04,
        [Text]
        Modify = 0x08,
    }

    /// <summary>
    /// No rights enum defines a zero member, so an empty set is the plain value 0; Read | Delete
    /// here is 0x09.
    /// </summary>
    [FlagsAttribute]
    public enum AuditTrailRight
    {
        [Text]
        Read = 0x01,
        [Text]
        UpdateStatus = 0x02,
        [Text]
        Replay = 0x04,
        [Text]
        Delete = 0x08,
    }
}
