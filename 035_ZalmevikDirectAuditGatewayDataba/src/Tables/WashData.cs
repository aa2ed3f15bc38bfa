/*
 * Maps the WashData view: per-session binary Data ordered by SequenceNumber, with SystemTime and
 * TimeStamp as BigInt values and a DesktopGuid.
 */
using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "WashData" )]
	public enum WashData
	{
		[Column( SqlDbType.BigInt )]
		Id,
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.Int )]
		SequenceNumber,
		[Column( SqlDbType.BigInt )]
		SystemTime,
		[Column( SqlDbType.BigInt )]
		TimeStamp,
		/// <summary>
		/// Unlike TerminalData in RawData and Snapshot, this unbounded binary column is declared
		/// with only the type and length.
		/// </summary>
		[Column( SqlDbType.VarBinary, -1 )]
		Data,
		[Column( SqlDbType.UniqueIdentifier )]
		DesktopGuid,
		[Column( SqlDbType.BigInt, true )]
		Size,
		[Column( SqlDbType.NVarChar, 40, true )]
		Thumbprint
	}
}
