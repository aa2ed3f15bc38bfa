/*
 * Returns the events of one Windows session that are later than a given timestamp. It uses the
 * same desktop join, the same text, application, desktop name, audited and event type filters, and
 * the same Output type as the V2_1 procedure. Unlike the optional filters, the timestamp clause is
 * always in the query, so a caller who wants every event must pass a value lower than every stored
 * TimeStamp. Control takes the same path: version check, replay permission check, Build,
 * connection to the store for auditDatabaseId, parameter binding, Execute, and RaiseError for
 * SqlExceptions.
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
	public class WindowsSessionGetEventsWithTimeStampByFilter :
		GatewayStoredProcedure<
			WindowsSessionGetEventsWithTimeStampByFilter, WindowsSessionGetEventsWithTimeStampByFilter.Input,
			WindowsSessionGetEventsV2_1.Output, WindowsSessionGetEventsWithTimeStampByFilter.Variables>
	{
		[SqlProcedure(Name = "WindowsSessionGetEventsWithTimeStampByFilter")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion, Guid sessionId, string application, string text, string type, string desktopName, string audited,
			int auditDatabaseId, long timestamp
		)
		{
			CheckVersion(clientVersion);

			if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to replay this Windows session");
			}

			// query events
			var sqlString = Build(
				"SELECT", AllColumns, ",", DesktopInfo.DesktopName, ",", DesktopInfo.RoleUsed,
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
				"AND", WashEvent.TimeStamp, ">", Variables.Timestamp,
				"ORDER BY", WashEvent.SequenceNumber
			);

			// With a timestamp of 1000, an event stamped 1000 is excluded and one stamped 1001 is
			// returned, because the comparison is strictly greater. Rows still come back in
			// sequence number order, not time order.
			try
			{
				var tenantConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				
                using (var connection = new SqlConnection(tenantConnectionString))
				{
					connection.Open();
					using (var sqlCommand = CreateCommand(connection, sqlString))
					{
						// parameters
						sqlCommand.Parameters.AddRange(Parameters(new Input(sessionId, application, text, type, desktopName, audited, auditDatabaseId, timestamp)));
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
		/// Rejects any character other than a digit, comma, space or hyphen with an
		/// ArgumentException. Because this runs while the query is built, that exception escapes
		/// the SqlException handler in StoredProcedure.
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
		/// The InputMapping indexes run from 0 to 7 in the same order as the procedure's parameters
		/// after clientVersion, with Timestamp last.
		/// </summary>
		public struct Input
		{
			[InputMapping(0)] public Guid SessionId;
			[InputMapping(1)] public string Application;
			[InputMapping(2)] public string Text;
			[InputMapping(3)] public string Type;
			[InputMapping(4)] public string DesktopName;
			[InputMapping(5)] public string Audited;
			[InputMapping(6)] public int AuditDatabaseId;
			/// <summary>
			/// Compared with '&gt;', so only events later than the timestamp are returned,
			/// whether or not type is empty.
			/// </summary>
			[InputMapping(7)] public long Timestamp;

			public Input(
				Guid sessionId, string application, string text, string type, string desktopName, string audited, int auditDatabaseId, long timestamp
			)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
				Application = application;
				Text = text;
				Type = type;
				DesktopName = desktopName;
				Audited = audited;
				Timestamp = timestamp;
			}
		}

		/// <summary>
		/// Each member's name matches an Input field; the query refers to SessionId, Text,
		/// Application, DesktopName, Audited and Timestamp.
		/// </summary>
		public enum Variables
		{
			[Variable(Direction.Input)] SessionId,
			[Variable(Direction.Input)] Application,
			[Variable(Direction.Input)] Text,
			[Variable(Direction.Input)] Type,
			[Variable(Direction.Input)] DesktopName,
			[Variable(Direction.Input)] Audited,
			[Variable(Direction.Input)] AuditDatabaseId,
			[Variable(Direction.Input)] Timestamp,
		}
	}
}
