using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditParameter table.
	/// </summary>
	[Table("AuditParameter")]
	[PrimaryConstraint((int)AuditParameter.AuditEventID, (int)AuditParameter.Parameter, (int)AuditParameter.ParameterType)]
	[Index((int)AuditParameter.AuditEventID, (int)AuditParameter.Parameter)]
	public enum AuditParameter : int
	{
		/// <summary>
		/// References the Unique 64bit integer Identifier for the audit event that this
		/// parameter belongs to.
		/// </summary>
		[Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int)BaseAuditTrailEvent.Id)]
		AuditEventID	= 0,

		/// <summary>
		/// The positional location of the parameter within the event.
		/// </summary>
		[Column(SqlDbType.SmallInt)]
		Parameter,

		/// <summary>
		/// The type of parameter this instance represents.
		/// </summary>
		[Column(SqlDbType.SmallInt)]
		ParameterType,

		/// <summary>
		/// Describes how a parameter is to be perceived by an employee once the event has
		/// occurred.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxParameterDescriptionStringLength, true)]
		Description,

		/// <summary>
		/// Human-readable name of the parameter.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxParameterNameStringLength, true)]
		Name
	}
}
