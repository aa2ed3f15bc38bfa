/*
 * Records the start of a Unix session in an audit store database through a SQL CLR stored
 * procedure. It checks the caller's client version and management rights, opens a connection to
 * the database chosen by auditStoreDatabaseId, and runs that database's UnixSessionAdd procedure
 * with the session fields. The call goes through ExecuteNonQuery, so no result set or output value
 * is read back, and SQL errors are passed to RaiseError. The nested Input struct and Variables
 * enum describe the same inputs a second way and are given, with Output, as type arguments to
 * GatewayStoredProcedure.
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
    /// UnixSessionAdd
    /// </summary>
    public partial class UnixSessionAdd : GatewayStoredProcedure<UnixSessionAdd, UnixSessionAdd.Input, UnixSessionAdd.Output, UnixSessionAdd.Variables>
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
            // clientVersion is used only by this check and is never forwarded to the target
            // procedure.
            CheckVersion(clientVersion);
            // Because || short-circuits, CanManageAuditStoreDatabase is evaluated only when
            // CanManageAuditStore returns true. The caller must pass both checks, and failing
            // either one leads to RaiseUnauthorizedException.
            if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute UnixSessionAdd stored procedure.");
            }

            // Only SqlException is caught. Any other exception propagates to the caller unchanged,
            // such as the SqlNullValueException that startTime.Value raises when startTime is SQL
            // NULL.
            try
            {
                // The connection string is looked up from auditStoreDatabaseId, not auditStoreId.
                // The permission check above covers both ids.
                using (SqlConnection connection = new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
                {
                    // The two using blocks dispose the command and the connection on normal exit
                    // and on exceptions, so a failing ExecuteNonQuery still releases the
                    // connection.
                    connection.Open();
                    // The procedure run in the audit store database has the same name as this
                    // gateway procedure.
                    using (SqlCommand command = CreateCommand(connection, "UnixSessionAdd", true))
                    {
                        // The short state is cast to SessionState without a range check, so any
                        // short value passes, for example 99 becomes (SessionState)99. The last
                        // two values do not come from the caller: @EndTime is always DBNull, so
                        // the session is written with no end time, and @IsHeadRecord is always
                        // false.
                        command.Parameters.AddRange(new SqlParameter[]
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
                                InputParameter("@IsHeadRecord", typeof(bool), false),
                            });
                        // The affected-row count returned by ExecuteNonQuery is discarded, so a
                        // call that changes no rows still completes normally.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only database errors from opening the connection, building the command or
                // executing it reach this handler. Permission failures are reported earlier
                // through RaiseUnauthorizedException.
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Holds the procedure's inputs without clientVersion, in typed form. StartTime is a plain
        /// DateTime rather than SqlDateTime, and State is already a SessionState rather than a
        /// short.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Each InputMapping receives the int value of the Variables member with the matching
            /// name, which links the field to that enum slot. The enum values are implicit, so
            /// reordering Variables changes these numbers, but each field still points at its own
            /// member.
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
            /// Copies each of the 18 parameters into the field of the same name with no validation,
            /// so null strings or byte arrays are stored as given.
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
        /// The members take implicit values in declaration order, from 0 for AuditStoreId through
        /// 17 for State. Every member is marked Direction.Input, and none is an output.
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
