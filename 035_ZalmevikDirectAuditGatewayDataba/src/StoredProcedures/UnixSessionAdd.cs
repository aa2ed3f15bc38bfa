/*
 * Implements a SQL CLR stored procedure on the gateway database that records a new Unix session in
 * an audit store database by calling that database's own UnixSessionAdd procedure. The Input
 * struct and the Variables enum describe the same eighteen inputs, and each Input field is paired
 * with its enum member through InputMapping. The static StoredProcedure method does the work: it
 * checks the client version, checks the caller's rights over the audit store and the audit store
 * database, looks up that database's connection string, and runs one command there.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;

    public partial class UnixSessionAdd : GatewayStoredProcedure<
        UnixSessionAdd, UnixSessionAdd.Input, UnixSessionAdd.Output, UnixSessionAdd.Variables>
	{
        // ReSharper disable BuiltInTypeReferenceStyle
        // ReSharper disable InconsistentNaming

		public struct Input
        {
            /// <summary>
            /// Each field passes its Variables member's integer value to InputMapping, so this
            /// field pairs with AuditStoreId (0). The cast is a compile-time constant, so
            /// renumbering an enum member changes the value here as well.
            /// </summary>
            [InputMapping((int)Variables.AuditStoreId)]
            public Int32 AuditStoreId;

            [InputMapping((int)Variables.AuditStoreDatabaseId)]
            public Int32 AuditStoreDatabaseId;

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.Zone)]
            public Guid Zone;

            [InputMapping((int)Variables.MachineName)]
            public String MachineName;

            [InputMapping((int)Variables.MachineAddress)]
            public Int64 MachineAddress;

            [InputMapping((int)Variables.MachinePrincipal)]
            public String MachinePrincipal;

            [InputMapping((int)Variables.AgentSid)]
            public Byte[] AgentSid;

            [InputMapping((int)Variables.StartTime)]
            public DateTime StartTime;

            [InputMapping((int)Variables.UserName)]
            public String UserName;

            [InputMapping((int)Variables.UnixName)]
            public String UnixName;

            [InputMapping((int)Variables.DisplayName)]
            public String DisplayName;

            [InputMapping((int)Variables.IsAdUser)]
            public Boolean IsAdUser;

            [InputMapping((int)Variables.AdUserSid)]
            public Byte[] AdUserSid;

            [InputMapping((int)Variables.Tty)]
            public String Tty;

            [InputMapping((int)Variables.ClientName)]
            public String ClientName;

            [InputMapping((int)Variables.ClientAddress)]
            public Int64 ClientAddress;

            [InputMapping((int)Variables.State)]
            public SessionState State;

            /// <summary>
            /// A struct constructor must assign every field before it returns, so a field added to
            /// Input also needs an assignment in this constructor.
            /// </summary>
            public Input(
                Int32 auditStoreId, 
                Int32 auditStoreDatabaseId,
                Guid sessionId, 
                Guid zone, 
                String machineName, 
                Int64 machineAddress, 
                String machinePrincipal, 
                Byte[] agentSid, 
                DateTime startTime, 
                String userName, 
                String unixName, 
                String displayName, 
                Boolean isAdUser, 
                Byte[] adUserSid, 
                String tty, 
                String clientName, 
                Int64 clientAddress, 
                SessionState state)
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
        /// All eighteen members are marked Direction.Input and none as output, which matches the
        /// empty Output struct. The values run 0 to 17 in the same order as the Input fields.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId = 0,
            
            [Variable(Direction.Input)]
            AuditStoreDatabaseId = 1,
            
            [Variable(Direction.Input)]
            SessionId = 2,

            [Variable(Direction.Input)]
            Zone = 3,

            [Variable(Direction.Input)]
            MachineName = 4,

            [Variable(Direction.Input)]
            MachineAddress = 5,

            [Variable(Direction.Input)]
            MachinePrincipal = 6,

            [Variable(Direction.Input)]
            AgentSid = 7,

            [Variable(Direction.Input)]
            StartTime = 8,

            [Variable(Direction.Input)]
            UserName = 9,

            [Variable(Direction.Input)]
            UnixName = 10,

            [Variable(Direction.Input)]
            DisplayName = 11,

            [Variable(Direction.Input)]
            IsAdUser = 12,

            [Variable(Direction.Input)]
            AdUserSid = 13,

            [Variable(Direction.Input)]
            Tty = 14,

            [Variable(Direction.Input)]
            ClientName = 15,

            [Variable(Direction.Input)]
            ClientAddress = 16,

            [Variable(Direction.Input)]
            State = 17,
        }        

        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
		public static void StoredProcedure(
            String clientVersion,
            Int32 auditStoreId, 
            Int32 auditStoreDatabaseId,
            Guid sessionId, 
            Guid zone, 
            String machineName, 
            Int64 machineAddress,
            String machinePrincipal, 
            [SqlFacet(MaxSize = 85, IsFixedLength = true)] Byte[] agentSid, 
            SqlDateTime startTime, 
            String userName, 
            String unixName, 
            String displayName, 
            Boolean isAdUser, 
            [SqlFacet(MaxSize = 85, IsFixedLength = true)] Byte[] adUserSid, 
            String tty, 
            String clientName, 
            Int64 clientAddress, 
            Int16 state)
		{
            // The version check runs before the permission checks and before any connection is
            // opened.
            CheckVersion(clientVersion);

            // The caller needs both rights. Because || short-circuits, the database check is
            // skipped when the store check already fails. The auditStoreId is used only for this
            // check and is not forwarded to the target procedure.
            if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute UnixSessionAdd stored procedure.");
            }

            try
            {
                // The lookup sits inside the try, so a SqlException thrown by the lookup reaches
                // the same catch as one thrown by the command. The target database is chosen only
                // by auditStoreDatabaseId.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                // The using blocks dispose the command and the connection on normal exit and when
                // an exception is thrown.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, "UnixSessionAdd", true))
                    {
                        // Sixteen values come from the caller and two are fixed: @EndTime is
                        // always DBNull and @IsHeadRecord is always false. startTime.Value throws
                        // SqlNullValueException when the SQL argument is NULL. The Int16 state is
                        // cast straight to SessionState, and the cast does not check whether the
                        // number is a defined member, so a value such as 99 is passed through
                        // unchanged.
                        command.Parameters.AddRange(new[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@Zone", typeof(Guid), zone),
                            InputParameter("@MachineName", typeof(String), machineName),
                            InputParameter("@MachineAddress", typeof(Int64), machineAddress),
                            InputParameter("@MachinePrincipal", typeof(String), machinePrincipal),
                            InputParameter("@AgentSid", typeof(Byte[]), agentSid),
                            InputParameter("@StartTime", typeof(DateTime), startTime.Value),
                            InputParameter("@UserName", typeof(String), userName),
                            InputParameter("@UnixName", typeof(String), unixName),
                            InputParameter("@DisplayName", typeof(String), displayName),
                            InputParameter("@IsAdUser", typeof(Boolean), isAdUser),
                            InputParameter("@AdUserSid", typeof(Byte[]), adUserSid),
                            InputParameter("@Tty", typeof(String), tty),
                            InputParameter("@ClientName", typeof(String), clientName),
                            InputParameter("@ClientAddress", typeof(Int64), clientAddress),
                            InputParameter("@State", typeof(SessionState), (SessionState)state),
                            InputParameter("@EndTime", typeof(DateTime), DBNull.Value), 
                            InputParameter("@IsHeadRecord", typeof(Boolean), false), 
                        });

                        // The affected-row count is discarded. The procedure returns nothing to
                        // its caller, and no result set is read.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException sl)
            {
                // Only SqlException is handed to RaiseError. Any other exception type leaves the
                // method without passing through this catch.
                RaiseError(sl);
            }
		}

		
        // ReSharper restore BuiltInTypeReferenceStyle
        // ReSharper restore InconsistentNaming
	    public struct Output { }
	}
}
