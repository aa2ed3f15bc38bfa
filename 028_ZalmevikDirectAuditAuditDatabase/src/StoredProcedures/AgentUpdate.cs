/*
 * Inserts or updates the Agent row for one agent SID and reports how many rows changed.
 * StoredProcedure checks the client version, takes one UTC timestamp and, when given an uptime in
 * ticks, derives the startup time from it. It then builds an IF NOT EXISTS … INSERT … ELSE UPDATE
 * batch with the Build, List and ToSql helpers. Parameters come from an Input value mapped through
 * the Variables enum, and the Count output variable is read back after execution.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentUpdate : AuditDatabaseStoredProcedure<AgentUpdate, AgentUpdate.Input, AgentUpdate.Output, AgentUpdate.Variables>
    {
        /// <summary>Updates the Agent table with agent information.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="agentSid">The agent.</param>
        /// <param name="collectorSid">The collector.</param>
        /// <param name="auditMachineName">Name of the audit machine.</param>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="updateInterval">The update interval.</param>
        /// <param name="startupTime">The startup time.</param>
        /// <param name="upTimeTicks">Nullable. Stored proc caculates startup time when not null. (for backward compatibility)</param>
        /// <param name="state">The state.</param>
        /// <param name="stateDescription">The state description.</param>
        /// <param name="agentType">Type of the agent.</param>
        /// <param name="count">count of modified rows at table Agent </param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, byte[] agentSid, byte[] collectorSid, string auditMachineName, string ipAddress, int updateInterval, DateTime startupTime, [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks, byte state, string stateDescription, byte agentType, out int count)
        {
            // Checked before any time is taken or the query is built.
            CheckVersion(clientVersion);

            // Read once, so that LastUpdateTime and any startup time derived from the uptime refer
            // to the same instant.
            DateTime lastUpdateTime = DateTime.UtcNow;

            // if upTimeTicks is not null, compute startup time.
            // (upTimeTicks==null is for v1.2 agents and backward compatibility)
            if (!upTimeTicks.IsNull)
            {
                startupTime = lastUpdateTime - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            #region QUERY
            // The existence check on AgentSid picks the branch: a new SID inserts all ten columns,
            // and a known SID updates every listed column except AgentSid itself. startupTime and
            // lastUpdateTime are handed to Build as values rather than as Variables. The final SET
            // copies @@ROWCOUNT, taken right after whichever branch ran, into the Count output
            // variable.
            string query = 
                Build("IF NOT EXISTS(SELECT", Agent.AgentSid, "FROM", typeof(Agent), "WHERE", Agent.AgentSid, "=", Variables.AgentSid, ")",
                "BEGIN",
                "INSERT INTO", typeof(Agent), "(", List(Agent.AgentSid, Agent.CollectorSid, Agent.AuditMachineName, Agent.IPAddress, Agent.UpdateInterval, Agent.StartupTime, Agent.LastUpdateTime, Agent.State, Agent.StateDescription, Agent.AgentType), ") VALUES(", List(Variables.AgentSid, Variables.CollectorSid, Variables.AuditMachineName, Variables.IPAddress, Variables.UpdateInterval, startupTime, lastUpdateTime, Variables.State, Variables.StateDescription, Variables.AgentType), ")",
                "END",
                "ELSE",
                "BEGIN",
                "UPDATE", typeof(Agent), "SET", List(ToSql(Agent.AuditMachineName, "=", Variables.AuditMachineName), ToSql(Agent.IPAddress, "=", Variables.IPAddress), ToSql(Agent.UpdateInterval, "=", Variables.UpdateInterval), ToSql(Agent.LastUpdateTime, "=", lastUpdateTime), ToSql(Agent.StartupTime, "=", startupTime), ToSql(Agent.CollectorSid, "=", Variables.CollectorSid), ToSql(Agent.State, "=", Variables.State), ToSql(Agent.StateDescription, "=", Variables.StateDescription), ToSql(Agent.AgentType, "=", Variables.AgentType)), "WHERE", Agent.AgentSid, "=", Variables.AgentSid,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");
            #endregion

            using (SqlCommand command = CreateCommand(query))
            {
                // Input receives the possibly recomputed startupTime, and the SqlInt64 is turned
                // into a long? that is null when no uptime was given. The byte state and agentType
                // are cast to their enums without a range check, so any byte value passes through.
                command.Parameters.AddRange(Parameters(new Input(agentSid, collectorSid, auditMachineName, ipAddress, updateInterval, startupTime, upTimeTicks.IsNull ? null : upTimeTicks.Value, (AgentState)state, stateDescription, (AgentType)agentType))
                    .DefineReferenceTableColumn(Variables.AuditMachineName, Agent.AuditMachineName)
                    .DefineReferenceTableColumn(Variables.StateDescription, Agent.StateDescription));

                // The Count output parameter holds its value only after this execution completes.
                SqlContext.Pipe.ExecuteAndSend(command);

                // A ref argument must be definitely assigned, so count starts at 0 and stays 0 if
                // GetValue does not change it.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

        }

        /// <summary>
        /// The InputMapping indexes 0 to 9 follow the order of the input members in Variables.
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

            public Input(byte[] agentSid,
                byte[] collectorSid, string auditMachineName, string ipAddress,
                int updateInterval, DateTime startupTime, long? upTimeTicks, AgentState state,
                string stateDescription, AgentType agentType)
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
            }
        }

        public struct Output
        {
            [OutputMapping(10, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Ten input variables are followed by one output; each member's position lines up with the
        /// mapping indexes used in Input and Output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] AgentSid,
            [Variable(Direction.Input)] CollectorSid,
            [Variable(Direction.Input)] AuditMachineName,
            [Variable(Direction.Input)] IPAddress,
            [Variable(Direction.Input)] UpdateInterval,
            [Variable(Direction.Input)] StartupTime,
            [Variable(Direction.Input)] UpTimeTicks,
            [Variable(Direction.Input)] State,
            [Variable(Direction.Input)] StateDescription,
            [Variable(Direction.Input)] AgentType,
            [Variable(Direction.Output)] Count
        }
    }
}
