/*
 * Maps the SessionDetail view, which ties a Comment to a session GUID and carries a
 * server-maintained rowversion.
 */
using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "SessionDetail" )]
	public enum SessionDetail
	{
		[Column( SqlDbType.BigInt )]
		Id,
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.NVarChar, -1 )]
		Comment,
		[Column( SqlDbType.Timestamp )]
		RowVersion
	}
}
