/*
 * Registers an agent's heartbeat in the audit database by inserting or updating one Agent row
 * keyed by the agent SID, and reports how many rows were written. The StoredProcedure entry point
 * forwards its arguments to UpdateAgent. UpdateAgent checks the client version, works out the
 * startup time, builds one insert-or-update batch, binds the parameters, runs the batch through
 * the SQL CLR pipe and reads back the @Count output. Input, Output and Variables give the base
 * class each argument's position and direction.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.Sql;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.AuditDatabase;
    using System.Transactions;

    /// <summary>
    /// The generic arguments tie this procedure to its nested Input, Output and Variables types,
    /// which describe its parameter layout.
    /// </summary>
    public class AgentUpdateV2_1 : AuditDatabaseStoredProcedure<AgentUpdateV2_1, AgentUpdateV2_1.Input, AgentUpdateV2_1.Output, AgentUpdateV2_1.Variables>
    {
        /// <summary>
        /// The procedure is declared with the local system SID as ExecuteAs and "collector" as
        /// ExecuteBy.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion, 
            byte[] agentSid, 
            byte[] collectorSid, 
            string auditMachineName, 
            string ipAddress, 
            int updateInterval, 
            DateTime startupTime, 
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)]  SqlInt64 upTimeTicks, 
            byte state, 
            string stateDescription, 
            byte agentType, 
            string agentVersion, 
            out int count)
        {
            // This entry point always passes false for isGatewayBased, so rows written through it
            // are stored as not gateway based; count receives the @@ROWCOUNT of the insert or
            // update.
            count = UpdateAgent(clientVersion, agentSid, collectorSid, auditMachineName, ipAddress, updateInterval, ref startupTime, ref upTimeTicks, state, stateDescription, agentType, agentVersion, false);
        }

        /// <summary>
        /// The isGatewayBased flag lets other callers in the assembly reuse the same upsert and
        /// mark the row as gateway based; startupTime is passed by ref so the value derived below
        /// is the one written.
        /// </summary>
        internal static int UpdateAgent(
            string clientVersion,
            byte[] agentSid, 
            byte[] collectorSid, 
            string auditMachineName, 
            string ipAddress, 
            int updateInterval, 
            ref DateTime startupTime, 
            ref SqlInt64 upTimeTicks, 
            byte state, 
            string stateDescription, 
            byte agentType, 
            string agentVersion,
            bool isGatewayBased)
        {
            // The version check runs before any time math or SQL.
            CheckVersion(clientVersion);

            // The same UTC instant is used both for deriving the startup time and as
            // LastUpdateTime.
            var now = DateTime.UtcNow;
            if (!upTimeTicks.IsNull)
            {
                // When uptime is supplied it overrides the supplied startup time, for example now
                // 12:00:00 with 36,000,000,000 ticks (one hour) gives 11:00:00; a result earlier
                // than DateTime.MinValue throws.
                startupTime = now - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // If no row has @AgentSid, every column is inserted; otherwise every column except
            // AgentSid is overwritten. The two times are embedded as invariant-culture text down
            // to whole seconds, so 11:00:00.750 is stored as 11:00:00. @Count takes @@ROWCOUNT
            // from whichever branch ran, usually 1, or 0 if the update matched no row.
            String T0 =

                $@" IF NOT EXISTS(SELECT  [Agent].[AgentSid]  FROM  [Agent]  WHERE  [Agent].[AgentSid]  =  @AgentSid  )  BEGIN  INSERT INTO  [Agent]  (   [Agent].[AgentSid] ,  [Agent].[CollectorSid] ,  [Agent].[AuditMachineName] ,  [Agent].[IPAddress] ,  [Agent].[UpdateInterval] ,  [Agent].[StartupTime] ,  [Agent].[LastUpdateTime] ,  [Agent].[State] ,  [Agent].[StateDescription] ,  [Agent].[AgentType] ,  [Agent].[AgentVersion],  [Agent].[IsGatewayBased]   ) VALUES(   @AgentSid ,  @CollectorSid ,  @AuditMachineName ,  @IPAddress ,  @UpdateInterval ,  '{startupTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}' ,  '{now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}' ,  @State ,  @StateDescription ,  @AgentType ,  @AgentVersion,  @IsGatewayBased   )  END ELSE  BEGIN  UPDATE  [Agent]  SET    [Agent].[AuditMachineName]  =  @AuditMachineName  ,   [Agent].[IPAddress]  =  @IPAddress  ,   [Agent].[UpdateInterval]  =  @UpdateInterval  ,   [Agent].[LastUpdateTime]  =  '{now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'  ,   [Agent].[StartupTime]  =  '{startupTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'  ,   [Agent].[CollectorSid]  =  @CollectorSid  ,   [Agent].[State]  =  @State  ,   [Agent].[StateDescription]  =  @StateDescription  ,   [Agent].[AgentType]  =  @AgentType  ,   [Agent].[AgentVersion]  =  @AgentVersion  ,  [Agent].[IsGatewayBased]  =  @IsGatewayBased    WHERE  [Agent].[AgentSid]  =  @AgentSid  END  SET  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(T0))
            {
                // The state and agent type bytes are cast to their enums before binding, and
                // @Count starts as an Int output with value 0.
                command.Parameters.AddRange(new[]{ 
                    InputParameter("@AgentSid", typeof(byte[]), agentSid ),
                    InputParameter("@CollectorSid", typeof(byte[]), collectorSid ),
                    InputParameter("@AuditMachineName", typeof(string), auditMachineName ),
                    InputParameter("@IPAddress", typeof(string), ipAddress ),
                    InputParameter("@UpdateInterval", typeof(int), updateInterval ),
                    InputParameter("@State", typeof(AgentState), (AgentState)state ),
                    InputParameter("@StateDescription", typeof(string), stateDescription ),
                    InputParameter("@AgentType", typeof(AgentType), (AgentType)agentType ),
                    InputParameter("@AgentVersion", typeof(string), agentVersion ),
                    InputParameter("@IsGatewayBased", typeof(bool), isGatewayBased),
                    OutputParameter("@Count", SqlDbType.Int, 0)}.
                    DefineReferenceTableColumn(Variables.AuditMachineName, 255).
                    DefineReferenceTableColumn(Variables.StateDescription, 255).
                    DefineReferenceTableColumn(Variables.AgentVersion, 255));
                
                // ExecuteAndSend runs the batch in the caller's connection context and sends any
                // results to the client; the output parameter is read only after this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                
                int count = default(int);
                // The output is found through Variables.Count; if the database returns no value,
                // the method returns 0.
                command.GetValue(Variables.Count, ref count);
                return count;
            }
        }

        /// <summary>
        /// Holds the procedure's arguments without clientVersion, in the order given by the
        /// InputMapping indexes 0 to 10; UpTimeTicks is nullable, matching the null default of the
        /// SqlInt64 parameter.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public byte[] AgentSid;
            [InputMapping(1)]
            public byte[] CollectorSid;
            [InputMapping(2)]
            public string AuditMachineName;
            [InputMapping(3)]
            public string IPAddress;
            [InputMapping(4)]
            public int UpdateInterval;
            [InputMapping(5)]
            public DateTime StartupTime;
            [InputMapping(6)]
            public long? UpTimeTicks;
            [InputMapping(7)]
            public AgentState State;
            [InputMapping(8)]
            public string StateDescription;
            [InputMapping(9)]
            public AgentType AgentType;
            [InputMapping(10)]
            public string AgentVersion;

            public Input(
                byte[] agentSid, 
                byte[] collectorSid, 
                string auditMachineName, 
                string ipAddress, 
                int updateInterval, 
                DateTime startupTime, 
                long? upTimeTicks, 
                AgentState state, 
                string stateDescription, 
                AgentType agentType, 
                string agentVersion
            )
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
            }
        }

        /// <summary>
        /// The row count is mapped to position 11 as an Int, directly after the eleven inputs.
        /// </summary>
        public struct Output
        {
            [OutputMapping(11, SqlDbType.Int)]
            public int Count;
        }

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
            [Variable(Direction.Output)]
            Count,
        }

    }

}
