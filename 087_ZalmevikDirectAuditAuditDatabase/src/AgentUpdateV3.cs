/*
 * A SQL CLR stored procedure, run by the collector, records one agent's status report in the Agent
 * table. It inserts a row when the agent SID is new and updates the existing row otherwise, then
 * returns the number of affected rows through the out parameter count. The client version is
 * checked first. Next the startup and update times are worked out and built into one IF NOT EXISTS
 * / INSERT / ELSE UPDATE batch, the parameters are bound, and the batch is executed. The nested
 * Input, Output and Variables types describe the same parameters to the generic base class, linked
 * by Variables ordinals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.DirectoryServices;
using System.Linq;
using System.Security.Cryptography;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;
using System.Globalization;
using System.Security.Permissions;

using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using InputMappingAttribute = Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute;
using OutputMappingAttribute = Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute;
using VariableAttribute = Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute;
using StoredProcedureAttribute = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute;
using StoredProcedureParameterAttribute = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureParameterAttribute;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The generic arguments hand the base class this type together with its parameter structs and
    /// its Variables enum.
    /// </summary>
    public class AgentUpdateV3 : AuditDatabaseStoredProcedure<AgentUpdateV3, AgentUpdateV3.Input, AgentUpdateV3.Output, AgentUpdateV3.Variables>
    {
        /// <summary>
        /// Only the account named "collector" can call this procedure, and it runs as LocalSystem.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion, 
            byte[] agentSid, 
            byte[] collectorSid, 
            string auditMachineName, 
            string ipAddress, 
            int updateInterval, 
            System.DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks,
            byte state, string stateDescription, byte agentType, string agentVersion, string site, [SqlFacet(IsNullable = true)] SqlInt64 sessionOfflineStoreSize, [SqlFacet(IsNullable = true)] SqlInt64 auditTrailOfflineStoreSize, [SqlFacet(IsNullable = true)] SqlInt64 fbSessionOfflineStoreSize, [SqlFacet(IsNullable = true)] SqlByte freeDiskSpace, [SqlFacet(IsNullable = true)] SqlByte sessionAuditing, [SqlFacet(IsNullable = true)] SqlByte deploymentType, [SqlFacet(IsNullable = true)] SqlByte advancedMonitoring, [SqlFacet(IsNullable = true)] SqlInt32 despoolRate, out int count)
        {
            // Declared here so that the using block below can assign it and dispose of it when
            // done.
            SqlCommand command = null;

            // Comes before any time is computed or any SQL is built, so the version gate is the
            // first thing a call runs into.
            CheckVersion(clientVersion);

            // A single UTC snapshot provides the stored LastUpdateTime and is also the reference
            // point for deriving the startup time, so the two values agree.
            DateTime lastUpdateTime = DateTime.UtcNow;
            // When the caller reports an uptime, that uptime wins over the startupTime it passed.
            // A null upTimeTicks, which is the default, keeps startupTime as given.
            if (!upTimeTicks.IsNull)
            {
                // One tick is 100 ns, so an upTimeTicks of 36,000,000,000 is one hour: a snapshot
                // taken at 12:00:00 UTC gives a startupTime of 11:00:00 UTC. If the uptime reaches
                // back before DateTime.MinValue, the subtraction throws.
                startupTime = lastUpdateTime - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // The two times go into the SQL as literals in invariant culture, not as parameters,
            // and fractional seconds are dropped: 12:00:00.750 is written as 12:00:00. Placeholder
            // {0} receives the startup time and {1} the last update time, in both branches. The
            // INSERT fills every column. The UPDATE rewrites every column except the AgentSid key.
            // @Count takes @@ROWCOUNT straight after whichever branch ran.
            string sqlText = string.Format(@"IF NOT EXISTS(SELECT [Agent].[AgentSid] FROM [Agent] WHERE [Agent].[AgentSid] = @AgentSid) BEGIN INSERT INTO [Agent] ([Agent].[AgentSid], [Agent].[CollectorSid], [Agent].[AuditMachineName], [Agent].[IPAddress], [Agent].[UpdateInterval], [Agent].[StartupTime], [Agent].[LastUpdateTime], [Agent].[State], [Agent].[StateDescription], [Agent].[AgentType], [Agent].[AgentVersion], [Agent].[IsGatewayBased], [Agent].[Site], [Agent].[SessionOfflineStoreSize], [Agent].[AuditTrailOfflineStoreSize], [Agent].[FbSessionOfflineStoreSize], [Agent].[FreeDiskSpace], [Agent].[SessionAuditing], [Agent].[DeploymentType], [Agent].[AdvancedMonitoring], [Agent].[DespoolRate]) VALUES(@AgentSid, @CollectorSid, @AuditMachineName, @IPAddress, @UpdateInterval, '{0}', '{1}', @State, @StateDescription, @AgentType, @AgentVersion, @IsGatewayBased, @Site, @SessionOfflineStoreSize, @AuditTrailOfflineStoreSize, @FbSessionOfflineStoreSize, @FreeDiskSpace, @SessionAuditing, @DeploymentType, @AdvancedMonitoring, @DespoolRate) END ELSE BEGIN UPDATE [Agent] SET [Agent].[AuditMachineName] = @AuditMachineName, [Agent].[IPAddress] = @IPAddress, [Agent].[UpdateInterval] = @UpdateInterval, [Agent].[LastUpdateTime] = '{1}', [Agent].[StartupTime] = '{0}', [Agent].[CollectorSid] = @CollectorSid, [Agent].[State] = @State, [Agent].[StateDescription] = @StateDescription, [Agent].[AgentType] = @AgentType, [Agent].[AgentVersion] = @AgentVersion ,[Agent].[IsGatewayBased] = @IsGatewayBased, [Agent].[Site] = @Site, [Agent].[SessionOfflineStoreSize] = @SessionOfflineStoreSize, [Agent].[AuditTrailOfflineStoreSize] = @AuditTrailOfflineStoreSize, [Agent].[FbSessionOfflineStoreSize] = @FbSessionOfflineStoreSize, [Agent].[FreeDiskSpace] = @FreeDiskSpace, [Agent].[SessionAuditing] = @SessionAuditing, [Agent].[DeploymentType] = @DeploymentType, [Agent].[AdvancedMonitoring] = @AdvancedMonitoring, [Agent].[DespoolRate] = @DespoolRate WHERE  [Agent].[AgentSid]  =  @AgentSid  END  SET  @Count  =@@ROWCOUNT ", 
                startupTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                lastUpdateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

            // The using block disposes of the command whether execution succeeds or throws.
            using (command = CreateCommand(sqlText))
            {
                SqlParameterCollection parameters = command.Parameters;
                // The byte arguments state and agentType are cast to their enum types. Each
                // nullable Sql* argument is turned into a CLR nullable, so a SQL NULL reaches its
                // column as null. IsGatewayBased is always false on this path. The three nested
                // SqlHelper.DefineReferenceTableColumn calls apply a length of 255 to the
                // AuditMachineName, StateDescription and AgentVersion parameters.
                parameters.AddRange(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(new SqlParameter[]{
				InputParameter ("@AgentSid", typeof (System.Byte[]), agentSid),
				InputParameter ("@CollectorSid", typeof (System.Byte[]), collectorSid),
				InputParameter ("@AuditMachineName", typeof (System.String), auditMachineName),
				InputParameter ("@IPAddress", typeof (System.String), ipAddress),
				InputParameter ("@UpdateInterval", typeof (System.Int32), updateInterval),
				InputParameter ("@State", typeof (AgentState), (AgentState)state),
				InputParameter ("@StateDescription", typeof (System.String), stateDescription),
				InputParameter ("@AgentType", typeof (AgentType), (AgentType)agentType),
				InputParameter ("@AgentVersion", typeof (System.String), agentVersion),
				InputParameter ("@IsGatewayBased", typeof (System.Boolean), false),
				InputParameter ("@Site", typeof (System.String), site),
				InputParameter ("@SessionOfflineStoreSize", typeof (System.Nullable<long>), sessionOfflineStoreSize.IsNull ? (long?)null : sessionOfflineStoreSize.Value),
				InputParameter ("@AuditTrailOfflineStoreSize", typeof (System.Nullable<long>), auditTrailOfflineStoreSize.IsNull ? (long?)null : auditTrailOfflineStoreSize.Value),
				InputParameter ("@FbSessionOfflineStoreSize", typeof (System.Nullable<long>), fbSessionOfflineStoreSize.IsNull ? (long?)null : fbSessionOfflineStoreSize.Value),
				InputParameter ("@FreeDiskSpace", typeof (System.Nullable<byte>), freeDiskSpace.IsNull ? (byte?)null : freeDiskSpace.Value),
				InputParameter ("@SessionAuditing", typeof (System.Nullable<byte>), sessionAuditing.IsNull ? (byte?)null : sessionAuditing.Value),
				InputParameter ("@DeploymentType", typeof (System.Nullable<byte>), deploymentType.IsNull ? (byte?)null : deploymentType.Value),
				InputParameter ("@AdvancedMonitoring", typeof (System.Nullable<byte>), advancedMonitoring.IsNull ? (byte?)null : advancedMonitoring.Value),
				InputParameter ("@DespoolRate", typeof (System.Nullable<int>), despoolRate.IsNull ? (int?)null : despoolRate.Value),
				OutputParameter ("@Count", System.Data.SqlDbType.Int)

                }, Variables.AuditMachineName, 255), Variables.StateDescription, 255), Variables.AgentVersion, 255));
                // Runs the batch on the context connection and sends any result to the calling
                // client.
                SqlContext.Pipe.ExecuteAndSend(command);
                // A ref argument must be definitely assigned, so count starts at 0 before the
                // helper reads the @Count output parameter into it.
                count = default(int);
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }
        }
        /// <summary>
        /// Holds the procedure's arguments without clientVersion. Each field is tied to a Variables
        /// member through its integer value.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.AgentSid)]
            public byte[] AgentSid;
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;
            [InputMapping((int)Variables.AuditMachineName)]
            public string AuditMachineName;
            [InputMapping((int)Variables.IPAddress)]
            public string IPAddress;
            [InputMapping((int)Variables.UpdateInterval)]
            public int UpdateInterval;
            [InputMapping((int)Variables.StartupTime)]
            public System.DateTime StartupTime;
            /// <summary>
            /// Nullable, which matches the procedure's SqlInt64 parameter whose default is null.
            /// </summary>
            [InputMapping((int)Variables.UpTimeTicks)]
            public System.Nullable<long> UpTimeTicks;
            /// <summary>
            /// Typed as the enum, although the procedure itself takes a raw byte and casts it.
            /// </summary>
            [InputMapping((int)Variables.State)]
            public AgentState State;
            [InputMapping((int)Variables.StateDescription)]
            public string StateDescription;
            [InputMapping((int)Variables.AgentType)]
            public AgentType AgentType;
            [InputMapping((int)Variables.AgentVersion)]
            public string AgentVersion;
            [InputMapping((int)Variables.Site)]
            public string Site;
            [InputMapping((int)Variables.SessionOfflineStoreSize)]
            public System.Nullable<long> SessionOfflineStoreSize;
            [InputMapping((int)Variables.AuditTrailOfflineStoreSize)]
            public System.Nullable<long> AuditTrailOfflineStoreSize;
            /// <summary>
            /// This field and the four after it are nullable like their procedure parameters, so a
            /// missing value can be told apart from zero.
            /// </summary>
            [InputMapping((int)Variables.FbSessionOfflineStoreSize)]
            public System.Nullable<long> FbSessionOfflineStoreSize;
            [InputMapping((int)Variables.FreeDiskSpace)]
            public System.Nullable<byte> FreeDiskSpace;
            [InputMapping((int)Variables.SessionAuditing)]
            public System.Nullable<byte> SessionAuditing;
            [InputMapping((int)Variables.DeploymentType)]
            public System.Nullable<byte> DeploymentType;
            [InputMapping((int)Variables.AdvancedMonitoring)]
            public System.Nullable<byte> AdvancedMonitoring;
            [InputMapping((int)Variables.DespoolRate)]
            public System.Nullable<int> DespoolRate;

            /// <summary>
            /// Copies each argument into the field of the same name and transforms none of them.
            /// </summary>
            public Input(
                byte[] agentSid,
                byte[] collectorSid,
                string auditMachineName,
                string ipAddress,
                int updateInterval,
                System.DateTime startupTime,
                System.Nullable<long> upTimeTicks,
                AgentState state,
                string stateDescription,
                AgentType agentType,
                string agentVersion,
                string site,
                System.Nullable<long> sessionOfflineStoreSize,
                System.Nullable<long> auditTrailOfflineStoreSize,
                System.Nullable<long> fbSessionOfflineStoreSize,
                System.Nullable<byte> freeDiskSpace,
                System.Nullable<byte> sessionAuditing,
                System.Nullable<byte> deploymentType,
                System.Nullable<byte> advancedMonitoring,
                System.Nullable<int> despoolRate
            ) {
                AgentSid = agentSid;
                CollectorSid = collectorSid;
                AuditMachineName = auditMachineName;
                IPAddress = ipAddress;
                UpdateInterval = updateInterval;
                StartupTime = startupTime;
                UpTimeTicks = upTimeTicks;
                State = state;
                StateDescription = stateDescription;
                AgentType = agentType;
                AgentVersion = agentVersion;
                Site = site;
                SessionOfflineStoreSize = sessionOfflineStoreSize;
                AuditTrailOfflineStoreSize = auditTrailOfflineStoreSize;
                FbSessionOfflineStoreSize = fbSessionOfflineStoreSize;
                FreeDiskSpace = freeDiskSpace;
                SessionAuditing = sessionAuditing;
                DeploymentType = deploymentType;
                AdvancedMonitoring = advancedMonitoring;
                DespoolRate = despoolRate;
            }
        }
        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// The ordinals of these members serve as the keys for the InputMapping and OutputMapping
        /// attributes. Reordering or inserting a member therefore changes which field maps to which
        /// variable. Input variables come first and the single output comes last.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AgentSid,
            [Variable(Direction.Input)]
            CollectorSid,
            [Variable(Direction.Input)]
            AuditMachineName,
            [Variable(Direction.Input)]
            IPAddress,
            [Variable(Direction.Input)]
            UpdateInterval,
            [Variable(Direction.Input)]
            StartupTime,
            [Variable(Direction.Input)]
            UpTimeTicks,
            [Variable(Direction.Input)]
            State,
            [Variable(Direction.Input)]
            StateDescription,
            [Variable(Direction.Input)]
            AgentType,
            [Variable(Direction.Input)]
            AgentVersion,
            [Variable(Direction.Input)]
            Site,
            [Variable(Direction.Input)]
            SessionOfflineStoreSize,
            [Variable(Direction.Input)]
            AuditTrailOfflineStoreSize,
            [Variable(Direction.Input)]
            FbSessionOfflineStoreSize,
            [Variable(Direction.Input)]
            FreeDiskSpace,
            [Variable(Direction.Input)]
            SessionAuditing,
            [Variable(Direction.Input)]
            DeploymentType,
            [Variable(Direction.Input)]
            AdvancedMonitoring,
            [Variable(Direction.Input)]
            DespoolRate,
            [Variable(Direction.Output)]
            Count,

        };
    }
}
