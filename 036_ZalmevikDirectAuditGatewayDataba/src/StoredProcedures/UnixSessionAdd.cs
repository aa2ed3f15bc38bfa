/*
 * Defines a SQL CLR stored procedure that records a new Unix session in an audit store database.
 * The outer procedure checks the client version and the caller's rights. It then opens a
 * connection to the database chosen by auditStoreDatabaseId and forwards the session fields to
 * that database's own UnixSessionAdd procedure. The Variables enumeration numbers each parameter,
 * and the Input struct ties each of its fields to one of those numbers.
 */
#region Using..

using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

#endregion Using..

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	#region UnixSessionAdd Stored Procedure..

	public class UnixSessionAdd : GatewayStoredProcedure<UnixSessionAdd, UnixSessionAdd.Input, UnixSessionAdd.Output, UnixSessionAdd.Variables>
	{
		#region Variables enumeration for SQL parameter mapping..

		/// <summary>
		/// Only AuditStoreId and AuditStoreDatabaseId have explicit values; the rest are numbered
		/// by position, so SessionId is 2 and State is 17. Inserting or reordering a member
		/// renumbers every member after it, and each InputMapping that casts that member picks up
		/// the new number.
		/// </summary>
		public enum Variables
		{
			// Global parameters

			[Variable(Direction.Input)]
			AuditStoreId = 0,

			[Variable(Direction.Input)]
			AuditStoreDatabaseId = 1,

			// Command-specific parameters
			[Variable(Direction.Input)]
			SessionId,

			[Variable(Direction.Input)]
			Zone,

			[Variable(Direction.Input)]
			MachineName,

			[Variable(Direction.Input)]
			MachineAddress,

			[Variable(Direction.Input)]
			MachinePrincipal,

			[Variable(Direction.Input)]
			AgentSid,

			[Variable(Direction.Input)]
			StartTime,

			[Variable(Direction.Input)]
			UserName,

			[Variable(Direction.Input)]
			UnixName,

			[Variable(Direction.Input)]
			DisplayName,

			[Variable(Direction.Input)]
			IsAdUser,

			[Variable(Direction.Input)]
			AdUserSid,

			[Variable(Direction.Input)]
			Tty,

			[Variable(Direction.Input)]
			ClientName,

			[Variable(Direction.Input)]
			ClientAddress,

			[Variable(Direction.Input)]
			State
		}

		#endregion Variables enumeration for SQL parameter mapping..

		#region Input structure..

		/// <summary>
		/// Each field is linked to its parameter through the cast Variables value in its
		/// InputMapping, not through its position in the struct.
		/// </summary>
		public struct Input
		{
			// Global parameters
			[InputMapping((int)Variables.AuditStoreId)]
			public int AuditStoreId;

			[InputMapping((int)Variables.AuditStoreDatabaseId)]
			public int AuditStoreDatabaseId;


			// Command-specific parameters 
			[InputMapping((int)Variables.SessionId)]
			public Guid SessionId;

			[InputMapping((int)Variables.Zone)]
			public Guid Zone;

			[InputMapping((int)Variables.MachineName)]
			public string MachineName;

			[InputMapping((int)Variables.MachineAddress)]
			public long MachineAddress;

			[InputMapping((int)Variables.MachinePrincipal)]
			public string MachinePrincipal;

			[InputMapping((int)Variables.AgentSid)]
			public byte[] AgentSid;

			[InputMapping((int)Variables.StartTime)]
			public DateTime StartTime;

			[InputMapping((int)Variables.UserName)]
			public string UserName;

			[InputMapping((int)Variables.UnixName)]
			public string UnixName;

			[InputMapping((int)Variables.DisplayName)]
			public string DisplayName;

			[InputMapping((int)Variables.IsAdUser)]
			public bool IsAdUser;

			[InputMapping((int)Variables.AdUserSid)]
			public byte[] AdUserSid;

			[InputMapping((int)Variables.Tty)]
			public string Tty;

			[InputMapping((int)Variables.ClientName)]
			public string ClientName;

			[InputMapping((int)Variables.ClientAddress)]
			public long ClientAddress;

			[InputMapping((int)Variables.State)]
			public SessionState State;

			/// <summary>
			/// Copies each argument into the field of the same name with no checks, so null strings
			/// or null SID arrays stay null.
			/// </summary>
			public Input(int auditStoreId, int auditStoreDatabaseId, Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, byte[] agentSid, DateTime startTime, string userName,
				string unixName, string displayName, bool isAdUser, byte[] adUserSid, string tty, string clientName, long clientAddress, SessionState state)
			{
				this.AuditStoreId = auditStoreId;
				this.AuditStoreDatabaseId = auditStoreDatabaseId;
				this.SessionId = sessionId;
				this.Zone = zone;
				this.MachineName = machineName;
				this.MachineAddress = machineAddress;
				this.MachinePrincipal = machinePrincipal;
				this.AgentSid = agentSid;
				this.StartTime = startTime;
				this.UserName = userName;
				this.UnixName = unixName;
				this.DisplayName = displayName;
				this.IsAdUser = isAdUser;
				this.AdUserSid = adUserSid;
				this.Tty = tty;
				this.ClientName = clientName;
				this.ClientAddress = clientAddress;
				this.State = state;
			}
		}

		#endregion Input structure..

		/// <summary>
		/// The order is the version check, then the two rights checks, then one call to the target
		/// database. auditStoreId and auditStoreDatabaseId serve only for authorising and for
		/// choosing the connection; neither is forwarded as a command parameter.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion,
			int auditStoreId, int auditStoreDatabaseId, Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, [SqlFacet(IsFixedLength = true, MaxSize = 85)] byte[] agentSid, SqlDateTime startTime,
			string userName, string unixName, string displayName, bool isAdUser, [SqlFacet(IsFixedLength = true, MaxSize = 85)] byte[] adUserSid, string tty, string clientName, long clientAddress, short state)
		{
			// The version check comes before the rights checks and before any connection is
			// opened.
			CheckVersion(clientVersion);

			// Rights are checked against auditStoreId and against the store that
			// auditStoreDatabaseId, which chooses the connection, belongs to.
			if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to execute UnixSessionAdd stored procedure.");
			}

			try
			{
				// The connection string comes from GetAuditStoreDatabaseConnectionString, so the
				// session is written to whichever database auditStoreDatabaseId names. Both using
				// blocks dispose the command and the connection even when a call throws.
				using (SqlConnection conn = new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
				{
					conn.Open();

					// The inner procedure shares this procedure's name but runs in the audit store
					// database reached over conn.
					using (SqlCommand cmd = CreateCommand(conn, "UnixSessionAdd", true))
					{
						// startTime.Value throws SqlNullValueException when a NULL start time is
						// passed, and that type is not a SqlException, so the catch below does not
						// handle it. state arrives as a short and is cast to SessionState; C# does
						// not limit the cast to declared members, so any short value is forwarded.
						// EndTime is always DBNull and IsHeadRecord always false, so a session
						// added here has no end time.
						cmd.Parameters.AddRange(new[]
						{
							InputParameter("@SessionId", typeof(Guid), sessionId),
							InputParameter("@Zone", typeof(Guid), zone),
							InputParameter("@MachineName", typeof(string), machineName),
							InputParameter("@MachineAddress", typeof(long), machineAddress),
							InputParameter("@MachinePrincipal", typeof(string), machinePrincipal),
							InputParameter("@AgentSid", typeof(byte[]), agentSid),
							InputParameter("@StartTime", typeof(DateTime), startTime.Value),
							InputParameter("@UserName", typeof(string), userName),
							InputParameter("@UnixName", typeof(string), unixName),
							InputParameter("@DisplayName", typeof(string), displayName),
							InputParameter("@IsAdUser", typeof(bool), isAdUser),
							InputParameter("@AdUserSid", typeof(byte[]), adUserSid),
							InputParameter("@Tty", typeof(string), tty),
							InputParameter("@ClientName", typeof(string), clientName),
							InputParameter("@ClientAddress", typeof(long), clientAddress),
							InputParameter("@State", typeof(SessionState), (SessionState)state),
							InputParameter("@EndTime", typeof(DateTime), DBNull.Value),
							InputParameter("@IsHeadRecord", typeof(bool), false)
						});

						// No rows or output values are read back; the call counts as done when it
						// returns without an exception.
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (SqlException ex)
			{
				// Only SqlException from opening or executing is routed through RaiseError; any
				// other exception type propagates unchanged.
				RaiseError(ex);
			}
		}
	}

	#endregion UnixSessionAdd Stored Procedure..
}
