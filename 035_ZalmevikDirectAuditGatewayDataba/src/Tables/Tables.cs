/*
 * Describes the gateway database's tables and views as enums, with one member per column in column
 * order. Column attributes give each column's SQL type and further settings, and type-level
 * attributes name the object and, for tables, list key and index columns as int arrays. The stored
 * procedures cite columns by casting these members to int, so a member's position is its identity,
 * and inserting or reordering members changes the numbers those casts and the arrays use.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
  [View("Agent")]
  public enum Agent
  {
    [Column(SqlDbType.VarBinary, 85)]
    AgentSid,
    [Column(SqlDbType.VarBinary, 85)]
    CollectorSid,
    [Column(SqlDbType.NVarChar, 255)]
    AuditMachineName,
    [Column(SqlDbType.NVarChar, 30)]
    IPAddress,
    [Column(SqlDbType.Int)]
    UpdateInterval,
    [Column(SqlDbType.DateTime)]
    StartupTime,
    [Column(SqlDbType.DateTime)]
    LastUpdateTime,
    /// <summary>
    /// Timestamp is SQL Server's rowversion type, a binary value the server changes on every update
    /// of the row, so RowVersion is never written explicitly.
    /// </summary>
    [Column(SqlDbType.Timestamp)]
    RowVersion,
    [Column(SqlDbType.NVarChar, 255, true)]
    AgentVersion,
    [Column(SqlDbType.Bit, false, "0", false)]
    IsGatewayBased,
  }

  /// <summary>
  /// Read by member position, the key array {0} names Id.
  /// </summary>
  [Table("Alert")]
  [PrimaryConstraint(new int[] { 0 })]
  public enum Alert
  {
    [Column(SqlDbType.Int, false, true)]
    Id,
    [Column(SqlDbType.NVarChar, 128)]
    Name,
    [Column(SqlDbType.NVarChar, -1)]
    Query,
    [Column(SqlDbType.NVarChar, -1)]
    Template,
    [Column(SqlDbType.TinyInt)]
    Type,
    [Column(SqlDbType.NVarChar, 255)]
    CreatedBy,
    [Column(SqlDbType.DateTime)]
    CreatedOn,
    [Column(SqlDbType.Bit, false)]
    Enabled,
    [Column(SqlDbType.Int, false)]
    EventID,
  }

  [View("Argument")]
  public enum Argument
  {
    [Column(SqlDbType.BigInt, false, true)]
    Id,
    /// <summary>
    /// The extra arguments point this column at the Session type and the number 5, the same
    /// type-plus-position form ColumnMapping uses in the stored procedures.
    /// </summary>
    [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), 5)]
    SessionId,
    [Column(SqlDbType.NVarChar, 128, false)]
    Arg,
    [Column(SqlDbType.Int, false)]
    Sequence,
  }

  [View("AuditEventStrings")]
  public enum AuditEventStrings
  {
    [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), 0)]
    Id,
    [Column(SqlDbType.Int)]
    LocaleID,
    [Column(SqlDbType.NVarChar, 2048)]
    FormatString,
    [Column(SqlDbType.NVarChar, 511, true)]
    ShortDescription,
  }

  /// <summary>
  /// The Copy table repeats the AuditEventStrings view's columns member for member, but as a table
  /// with a key on Id, and its Id points at BaseAuditTrailEventCopy rather than
  /// BaseAuditTrailEvent.
  /// </summary>
  [Table("AuditEventStringsCopy")]
  [PrimaryConstraint(new int[] { 0 })]
  public enum AuditEventStringsCopy
  {
    [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEventCopy), 0)]
    Id,
    [Column(SqlDbType.Int)]
    LocaleID,
    [Column(SqlDbType.NVarChar, 2048)]
    FormatString,
    [Column(SqlDbType.NVarChar, 511, true)]
    ShortDescription,
  }

  [Table("AuditManagementServer")]
  [PrimaryConstraint(new int[] { 0 })]
  public enum AuditManagementServer
  {
    [Column(SqlDbType.VarBinary, 85)]
    Sid,
    [Column(SqlDbType.NVarChar, 255)]
    Name,
    [Column(SqlDbType.NVarChar, 15)]
    IPAddress,
    [Column(SqlDbType.Int)]
    UpdateInterval,
    [Column(SqlDbType.DateTime)]
    StartupTime,
    [Column(SqlDbType.DateTime)]
    LastUpdateTime,
    [Column(SqlDbType.NVarChar, 15)]
    Version,
  }

  [View("AuditParameter")]
  public enum AuditParameter
  {
    [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), 0)]
    AuditEventID,
    [Column(SqlDbType.SmallInt)]
    Parameter,
    [Column(SqlDbType.SmallInt)]
    ParameterType,
    [Column(SqlDbType.NVarChar, 1024, true)]
    Description,
    [Column(SqlDbType.NVarChar, 511, true)]
    Name,
  }

  /// <summary>
  /// Read by member position, the key {0, 1, 2} spans AuditEventID, Parameter and ParameterType and
  /// the index {0, 1} the first two, so one event can hold several rows that differ by parameter or
  /// type.
  /// </summary>
  [Table("AuditParameterCopy")]
  [PrimaryConstraint(new int[] { 0, 1, 2 })]
  [Index(new int[] { 0, 1 })]
  public enum AuditParameterCopy
  {
    [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEventCopy), 0)]
    AuditEventID,
    [Column(SqlDbType.SmallInt)]
    Parameter,
    [Column(SqlDbType.SmallInt)]
    ParameterType,
    [Column(SqlDbType.NVarChar, 1024, true)]
    Description,
    [Column(SqlDbType.NVarChar, 511, true)]
    Name,
  }

  [Table("AuditRole")]
  [PrimaryConstraint(new int[] { 0 })]
  public enum AuditRole
  {
    [Column(SqlDbType.Int, false, true)]
    Id,
    [Column(SqlDbType.NVarChar, 128)]
    Name,
    [Column(SqlDbType.NVarChar, 255, true)]
    Description,
    [Column(SqlDbType.NVarChar, -1)]
    Definition,
    [Column(SqlDbType.Int)]
    AccessRight,
    [Column(SqlDbType.Bit)]
    IsPredefined,
    [Column(SqlDbType.Int)]
    ParentAuditRoleId,
    [Column(SqlDbType.Bit, false, "0", false)]
    IsHidden,
  }
}
