using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the RawData table.
	/// </summary>
	[Table("RawData")]
	[PrimaryConstraint((int)RawData.Id)]
	[UniqueConstraint((int)RawData.SessionId, (int)RawData.Sequence)]
	[Index(new int[] {(int)RawData.SessionId, (int)RawData.Sequence, (int)RawData.TimeStamp, (int)RawData.LineNumber, (int)RawData.IsEnterCommand})]
	[FullTextColumn((int)RawData.Tag)]
	public enum RawData : int
	{
      /// <summary>
      /// Unique 64bit integer identifier for the raw data.
      /// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Unique session ID for the session that the raw data belongs to.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
		SessionId,

		/// <summary>
		/// Sequence for the raw data within the session.
		/// </summary>
		[Column(SqlDbType.Int)]
		Sequence,

		/// <summary>
		/// The date and time where the raw data was captured.
		/// </summary>
		[Column(SqlDbType.DateTime)]
		CapturedTime,

		/// <summary>
		/// The time representation from the start of the session when data was captured.
		/// </summary>
		[Column(SqlDbType.BigInt)]
		TimeStamp,

		/// <summary>
		/// The type of data that was captured.
		/// </summary>
		[Column(SqlDbType.TinyInt)]
		Type,

		/// <summary>
		/// The width of the screen in terms of characters (for terminal data only).
		/// </summary>
		[Column(SqlDbType.Int, true)]
		ScreenWidth,

		/// <summary>
		/// The height of the screen in terms of characters (for terminal data only).
		/// </summary>
		[Column(SqlDbType.Int, true)]
		ScreenHeight,

		/// <summary>
		/// The width of the screen in terms of raw pixels (for fastbridge data only).
		/// </summary>
		[Column(SqlDbType.Int, true)]
		PixelWidth,

		/// <summary>
		/// The height of the screen in terms of raw pixels (for fastbridge data only).
		/// </summary>
		[Column(SqlDbType.Int, true)]
		PixelHeight,

		/// <summary>
		/// The raw data itself.
		/// </summary>
		[Column(SqlDbType.VarBinary, -1, true)]
		TerminalData,

		/// <summary>
		/// The tag metadata.
		/// </summary>
		[Column(SqlDbType.NVarChar, -1, true)]
		Tag,

		/// <summary>
		/// The index of line based on the stream.
		/// </summary>
		[Column(SqlDbType.Int, true)]
		LineNumber,

		/// <summary>
		/// Flags whether the token is enter command.
		/// </summary>
		[Column(SqlDbType.Bit)]
		IsEnterCommand,

		/// <summary>
		/// A flag indicates if it is a skipped content.
		/// </summary>
		[Column(SqlDbType.Bit, true)]
		IsSkipped,
		/// <summary>
		/// The chunk size.
		/// </summary>
		[Column(SqlDbType.BigInt, true)]
		Size,
		/// <summary>
		/// The thumbprint for skipped continuous chunk.
		/// </summary>
		[Column(SqlDbType.NVarChar,40, true)]
		Thumbprint
     }
}
