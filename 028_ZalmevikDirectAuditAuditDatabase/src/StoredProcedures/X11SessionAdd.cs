namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public partial class X11SessionAdd : AuditDatabaseStoredProcedure<X11SessionAdd, X11SessionAdd.Input, X11SessionAdd.Output, X11SessionAdd.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Runs as the local system account and may be called only by the "collector" role, so the
        /// agent never needs direct insert rights on the Session table.
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, [SqlFacet(IsFixedLength=true, MaxSize=0x55)] byte[] agentSid, SqlDateTime startTime, long timeStampOffset, string userName, string unixName, string displayName, bool isAdUser, [SqlFacet(IsFixedLength=true, MaxSize=0x55)] byte[] adUserSid, string tty, string clientName, long clientAddress, short state, [SqlFacet(IsNullable=true)] SqlDateTime endTime, bool isHeadRecord)
        {
            // The client version is checked before any hashing or writing, so a client that fails
            // the check leaves no partial session row behind.
            X11SessionAdd.CheckVersion(clientVersion);

            // The thumbprint covers the identifying fields and the session type, but not AgentSid,
            // State, EndTime or IsHeadRecord, so those can change later without breaking the hash.
            // The order and formatting of the arguments must match wherever the hash is recomputed
            // for checking.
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
                SessionType.X11.ToString("D"));
            // The session type is written into the SQL text as its numeric value ("D" format), and
            // the same string is also hashed above, so the stored type and the hashed type always
            // agree. IsDuplicated is always 0 when the row is created.
            string query = string.Format(" INSERT INTO  [Session]  (   [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[AgentSid] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  [Session].[UserName] ,  [Session].[UnixName] ,  [Session].[DisplayName] ,  [Session].[IsAdUser] ,  [Session].[AdUserSid] ,  [Session].[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[State] ,  [Session].[EndTime] ,  [Session].[IsHeadRecord] ,  [Session].[SessionType] , [Session].[Thumbprint] , [Session].[IsDuplicated]  ) VALUES (   @SessionId ,  @Zone ,  @MachineName ,  @MachineAddress ,  @MachinePrincipal ,  @AgentSid ,  @StartTime ,  @TimeStampOffset ,  @UserName ,  @UnixName ,  @DisplayName ,  @IsAdUser ,  @AdUserSid ,  @Tty ,  @ClientName ,  @ClientAddress ,  @State ,  @EndTime ,  @IsHeadRecord , {0} , @Thumbprint , 0 ); ", SessionType.X11.ToString("D"));
            // The command is sent through SqlContext.Pipe below, so any rows or messages it
            // produces go back to the calling client.
            using (SqlCommand c = StoredProcedure<X11SessionAdd, Input, Output, Variables>.CreateCommand(query))
            {
                #region Initialize Input Parameters
                // The parameter names must match the @ placeholders in the INSERT. StartTime is
                // read through .Value, so a null start time throws here before anything is
                // written.
                SqlParameter[] parameters =
                    new SqlParameter[]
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
                            InputParameter("@State", typeof(SessionState), (SessionState)(state)),
                            InputParameter(
                                "@EndTime",
                                typeof(DateTime?),
                                endTime.IsNull ? default(DateTime?) : endTime.Value),
                            InputParameter("@IsHeadRecord", typeof(bool), isHeadRecord),
                            InputParameter("@Thumbprint", typeof(string), thumbprint)
                        };
                #endregion
                // Each string column is tied to a reference table with a maximum length. A value
                // longer than this limit, for example a user name longer than 511 characters, is
                // governed by these definitions and not by the Session table itself.
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.MachineName, 255);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.MachinePrincipal, 255);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.UserName, 511);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.UnixName, 50);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.DisplayName, 255);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.Tty, 128);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.ClientName, 255);
                c.Parameters.AddRange(parameters);
                // A failure here, such as a duplicate SessionId, reaches the caller as a
                // SqlException. Unlike X11SessionAddData, this procedure does not wrap the call in
                // its own handler.
                SqlContext.Pipe.ExecuteAndSend(c);
            }
        }

        /// <summary>
        /// Field order follows the InputMapping indexes 0 to 18 and must stay aligned with the
        /// parameter order of StoredProcedure, leaving out clientVersion. State is typed here as
        /// the enum, while the procedure receives it as a short.
        /// </summary>
        public struct Input
        {   
            /// <summary>
            /// Parameter SessionId for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(0)] public global::System.Guid SessionId;

            /// <summary>
            /// Parameter Zone for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(1)] public global::System.Guid Zone;

            /// <summary>
            /// Parameter MachineName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(2)] public string MachineName;

            /// <summary>
            /// Parameter MachineAddress for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(3)] public long MachineAddress;

            /// <summary>
            /// Parameter MachinePrincipal for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(4)] public string MachinePrincipal;

            /// <summary>
            /// Parameter AgentSid for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(5)] public byte[] AgentSid;

            /// <summary>
            /// Parameter StartTime for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(6)] public global::System.DateTime StartTime;

            /// <summary>
            /// Parameter TimeStampOffset for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(7)] public long TimeStampOffset;

            /// <summary>
            /// Parameter UserName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(8)] public string UserName;

            /// <summary>
            /// Parameter UnixName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(9)] public string UnixName;

            /// <summary>
            /// Parameter DisplayName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(10)] public string DisplayName;

            /// <summary>
            /// Parameter IsAdUser for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(11)] public bool IsAdUser;

            /// <summary>
            /// Parameter AdUserSid for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(12)] public byte[] AdUserSid;

            /// <summary>
            /// Parameter Tty for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(13)] public string Tty;

            /// <summary>
            /// Parameter ClientName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(14)] public string ClientName;

            /// <summary>
            /// Parameter ClientAddress for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(15)] public long ClientAddress;

            /// <summary>
            /// Parameter State for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(16)] public global::Zalmevik.DirectAudit.AuditDatabase.SessionState State;

            /// <summary>
            /// Parameter EndTime for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(17)] public global::System.Nullable<global::System.DateTime> EndTime;

            /// <summary>
            /// Parameter IsHeadRecord for Stored Procedure [X11SessionAdd]
            /// </summary>
            [InputMapping(18)] public bool IsHeadRecord;

            /// <summary>
            /// EndTime may be null for a session that is still open. The thumbprint and
            /// clientVersion are not part of the input because the procedure derives or checks them
            /// itself.
            /// </summary>
            public Input(Guid sessionId, Guid zone, string machineName, long machineAddress, string machinePrincipal, byte[] agentSid, DateTime startTime, long timeStampOffset, string userName, string unixName, string displayName, bool isAdUser, byte[] adUserSid, string tty, string clientName, long clientAddress, SessionState state, Nullable<DateTime> endTime, bool isHeadRecord)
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
        /// Column definition for Stored Procedure [X11SessionAdd]
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Parameter/column SessionId for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] SessionId,

            /// <summary>
            /// Parameter/column Zone for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] Zone,

            /// <summary>
            /// Parameter/column MachineName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] MachineName,

            /// <summary>
            /// Parameter/column MachineAddress for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] MachineAddress,

            /// <summary>
            /// Parameter/column MachinePrincipal for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] MachinePrincipal,

            /// <summary>
            /// Parameter/column AgentSid for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] AgentSid,

            /// <summary>
            /// Parameter/column StartTime for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] StartTime,

            /// <summary>
            /// Parameter/column TimeStampOffset for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] TimeStampOffset,

            /// <summary>
            /// Parameter/column UserName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] UserName,

            /// <summary>
            /// Parameter/column UnixName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] UnixName,

            /// <summary>
            /// Parameter/column DisplayName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] DisplayName,

            /// <summary>
            /// Parameter/column IsAdUser for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] IsAdUser,

            /// <summary>
            /// Parameter/column AdUserSid for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] AdUserSid,

            /// <summary>
            /// Parameter/column Tty for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] Tty,

            /// <summary>
            /// Parameter/column ClientName for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] ClientName,

            /// <summary>
            /// Parameter/column ClientAddress for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] ClientAddress,

            /// <summary>
            /// Parameter/column State for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] State,

            /// <summary>
            /// Parameter/column EndTime for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] EndTime,

            /// <summary>
            /// Parameter/column IsHeadRecord for Stored Procedure [X11SessionAdd]
            /// </summary>
            [Variable(Direction.Input)] IsHeadRecord,
        }
    }
}
