using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the SessionReviewer table.
	/// </summary>
	[Table("SessionReviewer")]
	[PrimaryConstraint((int)SessionReviewer.Id)]
	[Index(new int[] { (int)SessionReviewer.ReviewerSid, (int)SessionReviewer.SessionId })]
	public enum SessionReviewer : int
	{
		/// <summary>
		/// Unique 64bit integer Identifier for the SessionReviewer.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// The session id that the reviewer can review.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
		SessionId,

		/// <summary>
		/// User Security Identifier of the reviewer.
		/// </summary>
		[Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength)]
		ReviewerSid,

		/// <summary>
		/// Indicate the trustee type of the reviewer.
		/// </summary>
		[Column(SqlDbType.Int)]
		TrusteeType
	}
}
