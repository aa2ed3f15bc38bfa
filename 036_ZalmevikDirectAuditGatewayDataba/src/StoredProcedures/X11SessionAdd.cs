/*
 * Defines a SQL CLR stored procedure that records a new X11 session in an audit store database. It
 * takes the same path as UnixSessionAdd: a version check, two rights checks, a connection to the
 * database picked by auditStoreDatabaseId and one call to that database's X11SessionAdd procedure.
 * The difference is an extra TimeStampOffset value, carried as a long next to StartTime. Variables
 * numbers the parameters, Input ties its fields to those numbers, and the empty Output struct
 * reflects that the call returns nothing.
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
	#region X11SessionAdd Stored Procedure..

	public class X11SessionAdd : GatewayStoredProcedure<X11SessionAdd, X11SessionAdd.Input, X11SessionAdd.Output, X11SessionAdd.Variables>
	{
		#region Variables enumeration for SQL parameter mapping..

		/// <summary>
		/// Members after the two explicit ones are numbered by position. TimeStampOffset takes 9,
		/// which pushes UserName to 10 and State to 18, one higher than in UnixSessionAdd's
		/// enumeration, so numbers cannot be shared between the two procedures.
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
			TimeStampOffset,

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
		/// Fields link to parameters by the Variables value in each InputMapping, so
		/// TimeStampOffset's mapping follows any renumbering of the enumeration.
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

			[InputMapping((int)Variables.TimeStampOffset)]
			public long TimeStampOffset;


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
			/// timeStampOffset sits between startTime and userName, so an argument list written for
			/// UnixSessionAdd.Input does not fit this constructor. Every argument is copied as
			/// given, without validation.
			/// </summary>
			public Input(int auditStoreId, int auditStoreDatabaseId, Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, byte[] agentSid, DateTime startTime, long timeStampOffset, string userName,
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
				this.TimeStampOffset = timeStampOffset;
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
		/// Executes as LocalSystem, so CanManageAuditStore and CanManageAuditStoreDatabase are the
		/// only authorisation applied before writing.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion,
			int auditStoreId, int auditStoreDatabaseId, Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, [SqlFacet(IsFixedLength = true, MaxSize = 85)] byte[] agentSid, SqlDateTime startTime, long timeStampOffset,
			string userName, string unixName, string displayName, bool isAdUser, [SqlFacet(IsFixedLength = true, MaxSize = 85)] byte[] adUserSid, string tty, string clientName, long clientAddress, short state)
		{
			// The version is checked before the rights and before the connection is opened.
			CheckVersion(clientVersion);

			// Permission is evaluated for auditStoreId and for auditStoreDatabaseId, which
			// chooses the target database.
			if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
			{
				RaiseUnauthorizedException("You do not have permission to execute X11SessionAdd stored procedure.");
			}

			try
			{
				// The target database comes from auditStoreDatabaseId alone; auditStoreId is used
				// only in the rights check and is not forwarded.
				using (SqlConnection conn = new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
				{
					conn.Open();

					// Calls the X11SessionAdd procedure inside the audit store database over this
					// connection.
					using (SqlCommand cmd = CreateCommand(conn, "X11SessionAdd", true))
					{
						// TimeStampOffset is passed straight through as a long with no conversion.
						// As in UnixSessionAdd, a NULL startTime makes Value throw
						// SqlNullValueException, which the SqlException handler does not catch.
						// state is cast to SessionState with no range check. EndTime is DBNull and
						// IsHeadRecord is false for every new session.
						cmd.Parameters.AddRange(new[]
						{
							InputParameter("@SessionId", typeof(Guid), sessionId),
							InputParameter("@Zone", typeof(Guid), zone),
							InputParameter("@MachineName", typeof(string), machineName),
							InputParameter("@MachineAddress", typeof(long), machineAddress),
							InputParameter("@MachinePrincipal", typeof(string), machinePrincipal),
							InputParameter("@AgentSid", typeof(byte[]), agentSid),
							InputParameter("@StartTime", typeof(DateTime), startTime.Value),
							InputParameter("@TimeStampOffset", typeof(long), timeStampOffset),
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

						// Nothing is read back from the call, matching the empty Output struct.
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (SqlException ex)
			{
				// Only SQL errors from opening or executing are passed to RaiseError; other
				// exception types propagate.
				RaiseError(ex);
			}
		}
	    /// <summary>
	    /// Empty because the procedure returns no values, while the base class still takes an
	    /// Output type argument.
	    /// </summary>
	    public struct Output { }
	}

	#endregion X11SessionAdd Stored Procedure..
}
