using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditTrailEventSpool table.
	/// </summary>
	[Table("AuditTrailEventSpool")]
	public enum AuditTrailEventSpool : int
	{
		/// <summary>
		/// Referenced Unique table id.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Tokenized Name of the Audit Trail Product that the event belongs to.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxProductTokenNameLength)]
		Product,

		/// <summary>
		/// Tokenized Name of the Audit Trail Category that the event belongs to.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxProductTokenNameLength)]
		Category,

		/// <summary>
		/// ID of the audit trail event.
		/// </summary>
		[Column(SqlDbType.Int)]
		EventID,

		/// <summary>
		/// Time of the event as returned from GETUTCTIME on server.
		/// </summary>
		[Column(SqlDbType.DateTime)]
		EventTime,

		/// <summary>
		/// Machine name where event occurred. May be embedded in the description DLL for the event, but stored here for performance.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		MachineName,

		/// <summary>
		/// User name is purely informational and is used to increase the performance of searching.
		/// The username does not reflect the actual user that the event occurred under (use SessionID for this).
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxUserNameLength, true)]
		UserName,

		/// <summary>
		/// User Security Identifier for the user that the event occurred under.
		/// </summary>
		[Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength, true)]
		UserSid,

		/// <summary>
		/// The unique session ID that the event occurred under.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier, true)]
		SessionID,

		/// <summary>
		/// The string values for the parameters to the event.
		/// </summary>
		[Column(SqlDbType.NVarChar, -1, true)]
		Parameters,

		/// <summary>
		/// The LSID for the process session.
		/// </summary>
		[Column(SqlDbType.BigInt, true)]
		ProcessSessionID
	}
}
