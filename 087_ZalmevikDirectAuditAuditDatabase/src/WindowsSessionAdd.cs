/*
 * Records the start of a Windows audit session as one row of the [Session] table, using the SQL
 * CLR context pipe to run the statement. StoredProcedure checks the caller's version first. It
 * then builds an INSERT whose nineteen value columns take @-parameters named after the Variables
 * members, while SessionType is written into the text as a literal. The parameters are created
 * with InputParameter and passed through SqlHelper.DefineReferenceTableColumn before the command
 * runs. Input carries the same nineteen values in the same order.
 */
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// The generic arguments hand the base class this type and its nested Input and Variables,
	/// whose member names and mapping indices must stay in step with the SQL text below.
	/// </summary>
	public class WindowsSessionAdd : AuditDatabaseStoredProcedure<WindowsSessionAdd, WindowsSessionAdd.Input, WindowsSessionAdd.Output, WindowsSessionAdd.Variables>
	{
		/// <summary>
		/// Holds the same nineteen values as the procedure's parameters, with InputMapping indices
		/// running from 0 for SessionId to 18 for IsHeadRecord in declaration and constructor
		/// order.
		/// </summary>
		public struct Input
		{
			[InputMapping(0)]
			public Guid SessionId;

			[InputMapping(1)]
			public Guid Zone;

			[InputMapping(2)]
			public string MachineName;

			[InputMapping(3)]
			public long MachineAddress;

			[InputMapping(4)]
			public string MachinePrincipal;

			[InputMapping(5)]
			public byte[] AgentSid;

			[InputMapping(6)]
			public DateTime StartTime;

			[InputMapping(7)]
			public long TimeStampOffset;

			[InputMapping(8)]
			public string UserName;

			[InputMapping(9)]
			public string UnixName;

			[InputMapping(10)]
			public string DisplayName;

			[InputMapping(11)]
			public bool IsAdUser;

			[InputMapping(12)]
			public byte[] AdUserSid;

			[InputMapping(13)]
			public string Tty;

			[InputMapping(14)]
			public string ClientName;

			[InputMapping(15)]
			public long ClientAddress;

			/// <summary>
			/// Typed as SessionState here, while the procedure receives a short and casts it.
			/// </summary>
			[InputMapping(16)]
			public SessionState State;

			/// <summary>
			/// Nullable to match endTime, the only procedure parameter marked IsNullable.
			/// </summary>
			[InputMapping(17)]
			public DateTime? EndTime;

			[InputMapping(18)]
			public bool IsHeadRecord;

			public Input(Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, byte[] agentSid,
				DateTime startTime, long timeStampOffset, string userName, string unixName, string displayName,
				bool isAdUser, byte[] adUserSid, string tty, string clientName, long clientAddress, SessionState state, DateTime? endTime, bool isHeadRecord)
			{
				SessionId = sessionId;
				Zone = zone;
				MachineName = machineName;
				MachineAddress = machineAddress;
				MachinePrincipal = machinePrincipal;
				AgentSid = agentSid;
				StartTime = startTime;
				TimeStampOffset = timeStampOffset;
				UserName = userName;
				UnixName = unixName;
				DisplayName = displayName;
				IsAdUser = isAdUser;
				AdUserSid = adUserSid;
				Tty = tty;
				ClientName = clientName;
				ClientAddress = clientAddress;
				State = state;
				EndTime = endTime;
				IsHeadRecord = isHeadRecord;
			}
		}

		public enum Variables
		{
			[Variable(Direction.Declare)]
			SessionId,

			[Variable(Direction.Declare)]
			Zone,

			[Variable(Direction.Declare)]
			MachineName,

			[Variable(Direction.Declare)]
			MachineAddress,

			[Variable(Direction.Declare)]
			MachinePrincipal,

			[Variable(Direction.Declare)]
			AgentSid,

			[Variable(Direction.Declare)]
			StartTime,

			[Variable(Direction.Declare)]
			TimeStampOffset,

			[Variable(Direction.Declare)]
			UserName,

			[Variable(Direction.Declare)]
			UnixName,

			[Variable(Direction.Declare)]
			DisplayName,

			[Variable(Direction.Declare)]
			IsAdUser,

			[Variable(Direction.Declare)]
			AdUserSid,

			[Variable(Direction.Declare)]
			Tty,

			[Variable(Direction.Declare)]
			ClientName,

			[Variable(Direction.Declare)]
			ClientAddress,

			[Variable(Direction.Declare)]
			State,

			[Variable(Direction.Declare)]
			EndTime,

			[Variable(Direction.Declare)]
			IsHeadRecord
		}

		/// <summary>
		/// The SqlFacet attributes declare agentSid and adUserSid as fixed-length binary of 85
		/// bytes. clientVersion is only checked and never inserted.
		/// </summary>
		[StoredProcedure(ExecuteBy = "collector", ExecuteAs = WellKnownSidType.LocalSystemSid)]
		public static void StoredProcedure(
			 string clientVersion

			 , Guid sessionId
			 , Guid zone
			 , string machineName
			 , long machineAddress
			 , string machinePrincipal
			 , [SqlFacet(MaxSize = 85, IsFixedLength = true)]
			   byte[] agentSid
			 , SqlDateTime startTime
			 , long timeStampOffset
			 , string userName
			 , string unixName
			 , string displayName
			 , bool isAdUser
			 , [SqlFacet(MaxSize = 85, IsFixedLength = true)]
			   byte[] adUserSid
			 , string tty
			 , string clientName
			 , long clientAddress
			 , short state
			 , [SqlFacet(IsNullable = true)]
			   SqlDateTime endTime
			 , bool isHeadRecord
		)
		{
			// Called before any command is built or run.
			CheckVersion(clientVersion);
			// SessionType has no parameter: ToString("D") formats the enum as its decimal value
			// rather than its member name, and string.Format places it in {0}, so every row gets
			// the Windows type. The twenty column names and twenty values must stay in the same
			// order.
			string query = string.Format(
				" INSERT INTO  [Session]  (" +
				"   [Session].[SessionId]" +
				" ,  [Session].[Zone]" +
				" ,  [Session].[MachineName]" +
				" ,  [Session].[MachineAddress]" +
				" ,  [Session].[MachinePrincipal]" +
				" ,  [Session].[AgentSid]" +
				" ,  [Session].[StartTime]" +
				" ,  [Session].[TimeStampOffset]" +
				" ,  [Session].[UserName]" +
				" ,  [Session].[UnixName]" +
				" ,  [Session].[DisplayName]" +
				" ,  [Session].[IsAdUser]" +
				" ,  [Session].[AdUserSid]" +
				" ,  [Session].[Tty]" +
				" ,  [Session].[ClientName]" +
				" ,  [Session].[ClientAddress]" +
				" ,  [Session].[State]" +
				" ,  [Session].[EndTime]" +
				" ,  [Session].[IsHeadRecord]" +
				" ,  [Session].[SessionType]" +
				"   ) VALUES (" +
				"   @SessionId" +
				" ,  @Zone" +
				" ,  @MachineName" +
				" ,  @MachineAddress" +
				" ,  @MachinePrincipal" +
				" ,  @AgentSid" +
				" ,  @StartTime" +
				" ,  @TimeStampOffset" +
				" ,  @UserName" +
				" ,  @UnixName" +
				" ,  @DisplayName" +
				" ,  @IsAdUser" +
				" ,  @AdUserSid" +
				" ,  @Tty" +
				" ,  @ClientName" +
				" ,  @ClientAddress" +
				" ,  @State" +
				" ,  @EndTime" +
				" ,  @IsHeadRecord" +
				" , {0}  ); ", ((Enum)SessionType.Windows).ToString("D"));

			using (SqlCommand command = CreateCommand(query))
			{
				SqlParameterCollection sqlParameters = command.Parameters;
				// Each InputParameter takes its name from Variables and states its CLR type. state
				// is cast from short to SessionState, and a null endTime becomes a null DateTime?.
				// startTime.Value throws SqlNullValueException when startTime is null. The array
				// then passes through seven nested DefineReferenceTableColumn calls, innermost
				// first, each given one string variable and a number: MachineName 255,
				// MachinePrincipal 255, UserName 511, UnixName 50, DisplayName 255, Tty 128,
				// ClientName 255.
				sqlParameters.AddRange(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(new[]
						{
						 InputParameter("@" + Variables.SessionId, typeof(Guid), sessionId)
						 ,
						 InputParameter("@" + Variables.Zone, typeof(Guid), zone)
						 ,
						 InputParameter("@" + Variables.MachineName, typeof(string), machineName)
						 ,
						 InputParameter("@" + Variables.MachineAddress, typeof(long), machineAddress)
						 ,
						 InputParameter("@" + Variables.MachinePrincipal, typeof(string), machinePrincipal)
						 ,
						 InputParameter("@" + Variables.AgentSid, typeof(byte[]), agentSid)
						 ,
						 InputParameter("@" + Variables.StartTime, typeof(DateTime), startTime.Value)
						 ,
						 InputParameter("@" + Variables.TimeStampOffset, typeof(long), timeStampOffset)
						 ,
						 InputParameter("@" + Variables.UserName, typeof(string), userName)
						 ,
						 InputParameter("@" + Variables.UnixName, typeof(string), unixName)
						 ,
						 InputParameter("@" + Variables.DisplayName, typeof(string), displayName)
						 ,
						 InputParameter("@" + Variables.IsAdUser, typeof(bool), isAdUser)
						 ,
						 InputParameter("@" + Variables.AdUserSid, typeof(byte[]), adUserSid)
						 ,
						 InputParameter("@" + Variables.Tty, typeof(string), tty)
						 ,
						 InputParameter("@" + Variables.ClientName, typeof(string), clientName)
						 ,
						 InputParameter("@" + Variables.ClientAddress, typeof(long), clientAddress)
						 ,
						 InputParameter("@" + Variables.State, typeof(SessionState), (SessionState)state)
						 ,
						 InputParameter("@" + Variables.EndTime, typeof(DateTime?), endTime.IsNull ? null : (DateTime?)endTime.Value)
						 ,
						 InputParameter("@" + Variables.IsHeadRecord, typeof(bool), isHeadRecord)
						}, (Enum)Variables.MachineName, 255), (Enum)Variables.MachinePrincipal, 255), (Enum)Variables.UserName, 511), (Enum)Variables.UnixName, 50), (Enum)Variables.DisplayName, 255), (Enum)Variables.Tty, 128), (Enum)Variables.ClientName, 255));

				// ExecuteAndSend runs the command and returns its results and messages to the
				// calling client; nothing is caught here, so an insert error reaches the caller.
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}
	}
}
