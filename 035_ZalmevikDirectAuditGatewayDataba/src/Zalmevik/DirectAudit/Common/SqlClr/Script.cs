/*
 * Declares enumerations shared across the gateway database code: variable direction and database
 * kinds, byte-backed states for agents, collectors and services, [Flags] right sets for roles,
 * audit stores, trails, installations, management databases and queries, session states and
 * statuses, and wash event types. Many members take implicit values by position, so inserting one
 * renumbers those after it, while the rights, error states, file access, session states and wash
 * event types fix their numbers explicitly. An exporter interface takes a SqlDataReader to prepare
 * an export, write a header and write data.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
  public enum Direction
  {
    /// <summary>
    /// Direction.Input is the value the stored procedures attach to each member of their Variables
    /// enums.
    /// </summary>
    Input,
    Output
  }

  public enum InternalDatabaseType
  {
    /// <summary>
    /// InternalDatabaseType and DatabaseType list the same two members in the same order, so both
    /// give Management 0 and Audit 1.
    /// </summary>
    Management,
    Audit,
  }
}

namespace Zalmevik.DirectAudit.GatewayDatabase
{
  using Zalmevik.DirectAudit.Common.SqlClr;

  public enum AffinityType : byte
  {
    WindowsAndUnix,
    Windows,
    Unix,
  }

  /// <summary>
  /// The byte base keeps each state in one byte; values follow order, so Running is 9 and
  /// AwaitingCertificate 11.
  /// </summary>
  public enum AgentState : byte
  {
    Unknown,
    Stopped,
    Initializing,
    DeterminingInstallation,
    InstallationNotConfigured,
    DeterminingAuditStore,
    AgentNotInAuditStoreScope,
    CollectorNotConnected,
    SpoolPartitionFull,
    Running,
    Initialized,
    AwaitingCertificate,
  }

  public enum AgentType : byte
  {
    Unknown,
    Windows,
    Unix,
  }

  public enum AlertingServiceState : byte
  {
    Unknown,
    Stopped,
    Initializing,
    DeterminingInstallation,
    InstallationNotConfigured,
    ReportingNotEnabled,
    MachineNotAuthorized,
    Running,
  }

  /// <summary>
  /// Each right is one bit, so rights combine with |: ChangeMembership | ChangeDefinition is 6, and
  /// (rights &amp; ChangeDefinition) != 0 tests for one.
  /// </summary>
  [Flags]
  public enum AuditRoleRight
  {
    ChangePermission = 1,
    ChangeMembership = 2,
    ChangeDefinition = 4,
  }

  public enum AuditStoreDatabaseType
  {
    WindowsAndUnix = 1,
    Unix = 2,
  }

  /// <summary>
  /// ManageTrace jumps from 64 to 2048, leaving bits 128 through 1024 unused here;
  /// ManagementDatabaseRight also gives ManageTrace 2048.
  /// </summary>
  [Flags]
  public enum AuditStoreRight
  {
    ChangePermission = 1,
    ModifyName = 2,
    ManageSite = 4,
    ManageSQLLogin = 8,
    ManageCollector = 16,
    ManageAuditedMachine = 32,
    ManageDatabase = 64,
    ManageTrace = 2048,
  }

  [Flags]
  public enum AuditTrailRight
  {
    /// <summary>
    /// Read | Replay is 5, and 15 holds all four rights.
    /// </summary>
    Read = 1,
    UpdateStatus = 2,
    Replay = 4,
    Delete = 8,
  }

  public enum CollectorState : byte
  {
    Unknown,
    Stopped,
    Initializing,
    DeterminingInstallation,
    InstallationNotConfigured,
    DeterminingAuditStore,
    CollectorNotInAuditStoreScope,
    AuditStoreNotConnected,
    AddressInUse,
    Running,
    AuditStoreDiskSpaceLow,
    AuditStoreNotCompatible,
    AuditStoreFull,
  }

  public enum DatabaseType
  {
    Management,
    Audit,
  }

  /// <summary>
  /// Values are explicit and listed out of numeric order, so the byte carried is the written
  /// number, such as AccessDenied 127 or InternalError 1, not the member's position.
  /// </summary>
  public enum ErrorState : byte
  {
    AccessDenied = 127,
    InvalidManagerRemove = 128,
    IncompatibleMajorNewerAuditStoreVersion = 121,
    IncompatibleMajorOlderAuditStoreVersion = 120,
    IncompatibleMinorOlderAuditStoreVersion = 119,
    IncompatibleMajorOlderClientVersion = 118,
    IncompatibleMajorNewerClientVersion = 117,
    IncompatibleMinorNewerClientVersion = 116,
    UnsupportedProductCategory = 115,
    ProductSpecificationRequired = 114,
    NoAuditStoreFound = 113,
    EmbeddedError = 2,
    InternalError = 1,
  }

  public enum FileAccessType
  {
    /// <summary>
    /// All is -1, which has every bit set in two's complement, so All &amp; Write is 2 and each
    /// access bit tests as present; with no [Flags] attribute, ToString of a combination such as 3
    /// prints the number.
    /// </summary>
    All = -1,
    None = 0,
    Read = 1,
    Write = 2,
    Execute = 4,
    ChangeAttribute = 8,
  }

  /// <summary>
  /// TotalAuditStores carries no Column attribute, unlike the four statistics before it.
  /// </summary>
  public enum GroupStatistic
  {
    [Column(SqlDbType.Int, true)]
    TotalSessions,
    [Column(SqlDbType.Int, true)]
    TotalUsers,
    [Column(SqlDbType.Int, true)]
    TotalMachines,
    [Column(SqlDbType.BigInt, true)]
    TotalLogonTime,
    TotalAuditStores,
  }

  /// <summary>
  /// Each method takes the reader being exported, and deriving from IDisposable lets an exporter
  /// sit in a using block so it is disposed when the export ends.
  /// </summary>
  public interface IDataReaderExporter : IDisposable
  {
    void PrepareExport(SqlDataReader dataReader);
    void WriteHeader(SqlDataReader dataReader);
    void Write(SqlDataReader dataReader);
  }

  /// <summary>
  /// Sixteen single-bit rights from 1 to 32768, so the whole set fits in the low 16 bits; View is
  /// 16384.
  /// </summary>
  [Flags]
  public enum InstallationRight
  {
    ChangePermission = 1,
    ModifyName = 2,
    ManageMangementDatabaseList = 4,
    ManageAuditDatabaseList = 8,
    ManageCollector = 16,
    ManageAuditedMachine = 32,
    ManageAuditRole = 64,
    ManageQuery = 128,
    ManagePublication = 256,
    ManageLicense = 512,
    ManageReporting = 1024,
    ManageAlerts = 2048,
    ManagePopup = 4096,
    ManageAuditOption = 8192,
    View = 16384,
    DeleteAuditTrailEvents = 32768,
  }

  [Flags]
  public enum ManagementDatabaseRight
  {
    ChangePermission = 1,
    ModifyName = 2,
    ManageSite = 4,
    RemoveDatabase = 8,
    ManageSQLLogin = 16,
    ManageTrace = 2048,
  }

  public enum PacketType
  {
    Unknown,
    ResizeWindow,
    StandardIn,
    StandardOut,
    StandardError,
  }

  [Flags]
  public enum QueryRight
  {
    ChangePermission = 1,
    Read = 2,
    Delete = 4,
    Modify = 8,
  }

  public enum ReportingEngineState : byte
  {
    Unknown,
    Stopped,
    Initializing,
    DeterminingInstallation,
    InstallationNotConfigured,
    ReportingNotEnabled,
    EngineNotAuthorized,
    Running,
    ManagementDatabaseNotConnected,
  }

  public enum ScopeType
  {
    Domain,
    OU,
    Container,
    Computer,
  }

  /// <summary>
  /// SessionState and State carry the same names and values, Unknown -1 through Completed 3, so
  /// casting one to the other keeps the meaning.
  /// </summary>
  public enum SessionState
  {
    Unknown = -1,
    InProgress = 0,
    Terminated = 1,
    Disconnected = 2,
    Completed = 3,
  }

  public enum SessionStatus
  {
    None,
    ToBeReviewed,
    Reviewed,
    PendingForAction,
    KeepForever,
    ToBeDeleted,
    Unavailable,
  }

  /// <summary>
  /// Explicit values put Windows at 1 and Unix at 2, the same number AgentType and
  /// AuditStoreDatabaseType give Unix.
  /// </summary>
  public enum SessionType : byte
  {
    Unix = 2,
    Windows = 1,
  }

  public enum SiteType
  {
    ADSite,
    Subnet,
  }

  public enum State
  {
    Unknown = -1,
    InProgress = 0,
    Terminated = 1,
    Disconnected = 2,
    Completed = 3,
  }

  public enum TrusteeType
  {
    User,
    Group,
  }

  /// <summary>
  /// Numbered from 1; Desktop is 13, the value both desktop stored procedures compare
  /// WashEvent.Event against.
  /// </summary>
  public enum WashEventType
  {
    Create = 1,
    Destroy = 2,
    Activate = 3,
    Deactivate = 4,
    RectangleChange = 5,
    Minimize = 6,
    Maximize = 7,
    Restore = 8,
    Settext = 9,
    Clicktext = 10,
    ConsoleText = 11,
    WindowActivate = 12,
    Desktop = 13,
  }
}
