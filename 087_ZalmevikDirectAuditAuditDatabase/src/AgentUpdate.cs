/*
 * Registers an agent or refreshes its row in the Agent table with a single upsert batch, then
 * reports how many rows that batch changed. When an uptime is supplied, the start time is first
 * recomputed against the server's UTC clock. One T-SQL text then inserts the agent if its SID is
 * absent, or otherwise updates every column except the SID, and finally copies @@ROWCOUNT into the
 * Count output. Input carries the caller's values to the parameters keyed by the Variables enum,
 * and Output describes the single value read back.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    [Obsolete("19.39.0.0")]
    public class AgentUpdate : AuditDatabaseStoredProcedure<AgentUpdate, AgentUpdate.Input, AgentUpdate.Output,
        AgentUpdate.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            byte[] agentSid,
            byte[] collectorSid,
            string auditMachineName,
            string ipAddress,
            int updateInterval,
            DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks,
            byte state,
            string stateDescription,
            byte agentType,
            out int count)
        {
            CheckVersion(clientVersion);

            // Read once so that the stored LastUpdateTime and the derived StartupTime come from
            // the same instant.
            DateTime currentTime = DateTime.UtcNow;
            // A supplied upTimeTicks overrides the caller's startupTime. For example,
            // 36,000,000,000 ticks is one hour at 10,000,000 ticks per second, so with currentTime
            // at 12:00 UTC, startupTime becomes 11:00 UTC. A negative tick count yields a start
            // after currentTime, and one larger than currentTime.Ticks makes the subtraction throw
            // ArgumentOutOfRangeException before any SQL runs. A null value, the default, keeps
            // the given startupTime.
            if (!upTimeTicks.IsNull)
            {
                startupTime = currentTime - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // The IF NOT EXISTS test on AgentSid picks the branch. A new SID is inserted with all
            // ten columns, while an existing one has every other column overwritten, including
            // CollectorSid, so an agent reporting through another collector is reassigned here.
            // startupTime and currentTime are handed to Build as values rather than as Variables
            // members. The trailing SET reads @@ROWCOUNT after the branch, so Count is the row
            // count of whichever INSERT or UPDATE ran.
            string commandText = Build(
                "IF NOT EXISTS(SELECT", Tables.Agent.AgentSid, "FROM", typeof(Tables.Agent), "WHERE",
                     Tables.Agent.AgentSid, "=", Variables.AgentSid, ")",
                "BEGIN",
                "INSERT INTO", typeof(Tables.Agent), "(",
                    List(Tables.Agent.AgentSid, Tables.Agent.CollectorSid, Tables.Agent.AuditMachineName,
                        Tables.Agent.IPAddress, Tables.Agent.UpdateInterval, Tables.Agent.StartupTime,
                        Tables.Agent.LastUpdateTime, Tables.Agent.State, Tables.Agent.StateDescription,
                        Tables.Agent.AgentType),
                    ") VALUES(",
                    List(Variables.AgentSid, Variables.CollectorSid, Variables.AuditMachineName, Variables.IPAddress,
                        Variables.UpdateInterval, startupTime, currentTime, Variables.State, Variables.StateDescription,
                        Variables.AgentType),
              ")",
              "END ELSE",
              "BEGIN",
                    "UPDATE", typeof(Tables.Agent), "SET",
                    List(ToSql(Tables.Agent.AuditMachineName, "=", Variables.AuditMachineName),
                         ToSql(Tables.Agent.IPAddress, "=", Variables.IPAddress),
                         ToSql(Tables.Agent.UpdateInterval, "=", Variables.UpdateInterval),
                         ToSql(Tables.Agent.LastUpdateTime, "=", currentTime),
                         ToSql(Tables.Agent.StartupTime, "=", startupTime),
                         ToSql(Tables.Agent.CollectorSid, "=", Variables.CollectorSid),
                         ToSql(Tables.Agent.State, "=", Variables.State),
                         ToSql(Tables.Agent.StateDescription, "=", Variables.StateDescription),
                         ToSql(Tables.Agent.AgentType, "=", Variables.AgentType)),
                     "WHERE", Tables.Agent.AgentSid, "=", Variables.AgentSid,
              "END",
              "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(commandText))
            {
                // The state and agent-type bytes are cast straight to their enums, and the uptime
                // is forwarded as long? so a SQL NULL stays null. The two string variables are
                // tied to their Agent columns through DefineReferenceTableColumn, whereas
                // AgentUpdateV2_1 passes 255 at the same point.
                command.Parameters.AddRange(
                    Parameters(
                            new Input(agentSid, collectorSid, auditMachineName, ipAddress, updateInterval,
                                startupTime, !upTimeTicks.IsNull ? (long?)upTimeTicks.Value : null, (AgentState)state,
                                stateDescription, (AgentType)agentType))
                        .DefineReferenceTableColumn(Variables.AuditMachineName, Tables.Agent.AuditMachineName)
                        .DefineReferenceTableColumn(Variables.StateDescription,
                            Tables.Agent.StateDescription));
                SqlContext.Pipe.ExecuteAndSend(command);
                // count is an out parameter and GetValue takes it by ref, so it must be assigned
                // before the call. It holds 0 if GetValue leaves it unchanged.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMapping((int)Variables.AgentSid)] public byte[] AgentSid;
            [InputMapping((int)Variables.CollectorSid)] public byte[] CollectorSid;
            [InputMapping((int)Variables.AuditMachineName)] public string AuditMachineName;
            [InputMapping((int)Variables.IPAddress)] public string IPAddress;
            [InputMapping((int)Variables.UpdateInterval)] public int UpdateInterval;
            [InputMapping((int)Variables.StartupTime)] public DateTime StartupTime;
            [InputMapping((int)Variables.UpTimeTicks)] public long? UpTimeTicks;
            [InputMapping((int)Variables.State)] public AgentState State;
            [InputMapping((int)Variables.StateDescription)] public string StateDescription;
            [InputMapping((int)Variables.AgentType)] public AgentType AgentType;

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
                AgentType agentType)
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
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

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

            /// <summary>
            /// This is the only output variable; every member above it is an input.
            /// </summary>
            [Variable(Direction.Output)] Count
        }
    }
}
