/*
 * Inserts one Windows session row into the [Session] table from a CLR stored procedure declared
 * for the collector caller under the LocalSystem SID. CheckVersion runs on the client version
 * first. A thumbprint is then computed over most of the session fields plus the Windows session
 * type. The INSERT goes out through SqlContext.Pipe, and every value is passed as a parameter
 * except the session type number and the IsDuplicated flag, which are written into the SQL text.
 * The nested Variables enum and Input struct describe the same fields as type arguments of the
 * generic base class, linked by the ordinal in each InputMapping attribute.
 */
using System;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using Common.SqlClr;
    
    public partial class WindowsSessionAdd : AuditDatabaseStoredProcedure<WindowsSessionAdd, WindowsSessionAdd.Input, WindowsSessionAdd.Output, WindowsSessionAdd.Variables>
    {
        /// <summary>
        /// Holds no members, which matches Variables: every member there is marked Direction.Input.
        /// </summary>
        public struct Output { }
        /// <summary>
        /// Each member's ordinal is its position counting from SessionId = 0, and the Input fields
        /// refer to these ordinals through InputMapping, so inserting or reordering a member shifts
        /// every mapping after it.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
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
            State,
            [Variable(Direction.Input)]
            EndTime,
            [Variable(Direction.Input)]
            IsHeadRecord
        }

        /// <summary>
        /// Mirrors the stored procedure's parameters minus clientVersion, but with State already
        /// typed as SessionState and EndTime as DateTime? instead of the short and SqlDateTime the
        /// entry point receives.
        /// </summary>
        public struct Input
        {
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
            [InputMapping((int)Variables.EndTime)]
            public DateTime? EndTime;
            [InputMapping((int)Variables.IsHeadRecord)]
            public bool IsHeadRecord;

            /// <summary>
            /// Copies each argument into the field of the same name with no checks, so null strings
            /// or SID arrays pass through unchanged.
            /// </summary>
            public Input(Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal,
                         byte[] agentSid, DateTime startTime, long timeStampOffset, string userName, string unixName,
                         string displayName, bool isAdUser, byte[] adUserSid, string tty, string clientName,
                         long clientAddress, SessionState state, DateTime? endTime, bool isHeadRecord)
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

        /// <summary>
        /// agentSid and adUserSid are declared as fixed-length binary of at most 0x55 bytes, and
        /// endTime is the only parameter whose facet is marked nullable.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal,
            [SqlFacet(IsFixedLength = true, MaxSize = 0x55)] byte[] agentSid, SqlDateTime startTime, long timeStampOffset, string userName, string unixName, string displayName, bool isAdUser, [SqlFacet(IsFixedLength = true, MaxSize = 0x55)] byte[] adUserSid, string tty, string clientName,
            long clientAddress, short state, [SqlFacet(IsNullable = true)] SqlDateTime endTime, bool isHeadRecord)
        {
            // If this throws, nothing has been hashed or inserted yet, because it runs before any
            // other step.
            CheckVersion(clientVersion);

            // The thumbprint takes startTime as the SqlDateTime itself and the Windows session
            // type as a decimal string, but agentSid, state, endTime and isHeadRecord do not feed
            // into it.
            var thumbprint = SqlInstance.Current.ComputeHash(sessionId, zone, machineName, machineAddress, machinePrincipal, startTime, timeStampOffset, userName, unixName,
                            displayName, isAdUser, adUserSid, tty, clientName, clientAddress, SessionType.Windows.ToString("D"));

            // Every column is bound to a parameter except SessionType, filled from the {0}
            // placeholder, and IsDuplicated, which is always written as 0 for a new row.
            const string sqlCommandInsert = @" INSERT INTO  [Session]  (   [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[AgentSid] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  [Session].[UserName] ,  [Session].[UnixName] ,  [Session].[DisplayName] ,  [Session].[IsAdUser] ,  [Session].[AdUserSid] ,  [Session].[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[State] ,  [Session].[EndTime] ,  [Session].[IsHeadRecord] ,  [Session].[SessionType] , [Session].[Thumbprint] , [Session].[IsDuplicated]  ) VALUES (   @SessionId ,  @Zone ,  @MachineName ,  @MachineAddress ,  @MachinePrincipal ,  @AgentSid ,  @StartTime ,  @TimeStampOffset ,  @UserName ,  @UnixName ,  @DisplayName ,  @IsAdUser ,  @AdUserSid ,  @Tty ,  @ClientName ,  @ClientAddress ,  @State ,  @EndTime ,  @IsHeadRecord , {0} , @Thumbprint , 0 ); ";
            // ToString("D") renders the enum as its decimal integer, so the SQL text carries the
            // numeric SessionType value rather than the member name, the same string given to
            // ComputeHash above.
            string commandText = string.Format(sqlCommandInsert, SessionType.Windows.ToString("D"));

            // CreateCommand gets only the SQL text here, unlike the data procedures below, which
            // open a context connection themselves and pass it in.
            using (var command = CreateCommand(commandText))
            {
                // Seven DefineReferenceTableColumn calls wrap the parameter array, each pairing
                // one string column's Variables member with a number (255, 255, 511, 50, 255, 128,
                // 255 from MachineName out to ClientName). The innermost call receives the array,
                // and the outermost result goes to AddRange. State is cast from short to
                // SessionState, and EndTime becomes a null DateTime? when endTime.IsNull.
                // startTime.Value throws SqlNullValueException on a SQL NULL start time.
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(                            
                        SqlHelper.DefineReferenceTableColumn(
                            SqlHelper.DefineReferenceTableColumn(
                                SqlHelper.DefineReferenceTableColumn(
                                    SqlHelper.DefineReferenceTableColumn(
                                        SqlHelper.DefineReferenceTableColumn(
                                            SqlHelper.DefineReferenceTableColumn(
                                                new[]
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
                                        InputParameter("@EndTime", typeof(Nullable<DateTime>), endTime.IsNull ? (Nullable<DateTime>) null : endTime.Value),
                                        InputParameter("@IsHeadRecord", typeof(bool), isHeadRecord),
                                        InputParameter("@Thumbprint", typeof(string), thumbprint)
                                    },
                                Variables.MachineName,      255),
                                Variables.MachinePrincipal, 255),
                                Variables.UserName,         511),
                                Variables.UnixName,         50),
                                Variables.DisplayName,      255),
                                Variables.Tty,              128),
                                Variables.ClientName,       255));

                // ExecuteAndSend runs the insert and sends its results and messages back to the
                // calling client through SqlContext.Pipe.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
