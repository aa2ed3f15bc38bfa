/*
 * Maps the Snapshot view: per-session captured terminal data, ordered by Sequence and timed by
 * CapturedTime and TimeStamp.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "Snapshot" )]
	public enum Snapshot
	{
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.Int )]
		Sequence,
		[Column( SqlDbType.DateTime )]
		CapturedTime,
		[Column( SqlDbType.BigInt )]
		TimeStamp,
		[Column( SqlDbType.VarBinary, -1, true )]
		TerminalData,
		[Column( SqlDbType.BigInt, true )]
		Size
	}
}
