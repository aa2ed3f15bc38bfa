using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the BaseAuditTrailEvent table.
	/// </summary>
	[Table("BaseAuditTrailEvent")]
	[UniqueConstraint((int)BaseAuditTrailEvent.CategoryID, (int)BaseAuditTrailEvent.EventID)]
	[PrimaryConstraint((int)BaseAuditTrailEvent.Id)]
	public enum BaseAuditTrailEvent : int
	{
		/// <summary>
		/// Unique table id.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Category of event.
		/// </summary>
		[Column(SqlDbType.Int, false, false, typeof(AuditTrailCategory), (int)AuditTrailCategory.UniqueID)]
		CategoryID = 1,

		/// <summary>
		/// Unique ID of the event within the category.
		/// </summary>
		[Column(SqlDbType.Int)]
		EventID,

		/// <summary>
		/// Level of event.
		/// </summary>
		[Column(SqlDbType.SmallInt)]
		Level,

		/// <summary>
		/// Number of parameters for event.
		/// </summary>
		[Column(SqlDbType.SmallInt)]
		ParameterCount,

		/// <summary>
		/// String name for why event was logged.
		/// </summary>
		[Column(SqlDbType.NVarChar, 1024, false)]
		EventName,

		/// <summary>
		/// Specifies if an event was a success or a failure.
		/// </summary>
		[Column(SqlDbType.SmallInt, false)]
		Result,

		/// <summary>
		/// Specifies Auditing Event Type.
		/// </summary>
		[Column(SqlDbType.SmallInt, false)]
		Type,

		/// <summary>
		/// Indicates whether Role is a consideration for matching in this Event Group.
		/// </summary>
		[Column(SqlDbType.Bit, false)]
		HasRole
	}
}
