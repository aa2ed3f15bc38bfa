/*
 * Returns the SessionDetail comment for one session, after CheckVersion accepts the client
 * version. It runs a parameterized SELECT on the server's own context and streams the result set
 * straight back to the calling client through the SQL pipe. No value comes back through output
 * parameters.
 */
using System;
using System.Data.SqlClient;
using System.Security;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class SessionCommentGet : AuditDatabaseStoredProcedure<SessionCommentGet, SessionCommentGet.Input, SessionCommentGet.Output, SessionCommentGet.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.SessionId)]
			public Guid SessionId;

			public Input(Guid sessionId)
			{
				SessionId = sessionId;
			}
		}


		public struct Output
		{
			/// <summary>
			/// Maps the single column of the result set to the Comment column of SessionDetail. A
			/// session with no SessionDetail row yields an empty result set, not a null Comment.
			/// </summary>
			[ColumnMapping(typeof(SessionDetail), (int)SessionDetail.Comment)]
			public string Comment;
		}

	
		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
		}


		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public static void StoredProcedure(string clientVersion, Guid sessionId)
		{
			CheckVersion(clientVersion);

			string sql = "SELECT  [SessionDetail].[Comment] " +
						 @" FROM  [SessionDetail] " +
						 @" WHERE  [SessionDetail].[SessionId]  =  @SessionId";

			using (SqlCommand command = CreateCommand(sql))
			{
				// The id is passed as a typed @SessionId parameter rather than spliced into the
				// query text.
				command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));

				// Executes the query and sends the data through the SqlPipe to the client.
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}
	}
}
