/*
 * Returns the events of one Windows session, joining each event to its desktop record to add the
 * desktop name and the role used. It keeps the text, application and event type filters and adds
 * optional desktop name and audited filters. The order of calls matches the older filter
 * procedure: version check, replay permission check, query assembly with Build, then connection,
 * parameter binding and Execute, with SqlExceptions passed to RaiseError.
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
	public class WindowsSessionGetEventsByFilterV2_1 :
		GatewayStoredProcedure<
			WindowsSessionGetEventsByFilterV2_1, WindowsSessionGetEventsByFilterV2_1.Input, WindowsSessionGetEventsV2_1.Output,
			WindowsSessionGetEventsByFilterV2_1.Variables>
	{
		[SqlProcedure(Name = "WindowsSessionGetEventsByFilterV2_1")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion, Guid sessionId, string application, string text, string type, string desktopName, string audited,
			int auditDatabaseId
		)
		{
			CheckVersion(clientVersion);

			if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to replay this Windows session");
			}
			
			// query events
			var sqlString = Build(
				"SELECT",  AllColumns, ",", DesktopInfo.DesktopName, ",", DesktopInfo.RoleUsed,
				"FROM", typeof(WashEvent), "LEFT OUTER JOIN ",
				typeof(DesktopInfo), "WITH (NOLOCK)", "ON", WashEvent.DesktopGuid,
				"=", DesktopInfo.DesktopGuid,
				"WHERE", WashEvent.SessionId, "=", Variables.SessionId,
				"AND", WashEvent.Text, "like", "isnull(", Variables.Text, ",'%')",
				"AND", WashEvent.Module, "like", "isnull(", Variables.Application, ",'%')",
				string.IsNullOrEmpty(desktopName)
					? string.Empty
					: Build("AND", DesktopInfo.DesktopName, "like", "isnull(", Variables.DesktopName, ",'%')"),
				string.IsNullOrEmpty(audited)
					? string.Empty
					: Build("AND", "(", Variables.Audited, "=", WashEvent.IsAudit, "OR", "(", Variables.Audited, "= 1", "AND", WashEvent.IsAudit, "is null))"),
				string.IsNullOrEmpty(type) ? string.Empty : Build("AND", WashEvent.Event, "in (", EventTypeList(type), ")"),
				"ORDER BY", WashEvent.SequenceNumber
			);
			
			// The LEFT OUTER JOIN keeps events that have no matching desktop row and returns null
			// DesktopName and RoleUsed for them. Such events drop out whenever the desktop name
			// filter is added, because LIKE against null matches nothing. The NOLOCK hint is
			// placed after DesktopInfo only.
			try
			{
				var tenantConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				
                using (var connection = new SqlConnection(tenantConnectionString))
				{
					connection.Open();
					// Input carries desktopName and audited even when they are empty and their
					// clauses are absent from the query.
					using (var sqlCommand = CreateCommand(connection, sqlString))
					{
						// parameters
						sqlCommand.Parameters.AddRange(Parameters(new Input(sessionId, application, text, type, desktopName, audited, auditDatabaseId)));
						// execute query
						Execute(sqlCommand);
					}
				}
			}
			catch (SqlException e)
			{
				RaiseError(e);
			}
		}

		/// <summary>
		/// Uses the same character check as the other filter procedures: only digits, commas,
		/// spaces and hyphens pass, and the text is returned as is for the IN list.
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

		public struct Input
		{
			[InputMapping(0)] public Guid SessionId;
			[InputMapping(1)] public string Application;
			[InputMapping(2)] public string Text;
			[InputMapping(3)] public string Type;
			[InputMapping(4)] public string DesktopName;
			/// <summary>
			/// When non-empty, this value is compared with IsAudit: "0" keeps only events whose
			/// IsAudit is 0, while "1" keeps events whose IsAudit is 1 and also those whose IsAudit
			/// is null.
			/// </summary>
			[InputMapping(5)] public string Audited;
			[InputMapping(6)] public int AuditDatabaseId;

			public Input(
				Guid sessionId, string application, string text, string type, string desktopName, string audited, int auditDatabaseId
			)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
				Application = application;
				Text = text;
				Type = type;
				DesktopName = desktopName;
				Audited = audited;
			}
		}

		public enum Variables
		{
			[Variable(Direction.Input)] SessionId,
			[Variable(Direction.Input)] Application,
			[Variable(Direction.Input)] Text,
			[Variable(Direction.Input)] Type,
			[Variable(Direction.Input)] DesktopName,
			[Variable(Direction.Input)] Audited,
			[Variable(Direction.Input)] AuditDatabaseId
		}
	}
}
