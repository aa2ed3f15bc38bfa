using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the Command table.
	/// </summary>
	[Table("Command")]
	[PrimaryConstraint((int)Command.Id)]
	[UniqueIndex(new int[] { (int)Command.SessionId, (int)Command.Sequence}, new int[] { (int)Command.Time }, false)]
   [FullTextColumn((int)Command.Command)]
   [Index((int)Command.Time)]
   public enum Command : int
	{
		/// <summary>
		/// Unique 64bit integer identifier for the command.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Unique session ID for the session that the command belongs to.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
		SessionId,

		/// <summary>
		/// Text of the command.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxCommandStringLength, false)]
		Command,

		/// <summary>
		/// Sequence for the command within the session.
		/// </summary>
		[Column(SqlDbType.Int, false)]
		Sequence,

		/// <summary>
		/// A time representation in non-ticks for the capturing of this command.
		/// </summary>
		[Column(SqlDbType.DateTime, false)]
		Time,

		/// <summary>
		/// A representation of the offset from the beginning of the session until the
		/// capturing of this command.
		/// </summary>
		[Column(SqlDbType.BigInt, false)]
		TimeStamp,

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
