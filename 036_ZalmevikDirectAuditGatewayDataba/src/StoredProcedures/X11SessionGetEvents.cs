/*
 * Runs as a SQL CLR stored procedure that returns every recorded X11 event of one session, read
 * from the audit store database chosen by id. It checks the client version and then the caller's
 * replay permission. Only then does it resolve that store's connection string and run a fixed
 * query ordered by sequence number through the inherited Execute. The nested Variables, Input and
 * Output types give the generic base the parameter positions and column mapping for this
 * procedure.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class X11SessionGetEvents : GatewayStoredProcedure<X11SessionGetEvents, X11SessionGetEvents.Input, X11SessionGetEvents.Output, X11SessionGetEvents.Variables>
	{
		[SqlProcedure(Name="X11SessionGetEvents")]
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
		{
			CheckVersion(clientVersion);

			// The permission check comes before any connection to the audit store is opened.
			if (false == CanReplayAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to replay this Linux Desktop session");
			}

			string sqlText = @" SELECT  [X11Event].[SessionId], [X11Event].[SequenceNumber], [X11Event].[SystemTime], [X11Event].[TimeStamp], [X11Event].[Event], [X11Event].[Pid], [X11Event].[Module], [X11Event].[Text] FROM  [X11Event]  WHERE  [X11Event].[SessionId]  =  @SessionId  ORDER BY  [X11Event].[SequenceNumber] ";

			try
			{
				// The connection string is looked up on each call from auditDatabaseId, so each
				// call reads from the store that id names.
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

				using (SqlConnection connection = new SqlConnection(connectionString))
				{
					connection.Open();

					using (SqlCommand command = CreateCommand(connection, sqlText))
					{
						// Input
						command.Parameters.AddRange(new SqlParameter[]
						{
							InputParameter("@SessionId", typeof(Guid), sessionId),
							InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId),
						});

						Execute(command);
					}

				}
			}
			catch (SqlException ex)
			{
				// Only SqlException is handed to RaiseError; other exception types propagate
				// unchanged.
				RaiseError(ex);
			}
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Input)]
			AuditDatabaseId,
		}

		public struct Input
		{
			public Input(Guid sessionId, int auditDatabaseId)
			{
				AuditDatabaseId = auditDatabaseId;
				SessionId = sessionId;
			}

			[InputMapping(0)]
			public Guid SessionId;
			[InputMapping(1)]
			public int AuditDatabaseId;
		}

		/// <summary>
		/// ColumnMapping indexes 1 to 8 follow the column order of the SELECT above, so a column
		/// added or reordered there must be renumbered here.
		/// </summary>
		public struct Output
		{
			[ColumnMapping(typeof(Tables.X11Event), 1)]
			public Guid SessionId;
			[ColumnMapping(typeof(Tables.X11Event), 2)]
			public int SequenceNumber;
			[ColumnMapping(typeof(Tables.X11Event), 3)]
			public long SystemTime;
			[ColumnMapping(typeof(Tables.X11Event), 4)]
			public long TimeStamp;
			[ColumnMapping(typeof(Tables.X11Event), 5)]
			public X11EventType Event;
			[ColumnMapping(typeof(Tables.X11Event), 6)]
			public int Pid;
			[ColumnMapping(typeof(Tables.X11Event), 7)]
			public string Module;
			[ColumnMapping(typeof(Tables.X11Event), 8)]
			public string Text;
		}
	}
}
