/*
 * Returns the X11 events of one session filtered by application module, text and event type,
 * reusing the row shape of X11SessionGetEvents.Output. After the version and replay permission
 * checks, it assembles the SQL from tokens with Build and binds the caller's values from an Input
 * struct through Parameters. It then executes against the audit store named by auditDatabaseId.
 * Text and application travel as parameters, while the event-type list is cleaned by
 * SanitizeTypeList and written into the SQL text itself.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class X11SessionGetEventsByFilter : GatewayStoredProcedure<X11SessionGetEventsByFilter, X11SessionGetEventsByFilter.Input, X11SessionGetEvents.Output, X11SessionGetEventsByFilter.Variables>
	{
		[SqlProcedure(Name="X11SessionGetEventsByFilter")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, string application, string text, string type, int auditDatabaseId)
		{
			CheckVersion(clientVersion);

			if (false == CanReplayAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to replay this Linux Desktop session");
			}

			// The text and application filters are LIKE patterns, and a null value falls back to
			// '%' so that filter matches any non-null column. The type clause is only added when
			// type is non-empty.
			string sql = Build(new object[]
			{
				"SELECT",
				AllColumns,
				"FROM",
				typeof(Tables.X11Event),
				"WHERE",
				Tables.X11Event.SessionId,
				"=",
				Variables.SessionId,
				"AND",
				Tables.X11Event.Text,
				"like",
				"isnull(",
				Variables.Text,
				",'%')",
				"AND",
				Tables.X11Event.Module,
				"like",
				"isnull(",
				Variables.Application,
				",'%')",
                (string.IsNullOrEmpty(type) ? string.Empty : Build(new object[]
				{
					"AND",
					Tables.X11Event.Event,
					"in (",
					SanitizeTypeList(type),
					")"
				})),
				"ORDER BY",
				Tables.X11Event.SequenceNumber
			});

			try
			{
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				using (SqlConnection sqlConnection = new SqlConnection(connectionString))
				{
					sqlConnection.Open();
					using (SqlCommand sqlCommand = CreateCommand(sqlConnection, sql))
					{
                        sqlCommand.Parameters.AddRange(Parameters(new X11SessionGetEventsByFilter.Input(sessionId, application, text, type, auditDatabaseId)));
						Execute(sqlCommand);
					}
				}
			}
			catch (SqlException ex)
			{
				RaiseError(ex);
			}
		}

		// Keeps only the integer event types of a comma separated list.
		private static string SanitizeTypeList(string type)
		{
			List<string> values = new List<string>();
			foreach (string item in type.Split(','))
			{
				int value;
				// TryParse with the invariant culture drops any entry that is not a plain integer,
				// and re-formatting normalises the rest, so "3, x, +7" yields "3,7".
				if (int.TryParse(item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					values.Add(value.ToString(CultureInfo.InvariantCulture));
				}
			}
			return string.Join(",", values);
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Input)]
			Application,
			[Variable(Direction.Input)]
			Text,
			[Variable(Direction.Input)]
			Type,
			[Variable(Direction.Input)]
			AuditDatabaseId
		}

		public struct Input
		{
            public Input(System.Guid sessionId, string application, string text, string type, int auditDatabaseId)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
				Application = application;
				Text = text;
                Type = type;
			}

			/// <summary>
			/// InputMapping positions 0 to 4 match the order of the Variables members.
			/// </summary>
			[InputMapping(0)]
			public System.Guid SessionId;
			[InputMapping(1)]
			public string Application;
			[InputMapping(2)]
			public string Text;
			[InputMapping(3)]
			public string Type;
			[InputMapping(4)]
			public int AuditDatabaseId;
		}
	}
}
