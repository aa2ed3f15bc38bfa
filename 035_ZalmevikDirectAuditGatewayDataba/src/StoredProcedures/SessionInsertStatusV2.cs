/*
 * Works like SessionInsertStatus but also passes a free-text comment with the new session status.
 * After the version check and the audit trail permission check, it derives the caller's SID,
 * connects to the audit store chosen by auditDatabaseId, and runs a command named after this
 * class. The store's Count output comes back through count. SqlExceptions are routed to
 * RaiseError.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class SessionInsertStatusV2 : GatewayStoredProcedure<SessionInsertStatusV2, SessionInsertStatusV2.Input, SessionInsertStatusV2.Output, SessionInsertStatusV2.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int auditDatabaseId, Guid sessionId, byte status, DateTime time, string comment, out string auditorSid, out int count)
		{
			CheckVersion(clientVersion);
			// No connection to the audit store is made before this permission check.
			if (CanUpdateAuditTrailStatus(sessionId, auditDatabaseId) == false)
				RaiseUnauthorizedException("You have no permission to update the status of this session");

			// Assigned before the try block so count has a value even if the store call raises a
			// SqlException.
			count = 0;

			var userSid = UserSid;
			// The auditor is taken from the caller's binary SID, read from offset 0, and sent to
			// the store in its string form.
			auditorSid = new SecurityIdentifier(userSid, 0).ToString();

			try
			{
				var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				// The command name is taken from the class name, so the store must expose a
				// procedure called SessionInsertStatusV2.
				var procedure = typeof(SessionInsertStatusV2).Name;

				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();
					using (var command = SqlHelper.CreateCommand(connection, procedure))
					{
						command.Parameters.Add(new SqlParameter("@" + Variables.SessionId, sessionId));
						command.Parameters.Add(new SqlParameter("@" + Variables.Status, status));
						command.Parameters.Add(new SqlParameter("@" + Variables.Time, time));
						command.Parameters.Add(new SqlParameter("@" + Variables.AuditorSid, auditorSid));
						// The comment is passed as given, including null; only this parameter
						// differs from the SessionInsertStatus call.
						command.Parameters.Add(new SqlParameter("@" + Variables.Comment, comment));
						command.Parameters.Add(new SqlParameter("@" + Variables.Count, SqlDbType.Int) { Direction = ParameterDirection.Output });
						command.ExecuteNonQuery();
						// Count is read from the output parameter only after the command has run.
						SqlHelper.GetValue(command, Variables.Count, ref count);
					}
				}
			}
			catch (SqlException exception)
			{
				// Other exception types are not caught and reach the caller directly.
				RaiseError(exception);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Input
		{
			[InputMapping((int)Variables.AuditDatabaseId)]
			public int AuditDatabaseId;
			[InputMapping((int)Variables.SessionId)]
			public Guid SessionId;
			[InputMapping((int)Variables.Status)]
			public SessionStatus Status;
			[InputMapping((int)Variables.Time)]
			public DateTime Time;
			/// <summary>
			/// Comment maps to its own Input variable, placed after Time.
			/// </summary>
			[InputMapping((int)Variables.Comment)]
			public string Comment;

			public Input(int auditDatabaseId, Guid sessionId, SessionStatus status, DateTime time, string comment)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
				Status = status;
				Time = time;
				Comment = comment;
			}
		}
		public struct Output
		{
			[OutputMapping((int)Variables.AuditorSid, SqlDbType.NVarChar, 255)]
			public string AuditorSid;
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditDatabaseId,
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Input)]
			Status,
			[Variable(Direction.Input)]
			Time,
			[Variable(Direction.Input)]
			Comment,
			[Variable(Direction.Output)]
			AuditorSid,
			[Variable(Direction.Output)]
			Count,
		}
	}
}
