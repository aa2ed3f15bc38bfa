using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the DuplicatedSession table.
	/// </summary>
	[Table("DuplicatedSession")]
	[PrimaryConstraint((int)DuplicatedSession.AgentSessionId)]
	[Index(new int[] { (int)DuplicatedSession.CpsSessionId })]
	public enum DuplicatedSession : int
	{
		/// <summary>
		/// The session ID of the DuplicatedSession.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier)]
		AgentSessionId = 0,
		/// <summary>
		/// The session id of the session existing in the database.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier)]
		CpsSessionId
	}
}
