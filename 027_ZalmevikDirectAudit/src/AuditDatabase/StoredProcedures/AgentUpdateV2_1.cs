/*
 * Records an agent status report in the Agent table, running inside SQL Server as a CLR stored
 * procedure. StoredProcedure is the entry point and calls UpdateAgent with isGatewayBased false;
 * other code in the assembly can call UpdateAgent, which is internal, with true. UpdateAgent
 * checks the client version and derives the startup time from uptime when one is given. It then
 * runs a single insert-or-update batch keyed by AgentSid on the context connection and returns the
 * row count. Variables, Input and Output describe the parameter layout to the generic base class
 * through mapping attributes.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

    public class AgentUpdateV2_1 : AuditDatabaseStoredProcedure<AgentUpdateV2_1, AgentUpdateV2_1.Input, AgentUpdateV2_1.Output, AgentUpdateV2_1.Variables> {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, byte[] agentSid, byte[] collectorSid, string auditMachineName, string ipAddress, int updateInterval, DateTime startupTime, [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks, byte state, string stateDescription, byte agentType, string agentVersion, out int count) {
            count = UpdateAgent(clientVersion, agentSid, collectorSid, auditMachineName, ipAddress, updateInterval, ref startupTime, ref upTimeTicks, state, stateDescription, agentType, agentVersion, false);
        }

        /// <summary>
        /// startupTime is passed by ref and is overwritten when upTimeTicks is set, so callers see
        /// the stored value. For example, now 12:00:00 UTC with upTimeTicks 36,000,000,000 (one
        /// hour in 100-ns ticks) gives a startupTime of 11:00:00.
        /// </summary>
        internal static int UpdateAgent(string clientVersion, byte[] agentSid, byte[] collectorSid, string auditMachineName, string ipAddress, int updateInterval, ref DateTime startupTime, ref SqlInt64 upTimeTicks, byte state, string stateDescription, byte agentType, string agentVersion, bool isGatewayBased) {
            // Runs before any time computation or database work.
            CheckVersion(clientVersion);

            // LastUpdateTime comes from the UTC clock of the server process, not from the agent.
            DateTime lastUpdateTime = DateTime.UtcNow;
            if (!upTimeTicks.IsNull) {
                startupTime = lastUpdateTime - TimeSpan.FromTicks(upTimeTicks.Value);
            }
            // The two times are inlined as "yyyy-MM-ddTHH:mm:ss" invariant-culture literals,
            // dropping fractional seconds; {0} is startup and {1} is last update. All other values
            // are bound parameters. The UPDATE branch rewrites every column except AgentSid, and
            // @Count takes @@ROWCOUNT right after the IF/ELSE.
            string query = string.Format(" IF NOT EXISTS(SELECT  [Agent].[AgentSid] " +
                                          " FROM  [Agent] " +
                                          " WHERE  [Agent].[AgentSid]  =  @AgentSid  ) " +
                                          " BEGIN " +
                                          " INSERT INTO  [Agent]  ( " +
                                              "  [Agent].[AgentSid] ," +
                                              "  [Agent].[CollectorSid] ," +
                                              "  [Agent].[AuditMachineName] ," +
                                              "  [Agent].[IPAddress] ," +
                                              "  [Agent].[UpdateInterval] ," +
                                              "  [Agent].[StartupTime] ," +
                                              "  [Agent].[LastUpdateTime] ," +
                                              "  [Agent].[State] ," +
                                              "  [Agent].[StateDescription] ," +
                                              "  [Agent].[AgentType] ," +
                                              "  [Agent].[AgentVersion]," +
                                              "  [Agent].[IsGatewayBased] " +
                                              "  ) VALUES( " +
                                          "  @AgentSid ," +
                                          "  @CollectorSid ," +
                                          "  @AuditMachineName ," +
                                          "  @IPAddress ," +
                                          "  @UpdateInterval ," +
                                          "  '{0}' ," +
                                          "  '{1}' ," +
                                          "  @State ," +
                                          "  @StateDescription ," +
                                          "  @AgentType ," +
                                          "  @AgentVersion," +
                                          "  @IsGatewayBased " +
                                          "  ) " +
                                          " END " +
                                          "ELSE " +
                                          " BEGIN " +
                                          " UPDATE  [Agent] " +
                                          " SET " +
                                              "   [Agent].[AuditMachineName]  =  @AuditMachineName  ," +
                                              "   [Agent].[IPAddress]  =  @IPAddress  ," +
                                              "   [Agent].[UpdateInterval]  =  @UpdateInterval  ," +
                                              "   [Agent].[LastUpdateTime]  =  '{1}'  ," +
                                              "   [Agent].[StartupTime]  =  '{0}'  ," +
                                              "   [Agent].[CollectorSid]  =  @CollectorSid  ," +
                                              "   [Agent].[State]  =  @State  ," +
                                              "   [Agent].[StateDescription]  =  @StateDescription  ," +
                                              "   [Agent].[AgentType]  =  @AgentType  ," +
                                              "   [Agent].[AgentVersion]  =  @AgentVersion  ," +
                                              "  [Agent].[IsGatewayBased]  =  @IsGatewayBased " +
                                          "   WHERE  [Agent].[AgentSid]  =  @AgentSid " +
                                          " END " +
                                          " SET  @Count  =@@ROWCOUNT ", startupTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), lastUpdateTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

            using (SqlCommand command = CreateCommand(query)) {
                SqlParameterCollection parameters = command.Parameters;

                // The state and agentType bytes are cast to the AgentState and AgentType enums
                // before binding. The array passes through SqlHelper.DefineReferenceTableColumn
                // three times, once each for AuditMachineName, StateDescription and AgentVersion
                // with 255. @Count is an Int output that starts at 0.
                parameters.AddRange(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(new SqlParameter[] { InputParameter("@AgentSid", typeof (byte[]), agentSid), InputParameter("@CollectorSid", typeof (byte[]), collectorSid), InputParameter("@AuditMachineName", typeof (string), auditMachineName), InputParameter("@IPAddress", typeof (string), ipAddress), InputParameter("@UpdateInterval", typeof (int), updateInterval), InputParameter("@State", typeof (AgentState), (AgentState)state), InputParameter("@StateDescription", typeof (string), stateDescription), InputParameter("@AgentType", typeof (AgentType), (AgentType)agentType), InputParameter("@AgentVersion", typeof (string), agentVersion), InputParameter("@IsGatewayBased", typeof(bool), isGatewayBased), OutputParameter("@Count", SqlDbType.Int, 0) }, Variables.AuditMachineName, 255), Variables.StateDescription, 255), Variables.AgentVersion, 255));
                // Executes on the context connection and sends any results to the client before
                // the output parameter is read.
                SqlContext.Pipe.ExecuteAndSend(command);

                int returnValue = 0;
                // Reads @Count through the Variables.Count mapping into returnValue, which starts
                // at 0.
                SqlHelper.GetValue(command, Variables.Count, ref returnValue);
                return returnValue;
            }
        }

        /// <summary>
        /// Mapping attributes refer to these members by their implicit integer values (AgentSid 0
        /// through Count 11), so reordering or inserting members changes every mapping.
        /// IsGatewayBased has no member here.
        /// </summary>
        public enum Variables {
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
            [Variable(Direction.Input)] AgentVersion,
            [Variable(Direction.Output)] Count,
        }

        /// <summary>
        /// Mirrors the procedure parameters without clientVersion. UpTimeTicks is a nullable long
        /// to match the SqlInt64 parameter that defaults to null.
        /// </summary>
        public struct Input {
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
            [InputMapping((int)Variables.AgentVersion)] public string AgentVersion;
            
            /// <summary>
            /// Assigns every field; this.AgentType sets the field, not the enum type of the same
            /// name.
            /// </summary>
            public Input(byte[] agentSid, byte[] collectorSid, string auditMachineName, string ipAddress, int updateInterval, DateTime startupTime, long? upTimeTicks, AgentState state, string stateDescription, AgentType agentType, string agentVersion) {
                AgentSid = agentSid;
                CollectorSid = collectorSid;
                AuditMachineName = auditMachineName;
                IPAddress = ipAddress;
                UpdateInterval = updateInterval;
                StartupTime = startupTime;
                UpTimeTicks = upTimeTicks;
                State = state;
                StateDescription = stateDescription;
                this.AgentType = agentType;
                AgentVersion = agentVersion;
            }
        }

        public struct Output {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)] public int Count;
        }
    }
}
