using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the BaseAuditEventGroup table.
	/// </summary>
	[Table("BaseAuditEventGroup")]
	[PrimaryConstraint((int)BaseAuditEventGroup.Id)]
	public enum BaseAuditEventGroup : int
	{
		/// <summary>
		/// Unique 64bit integer correlation identifier for the BaseAuditEventGroup.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Unique string identifier representing the Event Group.
		/// </summary>
		[Column(SqlDbType.NVarChar, 256, false)]
		EventGroup,

		/// <summary>
		/// The event group description.
		/// </summary>
		[Column(SqlDbType.NVarChar, -1, false)]
		EventGroupDescription,

		/// <summary>
		/// Product Category \ Auditing Category.
		/// </summary>
		[Column(SqlDbType.NVarChar, 511, false, false)]
		Category,

		/// <summary>
		/// Unique numeric identifier representing the Event within the system.
		/// </summary>
		[Column(SqlDbType.Int, false)]
		EventID,

		/// <summary>
		/// Security level that is required in order to record this type of event. <c>AuditingEventLevel</c>
		/// </summary>
		[Column(SqlDbType.SmallInt, true)]
		Level,

		/// <summary>
		/// Indicates whether Role is a consideration for matching in this Event Group.
		/// </summary>
		[Column(SqlDbType.Bit, false)]
		HasRole,

		/// <summary>
		/// The Locale ID of the event string for the group.
		/// </summary>
		[Column(SqlDbType.Int)]
		LocaleID,

		/// <summary>
		/// Used to determine whether an event is visible in the reports by the level of user authorized in the system.
		/// </summary>
		[Column(SqlDbType.Bit, false)]
		Visible,

		/// <summary>
		/// The general audit event type.
		/// </summary>
		[Column(SqlDbType.SmallInt, false)]
		AuditEventType
	}
}
