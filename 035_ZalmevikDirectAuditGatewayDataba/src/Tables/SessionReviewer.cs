/*
 * Maps the SessionReviewer view, which links reviewer SIDs and trustee types to sessions through a
 * column that refers to Session.
 */
using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "SessionReviewer" )]
	public enum SessionReviewer
	{
		[Column( SqlDbType.BigInt )]
		Id,
		/// <summary>
		/// (int) Session.SessionId is 5, so this depends on SessionId staying at that position in
		/// Session.
		/// </summary>
		[Column( SqlDbType.UniqueIdentifier, false, false, typeof( Session ), (int) Session.SessionId )]
		SessionId,
		[Column( SqlDbType.VarBinary, 85 )]
		ReviewerSid,
		[Column( SqlDbType.Int )]
		TrusteeType
	}
}
