/*
 * Records one agent's latest status report in the [Agent] table as a SQL CLR stored procedure. If
 * no row has the given AgentSid it inserts one; otherwise it overwrites the existing row. It then
 * reports how many rows were affected. The static StoredProcedure method takes SQL-typed
 * arguments, works out the startup time, builds one T-SQL batch and binds every other value as a
 * parameter before running it through SqlContext.Pipe. The Variables enum and the Input and Output
 * structs describe the same argument list, in order, for the shared base class, so their positions
 * must stay aligned with the method signature after clientVersion.
 */
using System;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentUpdateV3 : AuditDatabaseStoredProcedure<AgentUpdateV3, AgentUpdateV3.Input, AgentUpdateV3.Output, AgentUpdateV3.Variables>
    {
        /// <summary>
        /// Declares the twenty input variables in argument order, followed by the single output
        /// Count. StartupTime and UpTimeTicks are listed here even though the SQL receives them
        /// only folded into literal timestamps, not as @-parameters.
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
            Count
        }
        /// <summary>
        /// Mapping indexes 0 to 19 follow the procedure's argument order with clientVersion left
        /// out. State and AgentType hold the enum form of the bytes the procedure receives, and the
        /// nullable fields correspond to the SqlTypes arguments that may be NULL.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)] public byte[] AgentSid;
            [InputMapping(1)] public byte[] CollectorSid;
            [InputMapping(2)] public string AuditMachineName;
            [InputMapping(3)] public string IPAddress;
            [InputMapping(4)] public int UpdateInterval;
            [InputMapping(5)] public DateTime StartupTime;
            [InputMapping(6)] public long? UpTimeTicks;
            [InputMapping(7)] public AgentState State;
            [InputMapping(8)] public string StateDescription;
            [InputMapping(9)] public AgentType AgentType;
            [InputMapping(10)] public string AgentVersion;
            [InputMapping(11)] public string Site;
            [InputMapping(12)] public long? SessionOfflineStoreSize;
            [InputMapping(13)] public long? AuditTrailOfflineStoreSize;
            [InputMapping(14)] public long? FbSessionOfflineStoreSize;
            [InputMapping(15)] public byte? FreeDiskSpace;
            [InputMapping(16)] public byte? SessionAuditing;
            [InputMapping(17)] public byte? DeploymentType;
            [InputMapping(18)] public byte? AdvancedMonitoring;
            [InputMapping(19)] public int? DespoolRate;

            public Input(byte[] agentSid, byte[] collectorSid, string auditMachineName, string ipAddress, int updateInterval, DateTime startupTime,
                long? upTimeTicks, AgentState state, string stateDescription, AgentType agentType, string agentVersion, string site,
                long? sessionOfflineStoreSize, long? auditTrailOfflineStoreSize, long? fbSessionOfflineStoreSize, byte? freeDiskSpace, byte? sessionAuditing, byte? deploymentType,
                byte? advancedMonitoring, int? despoolRate)
            {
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

        /// <summary>
        /// Index 20 is the slot right after the twenty inputs, matching the Count member that ends
        /// Variables and the out parameter that ends the method signature.
        /// </summary>
        public struct Output
        {
            [OutputMapping(20, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Only upTimeTicks declares a default value, null. The SqlFacet-marked arguments accept
        /// NULL but declare no default.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            byte[] agentSid,
            byte[] collectorSid,
            string auditMachineName,
            string ipAddress,
            int updateInterval,
            DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)]
            SqlInt64 upTimeTicks,
            byte state,
            string stateDescription,
            byte agentType,
            string agentVersion,
            string site,
            [SqlFacet(IsNullable = true)] SqlInt64 sessionOfflineStoreSize,
            [SqlFacet(IsNullable = true)] SqlInt64 auditTrailOfflineStoreSize,
            [SqlFacet(IsNullable = true)] SqlInt64 fbSessionOfflineStoreSize,
            [SqlFacet(IsNullable = true)] SqlByte freeDiskSpace,
            [SqlFacet(IsNullable = true)] SqlByte sessionAuditing,
            [SqlFacet(IsNullable = true)] SqlByte deploymentType,
            [SqlFacet(IsNullable = true)] SqlByte advancedMonitoring,
            [SqlFacet(IsNullable = true)] SqlInt32 despoolRate,
            out int count
            )
        {
            // The client version is checked first, before any clock is read or any SQL is built,
            // so if the check throws, the call stops before the table is touched.
            CheckVersion(clientVersion);

            // One UTC reading serves both as the base for the uptime arithmetic and as
            // LastUpdateTime, so the two timestamps written by the batch agree with each other.
            var now = DateTime.UtcNow;

            // Determine the correct startup time
            if (!upTimeTicks.IsNull)
            {
                // When an uptime is supplied, it replaces the passed startupTime and is measured
                // back from the server clock. For example, with now at 12:00:00 UTC and
                // upTimeTicks at 36,000,000,000 (one hour at 10,000,000 ticks per second), the
                // stored StartupTime becomes 11:00:00. A NULL uptime keeps the caller's
                // startupTime as given.
                startupTime = now - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // The two timestamps are inlined as literals, {0} for StartupTime and {1} for
            // LastUpdateTime, formatted invariantly as yyyy-MM-ddTHH:mm:ss, so fractional seconds
            // are dropped (12:00:00.750 is written as 12:00:00). In the update branch AgentSid
            // remains the key and every other column, CollectorSid included, is overwritten.
            // @Count takes @@ROWCOUNT from whichever INSERT or UPDATE ran.
            var sql = string.Format(System.Globalization.CultureInfo.InvariantCulture,
@"IF NOT EXISTS(SELECT [Agent].[AgentSid] FROM [Agent] WHERE [Agent].[AgentSid] = @AgentSid) BEGIN
INSERT INTO [Agent] 
            ([Agent].[AgentSid], 
            [Agent].[CollectorSid], 
            [Agent].[AuditMachineName], 
            [Agent].[IPAddress], 
            [Agent].[UpdateInterval], 
            [Agent].[StartupTime], 
            [Agent].[LastUpdateTime],  
            [Agent].[State], 
            [Agent].[StateDescription],  
            [Agent].[AgentType],
            [Agent].[AgentVersion],
            [Agent].[IsGatewayBased],
            [Agent].[Site],
            [Agent].[SessionOfflineStoreSize],
            [Agent].[AuditTrailOfflineStoreSize],
            [Agent].[FbSessionOfflineStoreSize],
            [Agent].[FreeDiskSpace],
            [Agent].[SessionAuditing],
            [Agent].[DeploymentType],
            [Agent].[AdvancedMonitoring],
            [Agent].[DespoolRate])
            VALUES(@AgentSid, @CollectorSid, @AuditMachineName, @IPAddress, @UpdateInterval, '{0}', '{1}', @State, @StateDescription, @AgentType, @AgentVersion, @IsGatewayBased, @Site, @SessionOfflineStoreSize, @AuditTrailOfflineStoreSize, @FbSessionOfflineStoreSize, @FreeDiskSpace, @SessionAuditing, @DeploymentType, 
@AdvancedMonitoring, @DespoolRate) END ELSE BEGIN 
UPDATE [Agent] 
            SET [Agent].[AuditMachineName] = @AuditMachineName, 
            [Agent].[IPAddress] = @IPAddress, 
            [Agent].[UpdateInterval] = @UpdateInterval, 
            [Agent].[LastUpdateTime] = '{1}', 
            [Agent].[StartupTime] = '{0}', 
            [Agent].[CollectorSid] = @CollectorSid, 
            [Agent].[State] = @State, 
            [Agent].[StateDescription] = @StateDescription, 
            [Agent].[AgentType] = @AgentType, 
            [Agent].[AgentVersion] = @AgentVersion ,
            [Agent].[IsGatewayBased] = @IsGatewayBased,
            [Agent].[Site] = @Site,
            [Agent].[SessionOfflineStoreSize] = @SessionOfflineStoreSize,
            [Agent].[AuditTrailOfflineStoreSize] = @AuditTrailOfflineStoreSize,
            [Agent].[FbSessionOfflineStoreSize] = @FbSessionOfflineStoreSize,
            [Agent].[FreeDiskSpace] = @FreeDiskSpace,
            [Agent].[SessionAuditing] = @SessionAuditing,
            [Agent].[DeploymentType] = @DeploymentType,
            [Agent].[AdvancedMonitoring] = @AdvancedMonitoring,
            [Agent].[DespoolRate] = @DespoolRate
            WHERE  [Agent].[AgentSid]  =  @AgentSid  END  SET  @Count  =@@ROWCOUNT ", startupTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

            using (var command = CreateCommand(sql))
            {
                // The nullable SqlTypes arguments are converted to C# nullables, so a SQL NULL
                // reaches its column as null instead of throwing on .Value. The state and
                // agentType bytes are cast to their enums, and @IsGatewayBased is fixed to false
                // on every call. AuditMachineName, StateDescription and AgentVersion are each
                // given 255 through DefineReferenceTableColumn.
                command.Parameters.AddRange(new[]
                {
                    InputParameter("@AgentSid", typeof(byte[]), agentSid),
                    InputParameter("@CollectorSid", typeof(byte[]), collectorSid),
                    InputParameter("@AuditMachineName", typeof(string), auditMachineName),
                    InputParameter("@IPAddress", typeof(string), ipAddress),
                    InputParameter("@UpdateInterval", typeof(int), updateInterval),
                    InputParameter("@State", typeof(AgentState), (AgentState) state),
                    InputParameter("@StateDescription", typeof(string), stateDescription),
                    InputParameter("@AgentType", typeof(AgentType), (AgentType) agentType),
                    InputParameter("@AgentVersion", typeof (string), agentVersion),
                    InputParameter("@IsGatewayBased", typeof(bool), false),
                    InputParameter("@Site", typeof (string), site),
                    InputParameter("@SessionOfflineStoreSize", typeof(long?), sessionOfflineStoreSize.IsNull?null:(long?)sessionOfflineStoreSize.Value),
                    InputParameter("@AuditTrailOfflineStoreSize", typeof(long?), auditTrailOfflineStoreSize.IsNull?null:(long?)auditTrailOfflineStoreSize.Value),
                    InputParameter("@FbSessionOfflineStoreSize", typeof(long?), fbSessionOfflineStoreSize.IsNull?null:(long?)fbSessionOfflineStoreSize.Value),
                    InputParameter("@FreeDiskSpace", typeof(byte?), freeDiskSpace.IsNull?null:(byte?)freeDiskSpace.Value),
                    InputParameter("@SessionAuditing", typeof(byte?), sessionAuditing.IsNull?null:(byte?)sessionAuditing.Value),
                    InputParameter("@DeploymentType", typeof(byte?), deploymentType.IsNull?null:(byte?)deploymentType.Value),
                    InputParameter("@AdvancedMonitoring", typeof(byte?), advancedMonitoring.IsNull?null:(byte?)advancedMonitoring.Value),
                    InputParameter("@DespoolRate", typeof(int?), despoolRate.IsNull?null:(int?)despoolRate.Value),
                    OutputParameter("@Count", System.Data.SqlDbType.Int, 0),
                }
                .DefineReferenceTableColumn(Variables.AuditMachineName, 255)
                .DefineReferenceTableColumn(Variables.StateDescription, 255)
                .DefineReferenceTableColumn(Variables.AgentVersion, 255)
                );
                // ExecuteAndSend runs the batch and sends any results back to the caller.
                // Afterwards the @Count output parameter holds the row count set at the end of the
                // batch.
                SqlContext.Pipe.ExecuteAndSend(command);
                // count is an out parameter and GetValue takes it by ref, which requires it to be
                // definitely assigned first, so it starts at 0.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }

        }
    }
}
