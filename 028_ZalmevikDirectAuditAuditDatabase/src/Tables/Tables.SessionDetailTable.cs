using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the SessionDetail table.
	/// </summary>
	[Table("SessionDetail")]
   [PrimaryConstraint((int)SessionDetail.Id)]
   [UniqueConstraint((int)SessionDetail.SessionId)]
   [FullTextColumn((int)SessionDetail.Comment)]
	public enum SessionDetail : int
	{
      /// <summary>
      /// Unique 64bit integer identifier for the session detail.
      /// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id = 0,

		/// <summary>
		/// Unique session ID for the session this is detail describing.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
		SessionId,

		/// <summary>
		/// Comment text for the session.
		/// </summary>
		[Column(SqlDbType.NVarChar, -1)]
		Comment,

		/// <summary>
		/// The version of the Row. Database logic uses this value to determine
		/// if the Row value has been updated during the database operation. This
		/// value is automatically maintained by SQL Server.
		/// </summary>
		[Column(SqlDbType.Timestamp)]
		RowVersion,
	}
}
