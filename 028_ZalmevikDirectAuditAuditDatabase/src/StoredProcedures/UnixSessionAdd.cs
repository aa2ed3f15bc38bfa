/*
 * Adds one Unix session row to the Session table. After the client version check, it computes a
 * thumbprint with SqlInstance.Current.ComputeHash from the session's identifying fields. It then
 * builds an INSERT that writes SessionType into the SQL text as the numeric value of
 * SessionType.Unix, binds the other columns as parameters, and sends the result to the caller.
 * TimeStampOffset and IsDuplicated are always inserted as 0. The Input struct and the Variables
 * enum list the same 18 inputs in one order, indices 0 to 17, matching the stored procedure's
 * parameters after clientVersion.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Add a Unix session.
    /// </summary>
    public class UnixSessionAdd :
        AuditDatabaseStoredProcedure<UnixSessionAdd, UnixSessionAdd.Input, UnixSessionAdd.Output,
            UnixSessionAdd.Variables>
    {
        /// <summary>
        /// No values come back: Output is empty, and the INSERT sends no result set.
        /// </summary>
        public struct Output { }
        /// <summary>Input values.</summary>
        public struct Input
        {
            /// <summary>See <see cref="Variables.SessionId"/>.</summary>
            [InputMapping(0)] public Guid SessionId;

            /// <summary>See <see cref="Variables.Zone"/>.</summary>
            [InputMapping(1)] public Guid Zone;

            /// <summary>See <see cref="Variables.MachineName"/>.</summary>
            [InputMapping(2)] public string MachineName;

            /// <summary>See <see cref="Variables.MachineAddress"/>.</summary>
            [InputMapping(3)] public long MachineAddress;

            /// <summary>See <see cref="Variables.MachinePrincipal"/>.</summary>
            [InputMapping(4)] public string MachinePrincipal;

            /// <summary>See <see cref="Variables.AgentSid"/>.</summary>
            [InputMapping(5)] public byte[] AgentSid;

            /// <summary>See <see cref="Variables.StartTime"/>.</summary>
            [InputMapping(6)] public DateTime StartTime;

            /// <summary>See <see cref="Variables.UserName"/>.</summary>
            [InputMapping(7)] public string UserName;

            /// <summary>See <see cref="Variables.UnixName"/>.</summary>
            [InputMapping(8)] public string UnixName;

            /// <summary>See <see cref="Variables.DisplayName"/>.</summary>
            [InputMapping(9)] public string DisplayName;

            /// <summary>See <see cref="Variables.IsAdUser"/>.</summary>
            [InputMapping(10)] public bool IsAdUser;

            /// <summary>See <see cref="Variables.AdUserSid"/>.</summary>
            [InputMapping(11)] public byte[] AdUserSid;

            /// <summary>See <see cref="Variables.Tty"/>.</summary>
            [InputMapping(12)] public string Tty;

            /// <summary>See <see cref="Variables.ClientName"/>.</summary>
            [InputMapping(13)] public string ClientName;

            /// <summary>See <see cref="Variables.ClientAddress"/>.</summary>
            [InputMapping(14)] public long ClientAddress;

            /// <summary>See <see cref="Variables.State"/>.</summary>
            [InputMapping(15)] public SessionState State;

            /// <summary>See <see cref="Variables.EndTime"/>.</summary>
            [InputMapping(16)] public DateTime? EndTime;

            /// <summary>See <see cref="Variables.IsHeadRecord"/>.</summary>
            [InputMapping(17)] public bool IsHeadRecord;

            /// <summary>Constructor.</summary>
            public Input(Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal,
                byte[] agentSid, DateTime startTime, string userName, string unixName, string displayName, bool isAdUser,
                byte[] adUserSid, string tty, string clientName, long clientAddress, SessionState state, DateTime? endTime,
                bool isHeadRecord)
            {
                // Each of the 18 fields is copied from the parameter of the same name, in the same
                // order as the InputMapping indices.
                SessionId = sessionId;
                Zone = zone;
                MachineName = machineName;
                MachineAddress = machineAddress;
                MachinePrincipal = machinePrincipal;
                // Only the array reference is stored, so the caller's SID bytes are shared, not
                // copied. The stored procedure declares both SID inputs as fixed-length binary of
                // at most 85 bytes.
                AgentSid = agentSid;
                StartTime = startTime;
                UserName = userName;
                UnixName = unixName;
                DisplayName = displayName;
                IsAdUser = isAdUser;
                AdUserSid = adUserSid;
                Tty = tty;
                ClientName = clientName;
                ClientAddress = clientAddress;
                // State is held here as SessionState, while the stored procedure receives it as a
                // short and casts it.
                State = state;
                // EndTime may be null, as the stored procedure's endTime parameter may be SQL
                // NULL.
                EndTime = endTime;
                IsHeadRecord = isHeadRecord;
            }
        }

        /// <summary>Variables.</summary>
        public enum Variables
        {
            /// <summary>SessionId.</summary>
            [Variable(Direction.Input)] SessionId = 0,

            /// <summary>Zone.</summary>
            [Variable(Direction.Input)] Zone = 1,

            /// <summary>MachineName.</summary>
            [Variable(Direction.Input)] MachineName = 2,

            /// <summary>MachineAddress.</summary>
            [Variable(Direction.Input)] MachineAddress = 3,

            /// <summary>MachinePrincipal.</summary>
            [Variable(Direction.Input)] MachinePrincipal = 4,

            /// <summary>AgentSid.</summary>
            [Variable(Direction.Input)] AgentSid = 5,

            /// <summary>StartTime.</summary>
            [Variable(Direction.Input)] StartTime = 6,

            /// <summary>UserName.</summary>
            [Variable(Direction.Input)] UserName = 7,

            /// <summary>UnixName.</summary>
            [Variable(Direction.Input)] UnixName = 8,

            /// <summary>DisplayName.</summary>
            [Variable(Direction.Input)] DisplayName = 9,

            /// <summary>IsAdUser.</summary>
            [Variable(Direction.Input)] IsAdUser = 10,

            /// <summary>AdUserSid.</summary>
            [Variable(Direction.Input)] AdUserSid = 11,

            /// <summary>Tty.</summary>
            [Variable(Direction.Input)] Tty = 12,

            /// <summary>ClientName.</summary>
            [Variable(Direction.Input)] ClientName = 13,

            /// <summary>ClientAddress.</summary>
            [Variable(Direction.Input)] ClientAddress = 14,

            /// <summary>State.</summary>
            [Variable(Direction.Input)] State = 15,

            /// <summary>EndTime.</summary>
            [Variable(Direction.Input)] EndTime = 16,

            /// <summary>IsHeadRecord.</summary>
            [Variable(Direction.Input)] IsHeadRecord = 17,
        }

        /// <summary>
        /// Add a Unix session.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="zone">The zone where the session was audited.</param>
        /// <param name="machineName">The machine name.</param>
        /// <param name="machineAddress">The numeric IPv4 address of the machine.</param>
        /// <param name="machinePrincipal">
        /// The audited session stream name. For Unix sessions, this field is always empty.
        /// </param>
        /// <param name="agentSid">The identifier for the agent machine.</param>
        /// <param name="startTime">The start time of the session.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="unixName">The Unix user name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="isAdUser">Indicates user is a domain user.</param>
        /// <param name="adUserSid">The AD SID of user when the user is a domain user.</param>
        /// <param name="tty">The Unix TTY for this session.</param>
        /// <param name="clientName">The NetBIOS name of the remote client.</param>
        /// <param name="clientAddress">The numeric IPv4 address of the remote client.</param>
        /// <param name="state">The session state.</param>
        /// <param name="endTime">The end time of the session.</param>
        /// <param name="isHeadRecord">Is this a head record.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Guid zone, string machineName, long machineAddress,
            string machinePrincipal, // In unix, always empty.
            [SqlFacet(IsFixedLength = true, MaxSize = 85)]
            byte[] agentSid,
            SqlDateTime startTime, string userName, string unixName, string displayName, bool isAdUser,
            [SqlFacet(IsFixedLength = true, MaxSize = 85)]
            byte[] adUserSid,
            string tty, string clientName, long clientAddress, short state,
            [SqlFacet(IsNullable = true)]
            SqlDateTime endTime, bool isHeadRecord)
        {
            // The version check runs first, before any hashing or database work.
            CheckVersion(clientVersion);

            // The hash covers session id, zone, machine name and address, principal, start time, a
            // 0 in the offset position, user, Unix and display names, the AD flag and SID, tty,
            // client name and address, and the numeric session type. AgentSid, state, end time and
            // the head-record flag are left out, so two rows that differ only in those get the
            // same thumbprint. The 0 matches the TimeStampOffset literal in the INSERT.
            var thumbprint = SqlInstance.Current.ComputeHash(sessionId, zone, machineName, machineAddress, machinePrincipal,
                                                             startTime, 0, userName, unixName, displayName, isAdUser, adUserSid,
                                                             tty, clientName, clientAddress, SessionType.Unix.ToString("D"));

            // Format fills only {0}, with SessionType.Unix formatted by "D". That format gives an
            // enum's integer value as text, so the SQL holds a number, not the name Unix. Any
            // literal brace added to this SQL must be doubled, or Format throws a FormatException.
            // TimeStampOffset and IsDuplicated are literal 0 and take no parameter.
            var sql = string.Format(
                @"INSERT INTO " +
                "  [Session] " +
                "  ( " +
                "   [Session].[SessionId] , " +
                "  [Session].[Zone] , " +
                "  [Session].[MachineName] , " +
                "  [Session].[MachineAddress] , " +
                "  [Session].[MachinePrincipal] , " +
                "  [Session].[AgentSid] , " +
                "  [Session].[StartTime] , " +
                "  [Session].[TimeStampOffset] , " +
                "  [Session].[UserName] , " +
                "  [Session].[UnixName] , " +
                "  [Session].[DisplayName] , " +
                "  [Session].[IsAdUser] , " +
                "  [Session].[AdUserSid] , " +
                "  [Session].[Tty] , " +
                "  [Session].[ClientName] , " +
                "  [Session].[ClientAddress] , " +
                "  [Session].[State] , " +
                "  [Session].[EndTime] , " +
                "  [Session].[IsHeadRecord] , " +
                "  [Session].[SessionType] , [Session].[Thumbprint] , [Session].[IsDuplicated]  " +
                ") VALUES (  " +
                "  @SessionId ,  " +
                "  @Zone ,  " +
                "  @MachineName ,  " +
                "  @MachineAddress ,  " +
                "  @MachinePrincipal ,  " +
                "  @AgentSid ,  " +
                "  @StartTime ,  " +
                "  0 ,  " +
                "  @UserName ,  " +
                "  @UnixName ,  " +
                "  @DisplayName ,  " +
                "  @IsAdUser ,  " +
                "  @AdUserSid ,  " +
                "  @Tty ,  " +
                "  @ClientName ,  " +
                "  @ClientAddress ,  " +
                "  @State ,  " +
                "  @EndTime ,  " +
                "  @IsHeadRecord , {0} , @Thumbprint, 0  " +
                "  ); ",
            SessionType.Unix.ToString("D"));

            // The inherited CreateCommand builds the command from the text, and the using block
            // disposes it once the insert has been sent.
            using (var cmd = CreateCommand(sql))
            {
                // The array follows the Variables order, so the element at index n is the input
                // whose Variables value is n. Thumbprint, at index 18, has no Variables member.
                // The DefineReferenceTableColumn calls below name their targets by Variables
                // member, so keep this order when adding or moving a parameter. startTime.Value
                // throws a SqlNullValueException if startTime is SQL NULL, while a null endTime
                // becomes a null DateTime?. The cast (SessionState)state accepts any short,
                // including values with no named member.
                var parameters = new[]
                {
                    InputParameter("@SessionId", typeof (Guid), sessionId),
                    InputParameter("@Zone", typeof (Guid), zone),
                    InputParameter("@MachineName", typeof (String), machineName),
                    InputParameter("@MachineAddress", typeof (Int64), machineAddress),
                    InputParameter("@MachinePrincipal", typeof (String), machinePrincipal),
                    InputParameter("@AgentSid", typeof (Byte[]), agentSid),
                    InputParameter("@StartTime", typeof (DateTime), startTime.Value),
                    InputParameter("@UserName", typeof (String), userName),
                    InputParameter("@UnixName", typeof (String), unixName),
                    InputParameter("@DisplayName", typeof (String), displayName),
                    InputParameter("@IsAdUser", typeof(Boolean), isAdUser),
                    InputParameter("@AdUserSid", typeof (Byte[]), adUserSid),
                    InputParameter("@Tty", typeof (String), tty),
                    InputParameter("@ClientName", typeof (String), clientName),
                    InputParameter("@ClientAddress", typeof (Int64), clientAddress),
                    InputParameter("@State", typeof (SessionState), (SessionState)state),
                    InputParameter("@EndTime", typeof (DateTime?), endTime.IsNull ? (DateTime?)null : endTime.Value),
                    InputParameter("@IsHeadRecord", typeof(Boolean), isHeadRecord),
                    InputParameter("@Thumbprint", typeof(String), thumbprint)
                };
                // Each call takes the array, a Variables member and a length, and its result
                // replaces the array. The seven adjustments therefore stack and all reach
                // AddRange. The lengths are MachineName 255, MachinePrincipal 255, UserName 511,
                // UnixName 50, DisplayName 255, Tty 128 and ClientName 255. Only string inputs are
                // named in these calls.
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.MachineName, 255);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.MachinePrincipal, 255);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.UserName, 511);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.UnixName, 50);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.DisplayName, 255);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.Tty, 128);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.ClientName, 255);
                // Parameters are attached only after all seven calls, so the command gets the
                // final array.
                cmd.Parameters.AddRange(parameters);
                // ExecuteAndSend runs the INSERT and reports its outcome to the caller. An SQL
                // error from the insert surfaces as an exception here, and the using block still
                // disposes the command.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
