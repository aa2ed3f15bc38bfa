using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditTrailEventParameterValues table.
	/// </summary>
	[Table("AuditTrailEventParameterValues")]
	[PrimaryConstraint((int)AuditTrailEventParameterValues.EventInstanceId, 
		(int)AuditTrailEventParameterValues.ParameterPosition,
		(int)AuditTrailEventParameterValues.SequenceNumber)]
	[Index(3, 0, 1)]
	public enum AuditTrailEventParameterValues : int
	{
		/// <summary>
		/// References the Id for audit trail events in the CPS_AuditTrailEvent table.
		/// </summary>
		[Column(SqlDbType.BigInt, false, false, typeof(AuditTrailEvent), (int)AuditTrailEvent.UniqueId)]
		EventInstanceId,
		
		/// <summary>
		/// Index of Parameter.
		/// </summary>
		[Column(SqlDbType.TinyInt, false)]
		ParameterPosition,

		/// <summary>
		/// Order if a parameter is placed more than once into an Auditing Event String.
		/// </summary>
		[Column(SqlDbType.TinyInt, false)]
		SequenceNumber,

		/// <summary>
		/// Value of Parameter.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxParameterDescriptionStringLength, false)]
		TextValue
	}
}
