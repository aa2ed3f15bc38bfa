using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditEventStrings table.
	/// </summary>
	[Table("AuditEventStrings")]
	[PrimaryConstraint((int)AuditEventStrings.Id)]
	public enum AuditEventStrings : int
	{
		/// <summary>
		/// Unique 64bit integer Identifier for the beginning event.
		/// </summary>
		[Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int)BaseAuditTrailEvent.Id)]
		Id		= 0,

		/// <summary>
		/// The Locale ID of the Event Strings.
		/// </summary>
		[Column(SqlDbType.Int)]
		LocaleID,

		/// <summary>
		/// The event description.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxAuditFormatStringLength)]
		FormatString,

		/// <summary>
		/// The short description for the audit trail event.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxShortDescriptionStringLength, true)]
		ShortDescription
	}
}
