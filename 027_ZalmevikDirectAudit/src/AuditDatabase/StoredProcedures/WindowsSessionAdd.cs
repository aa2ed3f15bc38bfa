/*
 * Inserts one row describing a Windows audit session into the Session table, after the caller's
 * client version has been checked. A thumbprint hash is computed from the session's identifying
 * fields plus the numeric Windows session type, then stored with them. The session type and an
 * IsDuplicated value of 0 are fixed in the SQL text, while every caller-supplied value travels as
 * a command parameter. Input and Variables list the procedure's parameters other than
 * clientVersion, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures 
{
    /// <summary>
    /// Add windows session.
    /// </summary>
    public class WindowsSessionAdd: AuditDatabaseStoredProcedure<WindowsSessionAdd, WindowsSessionAdd.Input, WindowsSessionAdd.Output, WindowsSessionAdd.Variables>
    {
        /// <summary>
        /// ExecuteAs and ExecuteBy are set only in this attribute; the method body performs no
        /// caller check of its own.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            Guid zone, 
            string machineName, 
            Int64 machineAddress,
            string machinePrincipal,
            [SqlFacet(IsFixedLength = true, MaxSize = 85)]
            byte[] agentSid,
            SqlDateTime startTime,
            Int64 timeStampOffset,
            string userName,
            string unixName,
            string displayName,
            Boolean isAdUser,
            [SqlFacet(IsFixedLength = true, MaxSize = 85)]
            byte[] adUserSid,
            string tty,
            string clientName,
            Int64 clientAddress,
            Int16 state,
            [SqlFacet(IsNullable = true)]
            SqlDateTime endTime,
            bool isHeadRecord)
        {
            // This runs before anything else, so if it throws, nothing is hashed or inserted.
            CheckVersion(clientVersion);
            // The hash covers the identifying fields but not agentSid, state, endTime or
            // isHeadRecord, so two records that differ only in those values get the same
            // thumbprint. The last argument is the enum formatted with "D", which gives its
            // decimal number rather than its name, and the same string is formatted into the SQL
            // below.
            string thumbprint = SqlInstance.Current.ComputeHash(
                sessionId,
                zone,
                machineName,
                machineAddress,
                machinePrincipal,
                startTime,
                timeStampOffset,
                userName,
                unixName,
                displayName,
                isAdUser,                           
                adUserSid, 
                tty,                          
                clientName,
                clientAddress,
                ((SessionType)SessionType.Windows).ToString("D"));

            // The column list and the VALUES list both hold 22 entries and are matched by
            // position, so a column added or moved in one list must be mirrored in the other. Only
            // the table name and the session type number are formatted into the text, and
            // IsDuplicated is always inserted as 0.
            string query =
            String.Format(
@" INSERT INTO
 {0} 
 (
   {0}.[SessionId]
,  {0}.[Zone]
,  {0}.[MachineName]
,  {0}.[MachineAddress]
,  {0}.[MachinePrincipal]
,  {0}.[AgentSid]
,  {0}.[StartTime]
,  {0}.[TimeStampOffset]
,  {0}.[UserName]
,  {0}.[UnixName]
,  {0}.[DisplayName]
,  {0}.[IsAdUser]
,  {0}.[AdUserSid]
,  {0}.[Tty]
,  {0}.[ClientName]
,  {0}.[ClientAddress]
,  {0}.[State]
,  {0}.[EndTime]
,  {0}.[IsHeadRecord]
,  {0}.[SessionType]
, {0}.[Thumbprint]
, {0}.[IsDuplicated] 
) VALUES (
   @SessionId
,  @Zone
,  @MachineName
,  @MachineAddress
,  @MachinePrincipal
,  @AgentSid
,  @StartTime
,  @TimeStampOffset
,  @UserName
,  @UnixName
,  @DisplayName
,  @IsAdUser
,  @AdUserSid
,  @Tty
,  @ClientName
,  @ClientAddress
,  @State
,  @EndTime
,  @IsHeadRecord
, {1}
, @Thumbprint
, 0
); ",
                    "[Session]",
                    ((SessionType)SessionType.Windows).ToString("D"));

            using (SqlCommand command = CreateCommand(query))
            {
                // startTime.Value throws if startTime is SQL NULL, while endTime is checked with
                // IsNull first and passed as a null DateTime?, so the end time is the only date
                // that may be missing. The cast to SessionState accepts any Int16 value. The
                // chained DefineReferenceTableColumn calls pair seven string Variables entries
                // with the numbers 255, 511, 50 and 128; the SID and numeric parameters are not in
                // the chain.
                command.Parameters.AddRange(new SqlParameter[]{
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@Zone", typeof(Guid), zone),
                    InputParameter("@MachineName", typeof(string), machineName),
                    InputParameter("@MachineAddress", typeof(Int64), machineAddress),
                    InputParameter("@MachinePrincipal", typeof(string), machinePrincipal),
                    InputParameter("@AgentSid", typeof(byte[]), agentSid),
                    InputParameter("@StartTime", typeof(DateTime), startTime.Value),
                    InputParameter("@TimeStampOffset", typeof(Int64), timeStampOffset),
                    InputParameter("@UserName", typeof(string), userName),
                    InputParameter("@UnixName", typeof(string), unixName),
                    InputParameter("@DisplayName", typeof(string), displayName),
                    InputParameter("@IsAdUser", typeof(bool), isAdUser),
                    InputParameter("@AdUserSid", typeof(byte[]), adUserSid),
                    InputParameter("@Tty", typeof(string), tty),
                    InputParameter("@ClientName", typeof(string), clientName),
                    InputParameter("@ClientAddress", typeof(Int64), clientAddress),
                    InputParameter("@State", typeof(SessionState), (SessionState)state),
                    InputParameter("@EndTime", typeof(DateTime?), endTime.IsNull ? (DateTime?)null : endTime.Value),
                    InputParameter("@IsHeadRecord", typeof(bool), isHeadRecord),
                    InputParameter("@Thumbprint", typeof(string), thumbprint)
                }.DefineReferenceTableColumn(Variables.MachineName, 255).DefineReferenceTableColumn(Variables.MachinePrincipal, 255)
                .DefineReferenceTableColumn(Variables.UserName, 511).DefineReferenceTableColumn(Variables.UnixName, 50)
                .DefineReferenceTableColumn(Variables.DisplayName, 255).DefineReferenceTableColumn(Variables.Tty, 128)
                .DefineReferenceTableColumn(Variables.ClientName, 255));

                // ExecuteAndSend runs the insert and sends its outcome through the SQL CLR pipe to
                // the calling client, rather than returning a value to this method.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Typed mirror of the procedure's parameters after clientVersion, numbered N00 to N18 in
        /// the same order. It uses DateTime, DateTime? and SessionState where the procedure takes
        /// SqlDateTime and Int16.
        /// </summary>
        public struct Input
        {
            [InputMapping(InputNumber.N00)]
            public Guid SessionId;
            [InputMapping(InputNumber.N01)]
            public Guid Zone;
            [InputMapping(InputNumber.N02)]
            public string MachineName;
            [InputMapping(InputNumber.N03)]
            public Int64 MachineAddress;
            [InputMapping(InputNumber.N04)]
            public string MachinePrincipal;
            [InputMapping(InputNumber.N05)]
            public byte[] AgentSid;
            [InputMapping(InputNumber.N06)]
            public DateTime StartTime;
            [InputMapping(InputNumber.N07)]
            public Int64 TimeStampOffset;
            [InputMapping(InputNumber.N08)]
            public string UserName;
            [InputMapping(InputNumber.N09)]
            public string UnixName;
            [InputMapping(InputNumber.N10)]
            public string DisplayName;
            [InputMapping(InputNumber.N11)]
            public Boolean IsAdUser;
            [InputMapping(InputNumber.N12)]
            public byte[] AdUserSid;
            [InputMapping(InputNumber.N13)]
            public string Tty;
            [InputMapping(InputNumber.N14)]
            public string ClientName;
            [InputMapping(InputNumber.N15)]
            public Int64 ClientAddress;
            [InputMapping(InputNumber.N16)]
            public SessionState State;
            [InputMapping(InputNumber.N17)]
            public DateTime? EndTime;
            [InputMapping(InputNumber.N18)]
            public bool IsHeadRecord;

            /// <summary>
            /// Copies each argument into the field of the same name. Every field is assigned here
            /// because a struct constructor has to initialise all fields before it returns.
            /// </summary>
            public Input(Guid sessionId,
                Guid zone,
                string machineName,
                Int64 machineAddress,
                string machinePrincipal,
                byte[] agentSid,
                DateTime startTime,
                Int64 timeStampOffset,
                string userName,
                string unixName,
                string displayName,
                Boolean isAdUser,
                byte[] adUserSid,
                string tty,
                string clientName,
                Int64 clientAddress,
                SessionState state,
                DateTime? endTime,
                bool isHeadRecord)
            {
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
                this.EndTime = endTime;
                this.IsHeadRecord = isHeadRecord;
            }
        }

        /// <summary>
        /// There is one Input-direction entry per Input field, in the same order. The MachineName,
        /// MachinePrincipal, UserName, UnixName, DisplayName, Tty and ClientName entries are the
        /// ones passed to DefineReferenceTableColumn above.
        /// </summary>
        public enum Variables
        {
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SessionId,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Zone,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            MachineName,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            MachineAddress,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            MachinePrincipal,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AgentSid,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            StartTime,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            TimeStampOffset,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            UserName,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            UnixName,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            DisplayName,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            IsAdUser,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AdUserSid,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Tty,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            ClientName,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            ClientAddress,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            State,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            EndTime,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            IsHeadRecord
        }
    }
}
