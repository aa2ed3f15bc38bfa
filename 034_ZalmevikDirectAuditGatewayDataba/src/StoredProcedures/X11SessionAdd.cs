/*
 * Records the start of an X11 session in an audit store database through a SQL CLR stored
 * procedure. It follows the same steps as UnixSessionAdd and adds a timeStampOffset value that is
 * passed through unchanged. The procedure checks the client version and the caller's rights on
 * both the audit store and its database, then connects to the database chosen by
 * auditStoreDatabaseId. It runs that database's X11SessionAdd procedure with ExecuteNonQuery and
 * hands any SqlException to RaiseError. Input and Variables mirror the inputs and are passed, with
 * Output, as type arguments to GatewayStoredProcedure.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// X11SessionAdd
    /// </summary>
    public partial class X11SessionAdd : GatewayStoredProcedure<X11SessionAdd, X11SessionAdd.Input, X11SessionAdd.Output, X11SessionAdd.Variables>
    {
        /// <summary>
        /// The start point defined for SQL Server CLR Stored Procedure.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,

            int auditStoreId,
            int auditStoreDatabaseId,
            Guid sessionId,
            Guid zone,
            string machineName,
            long machineAddress,
            string machinePrincipal,
            [SqlFacet(IsFixedLength = true, MaxSize = 85)]
            byte[] agentSid,
            SqlDateTime startTime,
            long timeStampOffset,
            string userName,
            string unixName,
            string displayName,
            bool isAdUser,
            [SqlFacet(IsFixedLength = true, MaxSize = 85)]
            byte[] adUserSid,
            string tty,
            string clientName,
            long clientAddress,
            short state)
        {
            // clientVersion is consumed here only; it does not appear among the parameters sent to
            // the target procedure.
            CheckVersion(clientVersion);
            // The || short-circuits, so the database check runs only after the audit store check
            // succeeds. A caller lacking either right reaches RaiseUnauthorizedException.
            if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
            {
                RaiseUnauthorizedException("You do not have permission to execute X11SessionAdd stored procedure.");
            }

            // The handler below catches SqlException alone. Other failures propagate as they are,
            // for example the SqlNullValueException thrown by startTime.Value when startTime is
            // SQL NULL.
            try
            {
                // The target database comes from auditStoreDatabaseId; permission was checked
                // against both ids.
                using (SqlConnection connection = new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
                {
                    // The using statements dispose the command and the connection even when
                    // opening or executing throws.
                    connection.Open();
                    // The procedure run in the audit store database carries the same name,
                    // X11SessionAdd.
                    using (SqlCommand command = CreateCommand(connection, "X11SessionAdd", true))
                    {
                        // timeStampOffset is sent as a long with no conversion or range check. The
                        // short state is cast to SessionState, and the cast accepts values that
                        // SessionState does not define. @EndTime is always DBNull and
                        // @IsHeadRecord is always false, so the caller cannot set either of them.
                        command.Parameters.AddRange(new SqlParameter[]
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
                                InputParameter("@IsHeadRecord", typeof(bool), false),
                            });
                        // The row count returned here is ignored, so the method reports nothing
                        // about whether a row was written.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SQL errors raised while connecting, building the command or executing it
                // arrive here. Unauthorized callers are handled before the try block.
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Mirrors the procedure's inputs without clientVersion, using DateTime for StartTime and
        /// SessionState for State in place of the SQL-facing SqlDateTime and short.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Every field carries an InputMapping built from the int value of the Variables member
            /// with the same name.
            /// </summary>
            [InputMapping((int)Variables.AuditStoreId)]
            public int AuditStoreId;
            [InputMapping((int)Variables.AuditStoreDatabaseId)]
            public int AuditStoreDatabaseId;
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.Zone)]
            public Guid Zone;
            [InputMapping((int)Variables.MachineName)]
            public String MachineName;
            [InputMapping((int)Variables.MachineAddress)]
            public long MachineAddress;
            [InputMapping((int)Variables.MachinePrincipal)]
            public String MachinePrincipal;
            [InputMapping((int)Variables.AgentSid)]
            public byte[] AgentSid;
            [InputMapping((int)Variables.StartTime)]
            public DateTime StartTime;
            /// <summary>
            /// TimeStampOffset sits right after StartTime, both here and in Variables. This order
            /// shifts every later member's implicit enum value by one compared with UnixSessionAdd.
            /// </summary>
            [InputMapping((int)Variables.TimeStampOffset)]
            public long TimeStampOffset;
            [InputMapping((int)Variables.UserName)]
            public String UserName;
            [InputMapping((int)Variables.UnixName)]
            public String UnixName;
            [InputMapping((int)Variables.DisplayName)]
            public String DisplayName;
            [InputMapping((int)Variables.IsAdUser)]
            public bool IsAdUser;
            [InputMapping((int)Variables.AdUserSid)]
            public byte[] AdUserSid;
            [InputMapping((int)Variables.Tty)]
            public String Tty;
            [InputMapping((int)Variables.ClientName)]
            public String ClientName;
            [InputMapping((int)Variables.ClientAddress)]
            public long ClientAddress;
            [InputMapping((int)Variables.State)]
            public SessionState State;

            /// <summary>
            /// Assigns all 19 fields from the parameter of the same name without checking any of
            /// them, so nulls and out-of-range values are kept as given.
            /// </summary>
            public Input(
                int auditStoreId,
                int auditStoreDatabaseId,
                Guid sessionId,
                Guid zone,
                string machineName,
                long machineAddress,
                string machinePrincipal,
                byte[] agentSid,
                DateTime startTime,
                long timeStampOffset,
                string userName,
                string unixName,
                string displayName,
                bool isAdUser,
                byte[] adUserSid,
                string tty,
                string clientName,
                long clientAddress,
                SessionState state
                )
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

        /// <summary>
        /// The values are implicit and follow declaration order, from 0 for AuditStoreId through 9
        /// for TimeStampOffset to 18 for State. Each member is tagged Direction.Input.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            AuditStoreDatabaseId,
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
    }
}
