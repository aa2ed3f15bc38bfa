/*
 * Runs as a SQL CLR stored procedure: it checks the client version and the caller's right to read
 * a session's audit trail, then forwards the request to a procedure of the same name in the
 * selected audit store database. Input, Output and Variables describe its parameters and result
 * columns to the shared base class through mapping attributes.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class SessionReviewList : GatewayStoredProcedure<SessionReviewList, SessionReviewList.Input, SessionReviewList.Output, SessionReviewList.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int auditDatabaseId, Guid sessionId)
		{
			CheckVersion(clientVersion);

			// The permission check runs before the audit store connection string is looked up.
			if (!CanReadAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to read this session");
			}

			try
			{
				var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				// The remote procedure name comes from the class name, so the audit store must
				// define SessionReviewList.
				var procedure = typeof(SessionReviewList).Name;

				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();
					using (var command = CreateCommand(connection, procedure))
					{
						// Only the session id is forwarded, as "@SessionId"; the audit database id
						// only selects the connection.
						command.Parameters.Add(new SqlParameter("@" + Variables.SessionId, sessionId));
						Execute(command);
					}
				}
			}
			catch (SqlException exception)
			{
				RaiseError(exception);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Input
		{
			[InputMapping((int) Variables.AuditDatabaseId)]
			public int AuditDatabaseId;
			[InputMapping((int) Variables.SessionId)]
			public Guid SessionId;

			public Input(int auditDatabaseId, Guid sessionId)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
			}
		}

		public struct Output
		{
			[ColumnMapping]
			public Guid SessionId;
			[ColumnMapping]
			public string Auditor;
			[ColumnMapping]
			public SessionStatus State;
			[ColumnMapping]
			public DateTime Time;
			[ColumnMapping]
			public string Comment;
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global

		public enum Variables
		{
			/// <summary>
			/// Declaration order makes AuditDatabaseId 0 and SessionId 1, the values Input's
			/// InputMapping casts refer to.
			/// </summary>
			[Variable(Direction.Input)]
			AuditDatabaseId,
			[Variable(Direction.Input)]
			SessionId
		}
	}
}
