/*
 * Lists the in-progress Unix sessions held in one audit store database, limited to sessions whose
 * agent is currently reporting or whose tty is 'pass-through'. The procedure checks the client
 * version and the caller's right to manage that database, then builds a T-SQL query with a common
 * table expression over the Agent table. It runs that query on its own connection to the audit
 * store database, through the base class Execute. The Output struct maps each returned column to a
 * Session column index, in the same order as the SELECT list.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class ActiveUnixSessionList : GatewayStoredProcedure<ActiveUnixSessionList, ActiveUnixSessionList.Input, ActiveUnixSessionList.Output, ActiveUnixSessionList.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.AuditDatabaseId)]
			public Int32 AuditDatabaseId;

			public Input(int auditDatabaseId)
			{
				this.AuditDatabaseId = auditDatabaseId;
			}
		}

		public struct Output
		{
			/// <summary>
			/// Each ColumnMapping names the Session table and the column's enum index, and the
			/// fields follow the SELECT list in StoredProcedure, so keep the two in step when
			/// adding a column.
			/// </summary>
			[ColumnMapping(typeof(Session), (int)Session.SessionId)]
			public Guid SessionId;
			[ColumnMapping(typeof(Session), (int)Session.Zone)]
			public Guid Zone;
			[ColumnMapping(typeof(Session), (int)Session.MachineName)]
			public string MachineName;
			[ColumnMapping(typeof(Session), (int)Session.MachineAddress)]
			public Int64 MachineAddress;
			[ColumnMapping(typeof(Session), (int)Session.MachinePrincipal)]
			public string MachinePrincipal;
			[ColumnMapping(typeof(Session), (int)Session.AgentSid)]
			public byte[] AgentSid;
			[ColumnMapping(typeof(Session), (int)Session.StartTime)]
			public DateTime StartTime;
			[ColumnMapping(typeof(Session), (int)Session.UserName)]
			public string UserName;
			[ColumnMapping(typeof(Session), (int)Session.UnixName)]
			public string UnixName;
			[ColumnMapping(typeof(Session), (int)Session.DisplayName)]
			public string DisplayName;
			[ColumnMapping(typeof(Session), (int)Session.IsAdUser)]
			public Boolean IsAdUser;
			[ColumnMapping(typeof(Session), (int)Session.AdUserSid)]
			public byte[] AdUserSid;
			[ColumnMapping(typeof(Session), (int)Session.Tty)]
			public string Tty;
			[ColumnMapping(typeof(Session), (int)Session.ClientName)]
			public string ClientName;
			[ColumnMapping(typeof(Session), (int)Session.ClientAddress)]
			public Int64 ClientAddress;
			[ColumnMapping(typeof(Session), (int)Session.State)]
			public int State;
			/// <summary>
			/// Nullable so that a NULL EndTime in a session row can be held.
			/// </summary>
			[ColumnMapping(typeof(Session), (int)Session.EndTime)]
			public DateTime? EndTime;
		};

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditDatabaseId
		};

		[Microsoft.SqlServer.Server.SqlProcedure(Name = "ActiveUnixSessionList")]
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, Int32 auditDatabaseId)
		{
			CheckVersion(clientVersion);

			// Permission is checked against this specific audit database id, so the same caller
			// may be allowed on one audit database and refused on another.
			if (CanManageAuditStoreDatabase(auditDatabaseId) == false)
			{
				RaiseUnauthorizedException("You have no permission to execute ActiveUnixSessionList stored procedure.");
			}

			// Build SQL Query
			string sql = Build(
				"WITH", typeof(AgentConnectedStatus), "AS (",
				"SELECT", SqlHelper.List(
					Agent.AgentSid,
					SqlHelper.Build(
						"CASE WHEN DATEDIFF(SECOND,",
						Agent.LastUpdateTime,
						", GETUTCDATE()) >",
						Agent.UpdateInterval, "+ 1",
						"THEN 0 ELSE 1 END AS",
						AgentConnectedStatus.AgentConnected.ToString())
							),
				"FROM", typeof(Agent),
				")",
				"SELECT",
					Session.SessionId, ",",
					Session.Zone, ",",
					Session.MachineName, ",",
					Session.MachineAddress, ",",
					Session.MachinePrincipal, ",",
					Session.AgentSid, ",",
					Session.StartTime, ",",
					Session.UserName, ",",
					Session.UnixName, ",",
					Session.DisplayName, ",",
					Session.IsAdUser, ",",
					Session.AdUserSid, ",",
					Session.Tty, ",",
					Session.ClientName, ",",	
					Session.ClientAddress, ",",
					Session.State, ",",
					Session.EndTime,
				"FROM", typeof(Session),
				"LEFT JOIN", typeof(AgentConnectedStatus),
				"ON", Session.AgentSid, "=", AgentConnectedStatus.AgentSid,
				"WHERE",
					Session.SessionType, "=", SessionType.Unix,
					// no need to check endtime is null while state is not closed.
					"AND", Session.State, "=", State.InProgress,
					"AND (",
					// show the agent connected sessions, or the pass-through sessions.
					AgentConnectedStatus.AgentConnected, "=1 OR (",
							Session.Tty, "= 'pass-through' AND",
							Session.SessionType, "=", SessionType.Unix, "))"
				);

			// In the query built above, an agent counts as connected while the seconds since its
			// LastUpdateTime are no more than UpdateInterval + 1. With an interval of 30, an
			// update 31 seconds old gives 31 > 31 false and AgentConnected 1, while 32 seconds
			// gives 0. Because of the LEFT JOIN, a session with no matching Agent row gets a NULL
			// AgentConnected, which never equals 1, so it is listed only when its Tty is
			// 'pass-through'.
			string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
			// auditDatabaseId only chooses the target database through this connection string; the
			// SQL has no variables, so nothing is bound as a parameter.
			using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionString))
			{
				// The connection must be open before the command built on it is executed, and the
				// using blocks dispose both even on an exception.
				con.Open();
				using (System.Data.SqlClient.SqlCommand cmd = CreateCommand(con, sql))
				{
					Execute(cmd);
				}
			}
		}
	}
}
