/*
 * Declares two enums over the same RawData view, RawData and URawData. They use different member
 * names and types for related columns: for example, Type is TinyInt in one and Int in the other,
 * and Id is BigInt in one and Int in the other. Each lists its columns in its own order, so
 * ordinals can't be carried between them.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	/// <summary>
	/// Ordinals follow declaration order: Id is 0, SessionId is 1 and Sequence is 2.
	/// </summary>
	[View( "RawData" )]
	public enum RawData
	{
		[Column( SqlDbType.BigInt )]
		Id,
		[Column( SqlDbType.UniqueIdentifier )]
		SessionId,
		[Column( SqlDbType.Int )]
		Sequence,
		[Column( SqlDbType.DateTime )]
		CapturedTime,
		[Column( SqlDbType.BigInt )]
		TimeStamp,
		[Column( SqlDbType.TinyInt )]
		Type,
		[Column( SqlDbType.Int, true )]
		ScreenWidth,
		[Column( SqlDbType.Int, true )]
		ScreenHeight,
		[Column( SqlDbType.Int, true )]
		PixelWidth,
		[Column( SqlDbType.Int, true )]
		PixelHeight,
		[Column( SqlDbType.VarBinary, -1, true )]
		TerminalData,
		[Column( SqlDbType.NVarChar, -1, true )]
		Tag,
		[Column( SqlDbType.Int, true )]
		LineNumber,
		[Column( SqlDbType.Bit )]
		IsEnterCommand,
		[Column( SqlDbType.Bit )]
		IsSkipped,
		[Column( SqlDbType.BigInt, true )]
		Size,
		[Column( SqlDbType.NVarChar, 40, true )]
		Thumbprint
	}

	/// <summary>
	/// The same view under other names (Session_Id, PixelsWidth, CommandSequence) and in another
	/// order: Sequence is 1 here but 2 in RawData, so converting a member by its number between the
	/// two enums picks the wrong column.
	/// </summary>
	[View( "RawData" )]
	public enum URawData
	{
		[Column( SqlDbType.UniqueIdentifier )]
		Session_Id,
		[Column( SqlDbType.Int )]
		Sequence,
		[Column( SqlDbType.DateTime )]
		CapturedTime,
		[Column( SqlDbType.Int )]
		Type,
		[Column( SqlDbType.Int, true )]
		ScreenWidth,
		[Column( SqlDbType.Int, true )]
		ScreenHeight,
		[Column( SqlDbType.Int, true )]
		PixelsWidth,
		[Column( SqlDbType.Int, true )]
		PixelsHeight,
		[Column( SqlDbType.VarBinary, -1, true )]
		TerminalData,
		[Column( SqlDbType.NVarChar, -1, true )]
		Tag,
		[Column( SqlDbType.Int, true )]
		CommandSequence,
		[Column(SqlDbType.Int )]
		Id
	}
}
