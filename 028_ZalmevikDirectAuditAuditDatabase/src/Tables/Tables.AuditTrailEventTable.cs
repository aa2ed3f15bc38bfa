using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditTrailEvent table.
	/// </summary>
	[Table("AuditTrailEvent")]
   [PrimaryConstraint((int)AuditTrailEvent.UniqueId)]
	[Index(new int[] {1}, new int[] {0,2,3,6})]
	[Index(new int[] {3,2}, new int[] {0,1,6})]
	public enum AuditTrailEvent : int
	{
		/// <summary>
		/// Referenced Unique table id.
		/// </summary>
		[Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int)BaseAuditTrailEvent.Id)]
		Id = 0,

		/// <summary>
		/// Time of the event as returned from GETUTCTIME on server.
		/// </summary>
		[Column(SqlDbType.DateTime)]
		EventTime,

		/// <summary>
		/// Machine name where event occurred. May be embedded in the description DLL for the event, but stored here for performance.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		Machine,

		/// <summary>
		/// Username is purely informational and is used to increase the performance of searching.
		/// The username does not reflect the actual user that the event occurred under (use SessionID for this).
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxUserNameLength, true)]
		Username,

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
		/// Process session Id.
		/// </summary>
      [Column(SqlDbType.Decimal, AuditConstants.MaxProcessSessionIdPrecision, true)]
		ProcessSessionId,

		/// <summary>
		/// Unique event id.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		UniqueId,
	}
}
