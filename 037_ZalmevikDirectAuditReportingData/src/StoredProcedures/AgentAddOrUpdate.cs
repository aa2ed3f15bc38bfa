/*
 * Implements an add-or-update of one agent row as a SQL CLR stored procedure in the reporting
 * database. The entry method first checks the client version, then composes one T-SQL batch from
 * Agent column references and Variables members. That batch inserts a row when none has the given
 * agent SID, otherwise updates every other column of the matching row, and finally copies
 * @@ROWCOUNT into the output variable. The arguments travel in an Input value and become command
 * parameters, each paired with its Agent column. The count is read back after the batch is sent
 * through the SQL context pipe.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    /// <summary>
    /// Add a new agent or update the attributes of an existing agent
    /// </summary>
    public class AgentAddOrUpdate :
        ReportingStoredProcedure<
            AgentAddOrUpdate,
            AgentAddOrUpdate.Input,
            AgentAddOrUpdate.Output,
            AgentAddOrUpdate.Variables>
    {
        /// <summary>
        /// The InputMapping indexes 0 to 9 equal the ordinals of the same-named Variables members,
        /// from AgentSid through Type. Keep both in step when adding or reordering fields.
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
            public DateTime LastUpdateTime;
            [InputMapping(7)]
            public byte State;
            [InputMapping(8)]
            public string StateDescription;
            [InputMapping(9)]
            public byte Type;

            /// <summary>
            /// Takes the values in the same order as the stored procedure's own parameters after
            /// clientVersion.
            /// </summary>
            public Input(byte[] agentSid, byte[] collectorSid, string auditMachineName,
                string ipAddress, int updateInterval, DateTime startupTime,
                DateTime lastUpdateTime, byte state, string stateDescription, byte type)
            {
                AgentSid = agentSid;
                CollectorSid = collectorSid;
                AuditMachineName = auditMachineName;
                IPAddress = ipAddress;
                UpdateInterval = updateInterval;
                StartupTime = startupTime;
                LastUpdateTime = lastUpdateTime;
                State = state;
                StateDescription = stateDescription;
                Type = type;
            }
        }

        /// <summary>
        /// The OutputMapping index 10 equals the ordinal of Variables.Count, the only output
        /// member, and declares it as a SQL int.
        /// </summary>
        public struct Output
        {
            [OutputMapping(10, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Ordinals are implicit after AgentSid = 0, so inserting a member in the middle shifts
        /// every later value, including Count's 10, away from the mapping indexes.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AgentSid = 0,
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
            LastUpdateTime,
            [Variable(Direction.Input)]
            State,
            [Variable(Direction.Input)]
            StateDescription,
            [Variable(Direction.Input)]
            Type,
            [Variable(Direction.Output)]
            Count,
        }

        /// <summary>
        /// The method signature is the procedure's parameter list, and the out parameter count
        /// comes back to the SQL caller as an OUTPUT parameter.
        /// </summary>
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "reportingengine")]
        public static void StoredProcedure(
            string clientVersion,
            byte[] agentSid,
            byte[] collectorSid,
            string auditMachineName,
            string ipAddress,
            int updateInterval,
            DateTime startupTime,
            DateTime lastUpdateTime,
            byte state,
            string stateDescription,
            byte type,
            out int count)
        {
            // First, ensure the client is using the correct version
            CheckVersion(clientVersion);
            // The batch first tests for a row with the given AgentSid. If none exists it inserts
            // all ten columns, and the column list and value list must stay in the same order
            // because INSERT pairs them by position. Otherwise it updates the nine non-key columns
            // of the matching row and leaves AgentSid unchanged. For example, the first call for a
            // new SID takes the INSERT branch, and a later call with the same SID takes the UPDATE
            // branch and overwrites its state and times.
            string script = Build(
                "IF NOT EXISTS(SELECT",
                Agent.AgentSid,
                "FROM",
                typeof(Agent),
                "WHERE",
                    Agent.AgentSid,
                    "=",
                        Variables.AgentSid,
                ")",
                "BEGIN",
                "INSERT INTO",
                    typeof(Agent),
                    "(",
                        List(
                            Agent.AgentSid,
                            Agent.CollectorSid,
                            Agent.AuditMachineName,
                            Agent.IPAddress,
                            Agent.UpdateInterval,
                            Agent.StartupTime,
                            Agent.LastUpdateTime,
                            Agent.State,
                            Agent.StateDescription,
                            Agent.Type
                        ),
                    ") VALUES(",
                        List(
                            Variables.AgentSid,
                            Variables.CollectorSid,
                            Variables.AuditMachineName,
                            Variables.IPAddress,
                            Variables.UpdateInterval,
                            Variables.StartupTime,
                            Variables.LastUpdateTime,
                            Variables.State,
                            Variables.StateDescription,
                            Variables.Type
                        ),
                    ")",
                "END ELSE",
                "BEGIN",
                "UPDATE",
                    typeof(Agent),
                    "SET",
                        List(
                            ToSql(
                                Agent.CollectorSid,
                                "=",
                                    Variables.CollectorSid
                            ),
                            ToSql(
                                Agent.AuditMachineName,
                                "=",
                                    Variables.AuditMachineName
                            ),
                            ToSql(
                                Agent.IPAddress,
                                "=",
                                    Variables.IPAddress
                            ),
                            ToSql(
                                Agent.UpdateInterval,
                                "=",
                                    Variables.UpdateInterval
                            ),
                            ToSql(
                                Agent.StartupTime,
                                "=",
                                    Variables.StartupTime
                            ),
                            ToSql(
                                Agent.LastUpdateTime,
                                "=",
                                    Variables.LastUpdateTime
                            ),
                            ToSql(
                                Agent.State,
                                "=",
                                    Variables.State
                            ),
                            ToSql(
                                Agent.StateDescription,
                                "=",
                                    Variables.StateDescription
                            ),
                            ToSql(
                                Agent.Type,
                                "=",
                                    Variables.Type
                            )
                        ),
                    "WHERE",
                        Agent.AgentSid,
                        "=",
                            Variables.AgentSid,
                "END",
                "SET",
                    Variables.Count,
                    "=@@ROWCOUNT"
            );
            // The command is disposed only after the output value has been read from it below.
            using (SqlCommand cmd = CreateCommand(script))
            {
                // Packs the arguments into Input for Parameters. Each following call passes the
                // array back with one input variable paired to its Agent column, and the returned
                // array replaces it. All ten input variables are paired before AddRange, and
                // Count, the output, is not.
                var parameters = Parameters(new Input(agentSid, collectorSid, auditMachineName, ipAddress, updateInterval, startupTime, lastUpdateTime, state, stateDescription, type));
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.AgentSid, Agent.AgentSid);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.CollectorSid, Agent.CollectorSid);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.AuditMachineName, Agent.AuditMachineName);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.IPAddress, Agent.IPAddress);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.UpdateInterval, Agent.UpdateInterval);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.StartupTime, Agent.StartupTime);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.LastUpdateTime, Agent.LastUpdateTime);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.State, Agent.State);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.StateDescription, Agent.StateDescription);
                parameters = SqlHelper.DefineReferenceTableColumn(parameters, Variables.Type, Agent.Type);
                cmd.Parameters.AddRange(parameters);

                // Runs the batch and sends its results and messages to the caller through the SQL
                // context pipe. The output variable is read only after this returns.
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // count must be definitely assigned before it can be passed by ref, and it stays 0
                // if GetValue leaves it untouched.
                count = 0;
                // Reads the value of Variables.Count, set from @@ROWCOUNT at the end of the batch,
                // back from the executed command into count.
                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
