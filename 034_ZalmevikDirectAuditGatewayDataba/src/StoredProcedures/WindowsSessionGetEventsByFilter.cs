/*
 * Returns the events of one Windows session from a tenant audit store, filtered by text,
 * application module and an optional list of event types. The procedure first checks the client
 * version and the caller's replay permission. It then assembles the query with Build, putting the
 * checked type list directly into the SQL text and referring to the other filters through
 * Variables. Finally it connects to the store chosen by auditDatabaseId, binds the Input values
 * and runs the command through Execute, passing SqlExceptions to RaiseError.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Tables.Extension;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	[Obsolete("19.35.0.0")]	public class WindowsSessionGetEventsByFilter :
		GatewayStoredProcedure<
			WindowsSessionGetEventsByFilter, WindowsSessionGetEventsByFilter.Input, WindowsSessionGetEvents.Output,
			WindowsSessionGetEventsByFilter.Variables>
	{
		[SqlProcedure(Name = "WindowsSessionGetEventsByFilter")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion, Guid sessionId, string application, string text, string type,
			int auditDatabaseId
		)
		{
			// Both the version check and the permission check run before the query is built or any
			// store is contacted.
			CheckVersion(clientVersion);

			if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to replay this Windows session");
			}

			// query events
			var sqlString = Build(
				"SELECT", AllColumns,
				"FROM", typeof(WashEvent), "WITH (NOLOCK)",
				"WHERE", WashEvent.SessionId, "=", Variables.SessionId,
				"AND", WashEvent.Text, "like", "isnull(", Variables.Text, ",'%')",
				"AND", WashEvent.Module, "like", "isnull(", Variables.Application, ",'%')",
				string.IsNullOrEmpty(type) ? string.Empty : Build("AND", WashEvent.Event, "in (", EventTypeList(type), ")"),
				"ORDER BY", WashEvent.SequenceNumber
			);

			// In the query, a null text or application becomes '%', which matches every non-null
			// value, while an empty string stays empty and matches only empty values. The type
			// clause is left out when type is null or empty.
			try
			{
				var tenantConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				
                using (var connection = new SqlConnection(tenantConnectionString))
				{
					connection.Open();
					using (var sqlCommand = CreateCommand(connection, sqlString))
					{
						// parameters
						sqlCommand.Parameters.AddRange(
							Parameters(new Input(sessionId, application, text, type, auditDatabaseId)));
						// execute query
						Execute(sqlCommand);
					}
				}
			}
			catch (SqlException e)
			{
				// Only SqlException is caught here; an ArgumentException from EventTypeList is
				// raised while the query is built, outside this block.
				RaiseError(e);
			}
		}

		/// <summary>
		/// Accepts only digits, commas, spaces and hyphens and returns the text unchanged for the
		/// IN list; for example "4624, 4634" passes, while "4624a" throws at 'a'.
		/// </summary>
		private static string EventTypeList(string type)
		{
			foreach (var c in type)
			{
				if ((c < '0' || c > '9') && c != ',' && c != ' ' && c != '-')
				{
					throw new ArgumentException("Invalid event type list", "type");
				}
			}
			return type;
		}

		/// <summary>
		/// Each field's InputMapping index fixes its position, and its name matches a Variables
		/// member.
		/// </summary>
		public struct Input
		{
			[InputMapping(0)] public Guid SessionId;
			[InputMapping(1)] public string Application;
			[InputMapping(2)] public string Text;
			[InputMapping(3)] public string Type;
			[InputMapping(4)] public int AuditDatabaseId;

			public Input(Guid sessionId, string application, string text, string type, int auditDatabaseId)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
				Application = application;
				Text = text;
				Type = type;
			}
		}

		public enum Variables
		{
			[Variable(Direction.Input)] SessionId,
			[Variable(Direction.Input)] Application,
			[Variable(Direction.Input)] Text,
			[Variable(Direction.Input)] Type,
			[Variable(Direction.Input)] AuditDatabaseId
		}
	}
}
