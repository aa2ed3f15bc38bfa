/*
 * A SQL CLR stored procedure, run by the collector, takes an agent status report with a smaller
 * set of fields than the V3 procedure. It does no SQL of its own and passes everything to
 * AgentUpdateV2_1.UpdateAgent, with an added final argument of true, and returns that method's
 * result as count. The nested Input, Output and Variables types describe the parameters to the
 * generic base class, linked by Variables ordinals.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.DirectoryServices;
using System.Linq;
using System.Security.Cryptography;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;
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
    /// The generic base receives this type together with its nested parameter structs and its
    /// Variables enum.
    /// </summary>
    public class CPSAgentUpdate : AuditDatabaseStoredProcedure<
        CPSAgentUpdate, CPSAgentUpdate.Input, CPSAgentUpdate.Output, CPSAgentUpdate.Variables>
    {
        /// <summary>
        /// Uses the same execution identity and the same "collector" caller as the V3 update
        /// procedure.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion, 
            byte[] agentSid,
            byte[] collectorSid,
            string auditMachineName, 
            string ipAddress, int updateInterval,
            System.DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks,
            byte state, 
            string stateDescription,
            byte agentType,
            string agentVersion, out int count)
        {
            // startupTime and upTimeTicks are passed by ref, so the helper may change them. The
            // changed values are not read again here. The version check, the SQL work and the
            // final true flag are all left to UpdateAgent, and its return value becomes count.
            count = AgentUpdateV2_1.UpdateAgent(clientVersion,
                                agentSid,
                                collectorSid,
                                auditMachineName,
                                ipAddress,
                                updateInterval,
                                ref startupTime,
                                ref upTimeTicks,
                                state,
                                stateDescription,
                                agentType,
                                agentVersion,
                                true);
        }
        /// <summary>
        /// Lists the procedure's arguments except clientVersion, each field keyed to a Variables
        /// member by its integer value. There are no offline-store, disk, auditing or despool
        /// fields.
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
            /// Nullable to match the SqlInt64 parameter whose default value is null.
            /// </summary>
            [InputMapping((int)Variables.UpTimeTicks)]
            public System.Nullable<long> UpTimeTicks;
            /// <summary>
            /// The enum type here matches the raw byte that the procedure receives.
            /// </summary>
            [InputMapping((int)Variables.State)]
            public AgentState State;
            [InputMapping((int)Variables.StateDescription)]
            public string StateDescription;
            [InputMapping((int)Variables.AgentType)]
            public AgentType AgentType;
            [InputMapping((int)Variables.AgentVersion)]
            public string AgentVersion;

            /// <summary>
            /// Copies each argument into the field of the same name, unchanged.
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
                string agentVersion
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
            }
        }
        /// <summary>
        /// Holds the row count that UpdateAgent returns.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// The ordinals act as mapping keys, so the order of these members must stay in line with
        /// the attributes that use them. Count is the only output.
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
            Count,
        };
    }
}
