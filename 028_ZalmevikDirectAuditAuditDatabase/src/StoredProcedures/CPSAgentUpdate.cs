/*
 * Accepts an agent status report with the shorter eleven-value argument list, which has no site,
 * offline store size, disk space or rate fields. It passes every argument to
 * AgentUpdateV2_1.UpdateAgent and returns that call's result as the Count output. The Variables
 * enum and the Input and Output structs describe the same arguments in order for the shared base
 * class, so their positions must match the method signature after clientVersion.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CPSAgentUpdate : AuditDatabaseStoredProcedure<CPSAgentUpdate, CPSAgentUpdate.Input, CPSAgentUpdate.Output, CPSAgentUpdate.Variables>
    {
        /// <summary>
        /// Eleven input variables in argument order, followed by the output Count.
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
            [Variable(Direction.Output)]
            Count
        }
        /// <summary>
        /// Mapping indexes 0 to 10 mirror the procedure's arguments without clientVersion. State
        /// and AgentType are held in enum form rather than as the raw bytes the procedure receives.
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

            public Input(byte[] agentSid, byte[] collectorSid, string auditMachineName, string ipAddress, int updateInterval, DateTime startupTime,
                long? upTimeTicks, AgentState state, string stateDescription, AgentType agentType, string agentVersion)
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

        public struct Output
        {
            /// <summary>
            /// Index 11 is the slot just after the eleven inputs, matching the trailing out
            /// parameter.
            /// </summary>
            [OutputMapping(11, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// upTimeTicks declares a default of null, so callers may leave it out.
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
            System.Data.SqlTypes.SqlInt64 upTimeTicks,
            byte state,
            string stateDescription,
            byte agentType,
            string agentVersion,
            out int count
        ){
            // No SQL is built here, unlike in AgentUpdateV3. clientVersion and every other
            // argument go unchanged to UpdateAgent, which takes startupTime and upTimeTicks by ref
            // and the constant true as its last argument. Any change it makes to those two locals
            // is not passed back to the caller, because only count is an out parameter.
            count = AgentUpdateV2_1.UpdateAgent(clientVersion, agentSid, collectorSid, auditMachineName, ipAddress, updateInterval, ref startupTime, ref upTimeTicks, state, stateDescription, agentType, agentVersion, true);
        }
    }
}
