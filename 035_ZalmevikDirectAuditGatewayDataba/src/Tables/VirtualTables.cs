/*
 * Describes database tables and views as enums. Each enum carries a Table or View attribute with
 * the object's name, and each member stands for one column, with a Column attribute giving its
 * SqlDbType and any further size, flag or link arguments. Tables also carry PrimaryConstraint,
 * UniqueConstraint or Index attributes, whose int arrays pick columns by the members' implicit
 * enum values (0, 1, 2 and so on). Reordering or inserting members therefore changes which columns
 * those arrays cover. A Column attribute may end with a typeof naming another enum, linking that
 * column to the described table or view. View enums carry no constraint attributes, and each Copy
 * table repeats the columns of the matching view and adds keys.
 */
using System;
using System.Xml;
using System.Data;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    #region AuditRoleAssignment
	/// <summary>
	/// By implicit values the key {0, 1} is RoleId plus TrusteeSid, and TrusteeType lies outside
	/// it.
	/// </summary>
	[Table("AuditRoleAssignment")]
	[PrimaryConstraint(new int[] {0, 1})]
	public enum AuditRoleAssignment {
		// The last argument links RoleId to the AuditRole type, and AuditRolePermission links its
		// RoleId the same way.
		[Column(SqlDbType.Int, false, false, typeof(AuditRole))]
		RoleId,
		[Column(SqlDbType.VarBinary, 85)]
		TrusteeSid,
		[Column(SqlDbType.Int)]
		TrusteeType
	}
	#endregion
	#region AuditRolePermission
	/// <summary>
	/// The key {0, 1} is again RoleId plus TrusteeSid, and TrusteeType and AccessRight sit outside
	/// it.
	/// </summary>
	[Table("AuditRolePermission")]
	[PrimaryConstraint(new int[] {0, 1})]
	public enum AuditRolePermission {
		[Column(SqlDbType.Int, false, false, typeof(AuditRole))]
		RoleId,
		[Column(SqlDbType.VarBinary, 85)]
		TrusteeSid,
		[Column(SqlDbType.Int)]
		TrusteeType,
		[Column(SqlDbType.Int)]
		AccessRight
	}
	#endregion
	#region AuditStore
	/// <summary>
	/// The key {0} is Id and the unique set {2} is Name, so Guid (value 1) is in neither.
	/// SystemTypeAffinity is the only column in this file whose Column call passes a string
	/// argument.
	/// </summary>
	[Table("AuditStore")]
	[PrimaryConstraint(new int[] {0})]
	[UniqueConstraint(new int[] {2})]
	public enum AuditStore {
		// The AuditStoreId columns of several tables below pass typeof(AuditStore) as their last
		// Column argument, which points at this enum.
		[Column(SqlDbType.Int, false, true)]
		Id,
		[Column(SqlDbType.UniqueIdentifier)]
		Guid,
		[Column(SqlDbType.NVarChar, 64)]
		Name,
		[Column(SqlDbType.Bit)]
		TrustedAgentEnabled,
		[Column(SqlDbType.Bit)]
		TrustedCollectorEnabled,
		[Column(SqlDbType.Int)]
		ActiveDatabaseId,
		[Column(SqlDbType.Bit)]
		IsReportingEnabled,
		[Column(SqlDbType.Bit)]
		AgentSiteAffinity,
		[Column(SqlDbType.TinyInt, false, "0", false)]
		SystemTypeAffinity,
    }
	#endregion
	#region AuditStoreActiveDatabaseHistory
	/// <summary>
	/// The unique set {1, 2} pairs AuditStoreId with Guid, and ActiveTime is outside both
	/// constraints.
	/// </summary>
	[Table("AuditStoreActiveDatabaseHistory")]
	[PrimaryConstraint(new int[] {0})]
	[UniqueConstraint(new int[] {1, 2})]
	public enum AuditStoreActiveDatabaseHistory {
		[Column(SqlDbType.Int, false, true)]
		Id,
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.UniqueIdentifier, false)]
		Guid,
		[Column(SqlDbType.DateTime, false)]
		ActiveTime
	}
	#endregion
	#region AuditStoreAdministrator
	/// <summary>
	/// The key {0} is AuditStoreId alone, and TrusteeSid is not part of it.
	/// </summary>
	[Table("AuditStoreAdministrator")]
	[PrimaryConstraint(new int[] {0})]
	public enum AuditStoreAdministrator {
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.VarBinary, 85)]
		TrusteeSid
	}
	#endregion
	#region AuditStoreDatabase
	/// <summary>
	/// By implicit values the unique set {3} is Name. Guid (2), Server and Database are outside
	/// every constraint.
	/// </summary>
	[Table("AuditStoreDatabase")]
	[PrimaryConstraint(new int[] {0})]
	[UniqueConstraint(new int[] {3})]
	public enum AuditStoreDatabase {
		[Column(SqlDbType.Int, false, true)]
		Id,
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.UniqueIdentifier)]
		Guid,
		[Column(SqlDbType.NVarChar, 128)]
		Name,
		[Column(SqlDbType.NVarChar, 255)]
		Server,
		[Column(SqlDbType.NVarChar, 255)]
		Database,
		[Column(SqlDbType.NVarChar, 1024, true)]
		AdditionalConnectionParameters,
		[Column(SqlDbType.Int)]
		Type
	}
	#endregion
	#region AuditStorePermission
	/// <summary>
	/// This table is keyed like AuditRolePermission, but on AuditStoreId plus TrusteeSid.
	/// </summary>
	[Table("AuditStorePermission")]
	[PrimaryConstraint(new int[] {0, 1})]
	public enum AuditStorePermission {
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.VarBinary, 85)]
		TrusteeSid,
		[Column(SqlDbType.Int)]
		TrusteeType,
		[Column(SqlDbType.Int)]
		AccessRight
	}
	#endregion
	#region AuditStoreSite
	/// <summary>
	/// The key {0, 1} is AuditStoreId plus Name, and Type is outside it.
	/// </summary>
	[Table("AuditStoreSite")]
	[PrimaryConstraint(new int[] {0, 1})]
	public enum AuditStoreSite {
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.NVarChar, 255)]
		Name,
		[Column(SqlDbType.Int)]
		Type
	}
	#endregion
	#region AuditStoreTrustedAgent
	/// <summary>
	/// Here Id is member 1, an NVarChar(1024) text column, and only the pair AuditStoreId plus Id
	/// forms the key.
	/// </summary>
	[Table("AuditStoreTrustedAgent")]
	[PrimaryConstraint(new int[] {0, 1})]
	public enum AuditStoreTrustedAgent {
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.NVarChar, 1024)]
		Id
	}
	#endregion
	#region AuditStoreTrustedCollector
	/// <summary>
	/// This table has the same column layout, link and key as AuditStoreTrustedAgent.
	/// </summary>
	[Table("AuditStoreTrustedCollector")]
	[PrimaryConstraint(new int[] {0, 1})]
	public enum AuditStoreTrustedCollector {
		[Column(SqlDbType.Int, false, false, typeof(AuditStore))]
		AuditStoreId,
		[Column(SqlDbType.NVarChar, 1024)]
		Id
	}
	#endregion
    #region AuditTrailCategory
	/// <summary>
	/// As a view it has no key attributes. Its ProductID links to the AuditTrailProduct view, while
	/// AuditTrailCategoryCopy links to AuditTrailProductCopy instead.
	/// </summary>
	[View("AuditTrailCategory")]
	public enum AuditTrailCategory 
	{
        [Column(SqlDbType.Int, false, true)]
		UniqueID,
		[Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProduct))]
		ProductID,
		[Column(SqlDbType.SmallInt)]
		CategoryID,
        [Column(SqlDbType.NVarChar, 511)]
		Category
	}
	#endregion
    #region AuditTrailCategoryCopy
	/// <summary>
	/// It mirrors AuditTrailCategory column for column and adds a key on UniqueID and a unique set
	/// on ProductID plus CategoryID. Its link targets AuditTrailProductCopy, so the Copy tables
	/// point at each other rather than at the views.
	/// </summary>
	[Table("AuditTrailCategoryCopy")]
	[PrimaryConstraint(new int[] {0})]
	[UniqueConstraint(new int[] {1, 2})]
	public enum AuditTrailCategoryCopy 
	{
        [Column(SqlDbType.Int, false, true)]
		UniqueID,
		[Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProductCopy))]
		ProductID,
		[Column(SqlDbType.SmallInt)]
		CategoryID,
        [Column(SqlDbType.NVarChar, 511)]
		Category
	}
	#endregion
	#region AuditTrailEvent
	/// <summary>
	/// Id links to BaseAuditTrailEvent, and the last member, UniqueId, has the BigInt, false, true
	/// form used for key-like Id columns elsewhere.
	/// </summary>
	[View("AuditTrailEvent")]
	public enum AuditTrailEvent {
		[Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent))]
		Id,
		[Column(SqlDbType.DateTime)]
		EventTime,
		[Column(SqlDbType.NVarChar, 255)]
		Machine,
		[Column(SqlDbType.NVarChar, 255, true)]
		Username,
		[Column(SqlDbType.VarBinary, 85, true)]
		UserSid,
		[Column(SqlDbType.UniqueIdentifier, true)]
		SessionID,
		/// <summary>
		/// A length of -1 is the size SqlClient uses for nvarchar(max). The other Parameters
		/// columns and EventGroupDescription use it too.
		/// </summary>
		[Column(SqlDbType.NVarChar, -1, true)]
		Parameters,
		[Column(SqlDbType.Decimal, 20, true)]
		ProcessSessionId,
		[Column(SqlDbType.BigInt, false, true)]
		UniqueId,
	}
	#endregion
    #region AuditTrailEventParameterValues
	[View("AuditTrailEventParameterValues")]
	public enum AuditTrailEventParameterValues {
		/// <summary>
		/// EventInstanceId links to AuditTrailEvent, and its Column call is the only one in this
		/// file with a fifth, numeric argument.
		/// </summary>
		[Column(SqlDbType.BigInt, false, false, typeof(AuditTrailEvent), 8)]
		EventInstanceId,
		[Column(SqlDbType.TinyInt, false)]
		ParameterPosition,
		[Column(SqlDbType.TinyInt, false)]
		SequenceNumber,
		[Column(SqlDbType.NVarChar, 1024, false)]
		TextValue
	}
	#endregion
    #region AuditTrailEventSpool
	/// <summary>
	/// Its member order matches the AuditTrailSpoolEvents table, but MachineName and UserName are
	/// spelled Machine and Username there, and Id is Int there rather than BigInt.
	/// </summary>
	[View("AuditTrailEventSpool")]
	public enum AuditTrailEventSpool {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
		[Column(SqlDbType.NVarChar, 511)]
		Product,
		[Column(SqlDbType.NVarChar, 511)]
		Category,
		[Column(SqlDbType.Int)]
		EventID,
		[Column(SqlDbType.DateTime)]
		EventTime,
		[Column(SqlDbType.NVarChar, 255)]
		MachineName,
		[Column(SqlDbType.NVarChar, 255, true)]
		UserName,
		[Column(SqlDbType.VarBinary, 85, true)]
		UserSid,
		[Column(SqlDbType.UniqueIdentifier, true)]
		SessionID,
		[Column(SqlDbType.NVarChar, -1, true)]
		Parameters,
		[Column(SqlDbType.BigInt, true)]
		ProcessSessionID,
	}
	#endregion
    #region AuditTrailProduct
	/// <summary>
	/// ProductID here is the target of AuditTrailCategory's ProductID link.
	/// </summary>
	[View("AuditTrailProduct")]
    public enum AuditTrailProduct 
    {
		[Column(SqlDbType.SmallInt, false, true)]
		ProductID,
        [Column(SqlDbType.NVarChar, 511)]
        Name,
	    [Column(SqlDbType.NVarChar, 511, true)]
        Vendor,
		[Column(SqlDbType.NVarChar, 511, true)]
        Version
    }
    #endregion
    #region AuditTrailProductCopy
	/// <summary>
	/// The key is ProductID only. Unlike the category and event Copy tables, it has no unique set.
	/// </summary>
	[Table("AuditTrailProductCopy")]
	[PrimaryConstraint(new int[] {0})]
    public enum AuditTrailProductCopy 
    {
		[Column(SqlDbType.SmallInt, false, true)]
		ProductID,
        [Column(SqlDbType.NVarChar, 511)]
        Name,
	    [Column(SqlDbType.NVarChar, 511, true)]
        Vendor,
		[Column(SqlDbType.NVarChar, 511, true)]
        Version
    }
    #endregion
    #region AuditTrailSpoolEvents
	/// <summary>
	/// This is the table counterpart of the AuditTrailEventSpool view and is keyed on Id alone.
	/// </summary>
	[Table("AuditTrailSpoolEvents")]
	[PrimaryConstraint(new int[] {0})]
	public enum AuditTrailSpoolEvents {
		[Column(SqlDbType.Int, false, true)]
		Id,
		[Column(SqlDbType.NVarChar, 511)]
		Product,
		[Column(SqlDbType.NVarChar, 511)]
		Category,
		[Column(SqlDbType.Int)]
		EventID,
		[Column(SqlDbType.DateTime)]
		EventTime,
		[Column(SqlDbType.NVarChar, 255)]
		Machine,
		[Column(SqlDbType.NVarChar, 255, true)]
		Username,
		[Column(SqlDbType.VarBinary, 85, true)]
		UserSid,
		[Column(SqlDbType.UniqueIdentifier, true)]
		SessionID,
		[Column(SqlDbType.NVarChar, -1, true)]
		Parameters,
		[Column(SqlDbType.Decimal, 20, true)]
		ProcessSessionId
	}
	#endregion
    #region BaseAuditEventGroup
	/// <summary>
	/// No column here carries a typeof link, so nothing in this enum ties its Category text to
	/// AuditTrailCategory.
	/// </summary>
	[View("BaseAuditEventGroup")]
	public enum BaseAuditEventGroup {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
        [Column(SqlDbType.NVarChar, 256, false)]
        EventGroup,
        [Column(SqlDbType.NVarChar, -1, false)]
        EventGroupDescription,
        [Column(SqlDbType.NVarChar, 511, false, false)]
        Category,
		[Column(SqlDbType.Int, false)]
        EventID,
		[Column(SqlDbType.SmallInt, true)]
        Level,
		[Column(SqlDbType.Bit, false)]
        HasRole,
		[Column(SqlDbType.Int)]
        LocaleID,
		[Column(SqlDbType.Bit, false)]
        Visible,
		[Column(SqlDbType.SmallInt, false)]
        AuditEventType
    }
	#endregion
    #region BaseAuditEventGroupCopy
	/// <summary>
	/// This copy of BaseAuditEventGroup is keyed on Id, and unlike BaseAuditTrailEventCopy it has
	/// no unique set.
	/// </summary>
	[Table("BaseAuditEventGroupCopy")]
	[PrimaryConstraint(new int[] {0})]
	public enum BaseAuditEventGroupCopy {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
        [Column(SqlDbType.NVarChar, 256, false)]
        EventGroup,
        [Column(SqlDbType.NVarChar, -1, false)]
        EventGroupDescription,
        [Column(SqlDbType.NVarChar, 511, false, false)]
        Category,
		[Column(SqlDbType.Int, false)]
        EventID,
		[Column(SqlDbType.SmallInt, true)]
        Level,
		[Column(SqlDbType.Bit, false)]
        HasRole,
		[Column(SqlDbType.Int)]
        LocaleID,
		[Column(SqlDbType.Bit, false)]
        Visible,
		[Column(SqlDbType.SmallInt, false)]
        AuditEventType
    }
	#endregion
    #region BaseAuditTrailEvent
	/// <summary>
	/// CategoryID links to AuditTrailCategory, and AuditTrailEvent.Id links back here. Together
	/// they form the chain event, base event, category, product.
	/// </summary>
	[View("BaseAuditTrailEvent")]
	public enum BaseAuditTrailEvent {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
		[Column(SqlDbType.Int, false, false, typeof(AuditTrailCategory))]
		CategoryID,
		[Column(SqlDbType.Int)]
		EventID,
		[Column(SqlDbType.SmallInt)]
		Level,
		[Column(SqlDbType.SmallInt)]
		ParameterCount,
		[Column(SqlDbType.NVarChar, 1024, false)]
		EventName,
		[Column(SqlDbType.SmallInt, false)]
		Result,
        [Column(SqlDbType.SmallInt, false)]
        Type,
		[Column(SqlDbType.Bit, false)]
        HasRole
	}
	#endregion
    #region BaseAuditTrailEventCopy
	/// <summary>
	/// The unique set {1, 2} is CategoryID plus EventID, and CategoryID links to
	/// AuditTrailCategoryCopy rather than to the view.
	/// </summary>
	[Table("BaseAuditTrailEventCopy")]
	[PrimaryConstraint(new int[] {0})]
	[UniqueConstraint(new int[] {1, 2})]
	public enum BaseAuditTrailEventCopy {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
		[Column(SqlDbType.Int, false, false, typeof(AuditTrailCategoryCopy))]
		CategoryID,
		[Column(SqlDbType.Int)]
		EventID,
		[Column(SqlDbType.SmallInt)]
		Level,
		[Column(SqlDbType.SmallInt)]
		ParameterCount,
		[Column(SqlDbType.NVarChar, 1024, false)]
		EventName,
		[Column(SqlDbType.SmallInt, false)]
		Result,
        [Column(SqlDbType.SmallInt, false)]
        Type,
		[Column(SqlDbType.Bit, false)]
        HasRole
	}
	#endregion
    #region Command
	/// <summary>
	/// The member Command shares the enum's name, so code outside the enum refers to it as
	/// Command.Command.
	/// </summary>
	[View("Command")]
	public enum Command {
		[Column(SqlDbType.BigInt)]
		Id,
		[Column(SqlDbType.UniqueIdentifier)]
        SessionId,
		[Column(SqlDbType.NVarChar, 2048)]
        Command,
		[Column(SqlDbType.Int)]
        Sequence,
		[Column(SqlDbType.DateTime)]
        Time,
		[Column(SqlDbType.DateTime)]
        TimeStamp,
		[Column(SqlDbType.Bit)]
        IsSkipped,
		[Column(SqlDbType.BigInt, true)]
        Size,
		[Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint
	}
	#endregion
    #region DesktopInfo
	[View("DesktopInfo")]
	public enum DesktopInfo {
		[Column(SqlDbType.BigInt)]
		DesktopId,
        [Column(SqlDbType.UniqueIdentifier)]
        DesktopGuid,
        [Column(SqlDbType.NVarChar, 255)]
        DesktopName,
		[Column(SqlDbType.NVarChar, 255)]
        RoleUsed
	}
	#endregion
    #region GroupMembers
	/// <summary>
	/// The key is the member Id, not GroupId, and GroupId links to the Groups enum.
	/// </summary>
	[Table("GroupMembers")]
	[PrimaryConstraint(new int[] {0})]
	public enum GroupMembers {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
		[Column(SqlDbType.BigInt, false, false, typeof(Groups))]
        GroupId,
        [Column(SqlDbType.NVarChar, 511, false)]
        UserName
	}
	#endregion
    #region Groups
	/// <summary>
	/// The Index {1} covers GroupName, and GroupSid, DomainController and USNChanged are outside
	/// any constraint.
	/// </summary>
	[Table("Groups")]
	[PrimaryConstraint(new int[] {0})]
	[Index(new int[] {1})]
	public enum Groups {
		[Column(SqlDbType.BigInt, false, true)]
		Id,
		[Column(SqlDbType.NVarChar, 511)]
        GroupName,
		[Column(SqlDbType.VarBinary, 85)]
        GroupSid,
		[Column(SqlDbType.NVarChar, 511)]
        DomainController,
        [Column(SqlDbType.BigInt, false)]
		USNChanged
	}
	#endregion
	#region InstallationPermission
	[Table("InstallationPermission")]
	[PrimaryConstraint(new int[] {0})]
	public enum InstallationPermission {
		// TrusteeSid alone is the key. Its VarBinary width of 85 matches the width SQL Server uses
		// for its own sid columns.
		[Column(SqlDbType.VarBinary, 85)]
		TrusteeSid,
		[Column(SqlDbType.Int)]
		TrusteeType,
		[Column(SqlDbType.Int)]
		AccessRight
	}
    #endregion
    #region License
	/// <summary>
	/// The key is LicenseKey alone, and ImportTime is outside it.
	/// </summary>
	[Table("License")]
    [PrimaryConstraint(new int[] {0})]
    public enum License {
        [Column(SqlDbType.NVarChar, 50)]
        LicenseKey,
        [Column(SqlDbType.DateTime, true)]
        ImportTime
    }
	#endregion
    #region ManagementDatabase
	/// <summary>
	/// By implicit values the unique set {2, 3} is Server plus Database, so Guid (1) is outside it.
	/// </summary>
	[Table("ManagementDatabase")]
	[PrimaryConstraint(new int[] {0})]
	[UniqueConstraint(new int[] {2, 3})]
	public enum ManagementDatabase {
		[Column(SqlDbType.Int, false, true)]
		Id,
		[Column(SqlDbType.UniqueIdentifier)]
		Guid,
		[Column(SqlDbType.NVarChar, 255)]
		Server,
		[Column(SqlDbType.NVarChar, 255)]
		Database,
		[Column(SqlDbType.NVarChar, 1024, true)]
		AdditionalConnectionParameters
	}
	#endregion
	#region ManagementDatabasePermission
	/// <summary>
	/// It repeats the columns of InstallationPermission and, like it, is keyed on TrusteeSid alone.
	/// </summary>
	[Table("ManagementDatabasePermission")]
	[PrimaryConstraint(new int[] {0})]
	public enum ManagementDatabasePermission {
		[Column(SqlDbType.VarBinary, 85)]
		TrusteeSid,
		[Column(SqlDbType.Int)]
		TrusteeType,
		[Column(SqlDbType.Int)]
		AccessRight
	}
	#endregion
	#region ManagementDatabaseSite
	/// <summary>
	/// The key is Name alone, unlike AuditStoreSite, whose key also includes AuditStoreId.
	/// </summary>
	[Table("ManagementDatabaseSite")]
	[PrimaryConstraint(new int[] {0})]
	public enum ManagementDatabaseSite {
		[Column(SqlDbType.NVarChar, 255)]
		Name,
		[Column(SqlDbType.Int)]
		Type
	}
	#endregion
}
