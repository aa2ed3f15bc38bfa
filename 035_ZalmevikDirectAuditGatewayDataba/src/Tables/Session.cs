/*
 * Declares two enums over the Session view. Session is the fuller one: it carries a BigInt Id, a
 * separate UniqueIdentifier SessionId, time-offset, size, thumbprint and row-version columns.
 * USession is a narrower form: its UniqueIdentifier member is named Id, it stores AdUserSid as
 * NVarChar rather than VarBinary, and it adds Comment. SessionReviewer refers to Session.SessionId
 * by its ordinal, so reordering Session's members also changes that reference.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[View( "Session" )]
	public enum Session
	{
		[Column( SqlDbType.BigInt )]
		Id,
		[Column( SqlDbType.UniqueIdentifier )]
		Zone,
		[Column( SqlDbType.NVarChar, 255 )]
		MachineName,
		[Column( SqlDbType.BigInt )]
		MachineAddress,
		[Column( SqlDbType.NVarChar, 255 )]
		MachinePrincipal,
		/// <summary>
		/// Ordinal 5 in this enum, which SessionReviewer.SessionId names through (int)
		/// Session.SessionId.
		/// </summary>
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.Bit )]
		IsHeadRecord,
		[Column( SqlDbType.VarBinary, 85 )]
		AgentSid,
		[Column( SqlDbType.NVarChar, 64, true )]
		TimeZone,
		[Column( SqlDbType.DateTime )]
		StartTime,
		[Column( SqlDbType.BigInt )]
		TimeStampOffset,
		[Column( SqlDbType.NVarChar, 511 )]
		UserName,
		[Column( SqlDbType.NVarChar, 50 )]
		UnixName,
		[Column( SqlDbType.NVarChar, 255 )]
		DisplayName,
		[Column( SqlDbType.Bit )]
		IsAdUser,
		[Column( SqlDbType.VarBinary, 85 )]
		AdUserSid,
		[Column( SqlDbType.NVarChar, 128 )]
		Tty,
		[Column( SqlDbType.NVarChar, 255 )]
		ClientName,
		[Column( SqlDbType.BigInt )]
		ClientAddress,
		[Column( SqlDbType.Int )]
		State,
		[Column( SqlDbType.DateTime, true )]
		EndTime,
		[Column( SqlDbType.Int )]
		AuditStoreId,
		[Column( SqlDbType.NVarChar, 64 )]
		AuditStoreName,
		[Column( SqlDbType.Int )]
		AuditDatabaseId,
		[Column( SqlDbType.Bit )]
		AgentConnected,
		[Column( SqlDbType.TinyInt, false )]
		SessionType,
		/// <summary>
		/// SqlDbType.Timestamp is SQL Server's rowversion type, whose value the server sets on each
		/// row change, not the caller.
		/// </summary>
		[Column( SqlDbType.Timestamp )]
		RowVersion,
		[Column( SqlDbType.Bit )]
		VideoAvailable,
		[Column( SqlDbType.Bit, true )]
		DiscardMode,
		[Column( SqlDbType.BigInt, true )]
		Size,
		[Column( SqlDbType.NVarChar, 40, true )]
		Thumbprint,
		[Column( SqlDbType.NVarChar, 255, true )]
		Signature,
		[Column( SqlDbType.Bit, true )]
		IsDuplicated
	}

	/// <summary>
	/// Its ordinals don't line up with Session's: for example StartTime is 7 here and 9 there. The
	/// UniqueIdentifier member sits at ordinal 4 and is called Id, not SessionId.
	/// </summary>
	[View( "Session" )]
	public enum USession
	{
		[Column( SqlDbType.UniqueIdentifier )]
		Zone,
		[Column( SqlDbType.NVarChar, 255 )]
		MachineName,
		[Column( SqlDbType.BigInt )]
		MachineAddress,
		[Column( SqlDbType.NVarChar, 255 )]
		MachinePrincipal,
		[Column( SqlDbType.UniqueIdentifier )]
		Id,
		[Column( SqlDbType.Bit )]
		IsHeadRecord,
		[Column( SqlDbType.VarBinary, 85 )]
		AgentSid,
		[Column( SqlDbType.DateTime )]
		StartTime,
		[Column( SqlDbType.NVarChar, 511 )]
		UserName,
		[Column( SqlDbType.NVarChar, 50 )]
		UnixName,
		[Column( SqlDbType.NVarChar, 255 )]
		DisplayName,
		[Column( SqlDbType.Bit )]
		IsAdUser,
		/// <summary>
		/// Unlike Session.AdUserSid, which is VarBinary 85, this one is typed as NVarChar 255.
		/// </summary>
		[Column( SqlDbType.NVarChar, 255 )]
		AdUserSid,
		[Column( SqlDbType.NVarChar, 128 )]
		Tty,
		[Column( SqlDbType.NVarChar, 255 )]
		ClientName,
		[Column( SqlDbType.BigInt )]
		ClientAddress,
		[Column( SqlDbType.Int )]
		State,
		[Column( SqlDbType.DateTime, true )]
		EndTime,
		/// <summary>
		/// Comment is present here but absent from Session. The same column name appears in
		/// SessionDetail.
		/// </summary>
		[Column( SqlDbType.NVarChar, -1 )]
		Comment,
		[Column( SqlDbType.Int )]
		AuditStoreId,
		[Column( SqlDbType.NVarChar, 64 )]
		AuditStoreName,
		[Column( SqlDbType.Int )]
		AuditDatabaseId,
		[Column( SqlDbType.Bit )]
		AgentConnected,
		[Column( SqlDbType.TinyInt, false )]
		SessionType,
		[Column( SqlDbType.Bit )]
		VideoAvailable
	}
}
