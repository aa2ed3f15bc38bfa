/*
 * Records one Unix login session as a new row of the Session table for the collector. The
 * procedure checks the client version, builds a parameterised INSERT whose column list and VALUES
 * list correspond position by position, binds eighteen parameters converted from the SQL argument
 * types, and executes it through the context pipe. Input and Variables mirror the eighteen bound
 * values in the same order. The Variables names are what the length definitions refer to, and each
 * Input field takes its mapping index from the matching Variables member.
 */
using System;
using System.Data.SqlTypes;

using Zalmevik.DirectAudit.AuditDatabase.Tables;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{

    public class UnixSessionAdd : AuditDatabaseStoredProcedure<UnixSessionAdd, UnixSessionAdd.Input, UnixSessionAdd.Output, UnixSessionAdd.Variables>
    {
        /// <summary>
        /// agentSid and adUserSid are declared as fixed-length 85-byte binary. startTime must not
        /// be SQL NULL because its Value is read below, while endTime is the one nullable date.
        /// state arrives as a short and is cast to SessionState without a range check, so any short
        /// value is passed on.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            Guid zone,
            string machineName,
            long machineAddress,
            string machinePrincipal,
            [SqlFacet(MaxSize = 85, IsFixedLength = true)] byte[] agentSid,
            SqlDateTime startTime,
            string userName,
            string unixName,
            string displayName,
            bool isAdUser,
            [SqlFacet(MaxSize = 85, IsFixedLength = true)] byte[] adUserSid,
            string tty,
            string clientName,
            long clientAddress,
            short state,
            [SqlFacet(IsNullable = true)] SqlDateTime endTime,
            bool isHeadRecord
            )
        {
            CheckVersion(clientVersion);

				// Twenty columns are listed against twenty values: eighteen parameters plus two
				// literals, TimeStampOffset fixed at 0 and SessionType filled by String.Format.
				// Adding a column means adding its value at the same position. SessionType.Unix
				// formatted with "D" becomes the enum's underlying integer, so the column receives
				// a number, not the member name. Because the whole text passes through
				// String.Format, any literal brace added to the SQL must be doubled, or the format
				// call throws FormatException.
				string command = String.Format( "INSERT INTO "
				+ " [Session] "
				+ " ("
				+"   [Session].[SessionId]"
				+" ,  [Session].[Zone]"
				+" ,  [Session].[MachineName]"
				+" ,  [Session].[MachineAddress]"
				+" ,  [Session].[MachinePrincipal]"
				+" ,  [Session].[AgentSid]"
				+" ,  [Session].[StartTime]"
				+" ,  [Session].[TimeStampOffset]"
				+" ,  [Session].[UserName]"
				+" ,  [Session].[UnixName]"
				+" ,  [Session].[DisplayName]"
				+" ,  [Session].[IsAdUser]"
				+" ,  [Session].[AdUserSid]"
				+" ,  [Session].[Tty]"
				+" ,  [Session].[ClientName]"
				+" ,  [Session].[ClientAddress]"
				+" ,  [Session].[State]"
				+" ,  [Session].[EndTime]"
				+" ,  [Session].[IsHeadRecord]"
                + " ,  [Session].[SessionType]"
                +"   ) VALUES ("
	            +"   @SessionId"
				+" ,  @Zone"
				+" ,  @MachineName"
				+" ,  @MachineAddress"
				+" ,  @MachinePrincipal"
				+" ,  @AgentSid"
				+" ,  @StartTime"
				+" ,  0"
				+" ,  @UserName"
				+" ,  @UnixName"
				+" ,  @DisplayName"
				+" ,  @IsAdUser"
				+" ,  @AdUserSid"
				+" ,  @Tty"
				+" ,  @ClientName"
				+" ,  @ClientAddress"
				+" ,  @State"
				+" ,  @EndTime"
				+" ,  @IsHeadRecord"
                +" , {0}"
                +"  ); ", (SessionType.Unix).ToString("D"));
            // The command is disposed when the block exits, including when execution throws.
            using (var sqlCommand = StoredProcedure.CreateCommand(command))
            {
                // Parameter names must match the @ placeholders in the command text exactly.
                // startTime.Value throws SqlNullValueException when startTime is SQL NULL, whereas
                // a NULL endTime is mapped to a null DateTime?. The short state is cast to
                // SessionState here. The DefineReferenceTableColumn chain runs on the array before
                // AddRange; each call names a Variables member and a length, for example 511 for
                // UserName and 50 for UnixName.
                sqlCommand.Parameters.AddRange(new[]
                {
                    StoredProcedure.InputParameter("@SessionId", typeof (Guid), sessionId),
                    StoredProcedure.InputParameter("@Zone", typeof (Guid), zone),
                    StoredProcedure.InputParameter("@MachineName", typeof (string), machineName),
                    StoredProcedure.InputParameter("@MachineAddress", typeof (long), machineAddress),
                    StoredProcedure.InputParameter("@MachinePrincipal", typeof (string), machinePrincipal),
                    StoredProcedure.InputParameter("@AgentSid", typeof (byte[]), agentSid),
                    StoredProcedure.InputParameter("@StartTime", typeof (DateTime), startTime.Value),
                    StoredProcedure.InputParameter("@UserName", typeof (string), userName),
                    StoredProcedure.InputParameter("@UnixName", typeof (string), unixName),
                    StoredProcedure.InputParameter("@DisplayName", typeof (string), displayName),
                    StoredProcedure.InputParameter("@IsAdUser", typeof (bool), isAdUser),
                    StoredProcedure.InputParameter("@AdUserSid", typeof (byte[]), adUserSid),
                    StoredProcedure.InputParameter("@Tty", typeof (string), tty),
                    StoredProcedure.InputParameter("@ClientName", typeof (string), clientName),
                    StoredProcedure.InputParameter("@ClientAddress", typeof (long), clientAddress),
                    StoredProcedure.InputParameter("@State", typeof (SessionState), (SessionState) state),
                    StoredProcedure.InputParameter("@EndTime", typeof (DateTime?), endTime.IsNull ? (DateTime?) null : endTime.Value),
                    StoredProcedure.InputParameter("@IsHeadRecord", typeof (bool), isHeadRecord)
                }.DefineReferenceTableColumn(Variables.MachineName, 255)
                    .DefineReferenceTableColumn(Variables.MachinePrincipal, 255)
                    .DefineReferenceTableColumn(Variables.UserName, 511)
                    .DefineReferenceTableColumn(Variables.UnixName, 50)
                    .DefineReferenceTableColumn(Variables.DisplayName, 255)
                    .DefineReferenceTableColumn(Variables.Tty, 128)
                    .DefineReferenceTableColumn(Variables.ClientName, 255));
                // ExecuteAndSend runs the INSERT and sends its messages to the calling client; a
                // server-side error propagates as an exception, not as a return value.
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
            }

        }
        
        /// <summary>
        /// Carries the same eighteen values in typed form, SessionState for State and DateTime? for
        /// EndTime, instead of the short and SqlDateTime the procedure receives. Every field's
        /// InputMapping index is the ordinal of its Variables member, so the two lists stay aligned
        /// even if Variables is reordered.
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
            /// Assigns each argument to the field of the same name, with no conversion or
            /// validation.
            /// </summary>
            public Input(
                Guid sessionId,
                Guid zone,
                string machineName,
                long machineAddress,
                string machinePrincipal,
                byte[] agentSid,
                DateTime startTime,
                string userName,
                string unixName,
                string displayName,
                bool isAdUser,
                byte[] adUserSid,
                string tty,
                string clientName,
                long clientAddress,
                SessionState state,
                DateTime? endTime,
                bool isHeadRecord
                )
            {
                SessionId = sessionId;
                Zone = zone;
                MachineName = machineName;
                MachineAddress = machineAddress;
                MachinePrincipal = machinePrincipal;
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
                State = state;
                EndTime = endTime;
                IsHeadRecord = isHeadRecord;
            }
        }

        /// <summary>
        /// Declared in the same order as the procedure's parameters after clientVersion, giving
        /// SessionId ordinal 0 through IsHeadRecord ordinal 17. These ordinals are the Input
        /// mapping indexes, and the member names are what the length definitions above refer to.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] Zone,
            [Variable(Direction.Input)] MachineName,
            [Variable(Direction.Input)] MachineAddress,
            [Variable(Direction.Input)] MachinePrincipal,
            [Variable(Direction.Input)] AgentSid,
            [Variable(Direction.Input)] StartTime,
            [Variable(Direction.Input)] UserName,
            [Variable(Direction.Input)] UnixName,
            [Variable(Direction.Input)] DisplayName,
            [Variable(Direction.Input)] IsAdUser,
            [Variable(Direction.Input)] AdUserSid,
            [Variable(Direction.Input)] Tty,
            [Variable(Direction.Input)] ClientName,
            [Variable(Direction.Input)] ClientAddress,
            [Variable(Direction.Input)] State,
            [Variable(Direction.Input)] EndTime,
            [Variable(Direction.Input)] IsHeadRecord
        }
    }
}
