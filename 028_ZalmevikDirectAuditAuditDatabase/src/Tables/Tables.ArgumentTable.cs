using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the Argument table.
	/// </summary>
	[Table("Argument")]
	[PrimaryConstraint((int)Argument.Id)]
   [UniqueConstraint((int)Argument.SessionId, (int)Argument.Sequence)]
	public enum Argument : int
	{
		/// <summary>
		/// Unique 64bit integer identifier for the argument.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Unique session ID for the session that the command belongs to.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
		SessionId,

		/// <summary>
		/// Text of the command argument.
		/// </summary>
      [Column(SqlDbType.NVarChar, AuditConstants.MaxArgLength, false)]
		Arg,

		/// <summary>
		/// Sequence of the argument in its corresponding command text.
		/// </summary>
		[Column(SqlDbType.Int, false)]
		Sequence
	}
}
