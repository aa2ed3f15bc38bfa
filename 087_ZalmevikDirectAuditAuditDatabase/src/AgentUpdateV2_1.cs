/*
 * Performs the same agent upsert as AgentUpdate and also stores the agent's version string, but
 * the T-SQL is written out as one constant and every parameter is bound by name. The version check
 * and the uptime-based start time come first. The batch then inserts a new AgentSid or updates the
 * existing row and sets @Count from @@ROWCOUNT, and that count is read back into the out parameter
 * after execution. The Input struct and Variables enum fill the base class's type arguments, but
 * the body binds its parameters directly and uses Variables only for the column definitions and
 * for reading Count.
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
    public class AgentUpdateV2_1 : AuditDatabaseStoredProcedure<AgentUpdateV2_1, AgentUpdateV2_1.Input,
        AgentUpdateV2_1.Output, AgentUpdateV2_1.Variables>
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
            string agentVersion,
            out int count)
        {
            // Runs ahead of the clock read and the command, so it sees every call, including those
            // whose uptime would make the subtraction throw.
            CheckVersion(clientVersion);

            // A single UtcNow read feeds both @LastUpdateTime and the derived start time. For a
            // supplied uptime of 600,000,000 ticks (60 seconds), the stored StartupTime is
            // therefore exactly one minute before LastUpdateTime.
            DateTime currentTime = DateTime.UtcNow;
            // This is null when the caller omits the argument, because of the default, and the
            // supplied startupTime is then stored unchanged. Negative or oversized tick counts
            // behave as in AgentUpdate.
            if (!upTimeTicks.IsNull)
            {
                startupTime = currentTime - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // Each fragment is padded with spaces so the concatenation keeps tokens apart. The
            // eleven INSERT columns and eleven VALUES parameters pair up by position, so a column
            // added to one list must go at the same place in the other. Every @name here must
            // match a name given to InputParameter or OutputParameter below. AgentVersion is
            // written on both insert and update, while AgentSid is only matched, never updated.
            const string CommandText = " IF NOT EXISTS(SELECT " +
                                       " [Agent].[AgentSid] " +
                                       " FROM " +
                                       " [Agent] " +
                                       " WHERE " +
                                       " [Agent].[AgentSid] " +
                                       " = " +
                                       " @AgentSid " +
                                       " ) " +
                                       " BEGIN " +
                                       " INSERT INTO " +
                                       " [Agent] " +
                                       " ( " +
                                       "  [Agent].[AgentSid] , " +
                                       "  [Agent].[CollectorSid] , " +
                                       "  [Agent].[AuditMachineName] , " +
                                       "  [Agent].[IPAddress] , " +
                                       "  [Agent].[UpdateInterval] , " +
                                       "  [Agent].[StartupTime] , " +
                                       "  [Agent].[LastUpdateTime] , " +
                                       "  [Agent].[State] , " +
                                       "  [Agent].[StateDescription] , " +
                                       "  [Agent].[AgentType] , " +
                                       "  [Agent].[AgentVersion]  " +
                                       " ) VALUES( " +
                                       "  @AgentSid , " +
                                       "  @CollectorSid , " +
                                       "  @AuditMachineName , " +
                                       "  @IPAddress , " +
                                       "  @UpdateInterval , " +
                                       "  @StartupTime , " +
                                       "  @LastUpdateTime , " +
                                       "  @State , " +
                                       "  @StateDescription , " +
                                       "  @AgentType , " +
                                       "  @AgentVersion  " +
                                       " ) " +
                                       " END " +
                                       " ELSE " +
                                       " BEGIN " +
                                       " UPDATE " +
                                       " [Agent] " +
                                       " SET " +
                                       "  [Agent].[AuditMachineName] = @AuditMachineName , " +
                                       "  [Agent].[IPAddress] = @IPAddress , " +
                                       "  [Agent].[UpdateInterval] = @UpdateInterval , " +
                                       "  [Agent].[LastUpdateTime] = @LastUpdateTime , " +
                                       "  [Agent].[StartupTime] = @StartupTime , " +
                                       "  [Agent].[CollectorSid] = @CollectorSid , " +
                                       "  [Agent].[State] = @State , " +
                                       "  [Agent].[StateDescription] = @StateDescription , " +
                                       "  [Agent].[AgentType] = @AgentType , " +
                                       "  [Agent].[AgentVersion] = @AgentVersion " +
                                       "  WHERE " +
                                       " [Agent].[AgentSid] " +
                                       " = " +
                                       " @AgentSid " +
                                       " END " +
                                       " SET " +
                                       " @Count " +
                                       " =@@ROWCOUNT ";

            using (SqlCommand command = CreateCommand(CommandText))
            {
                // The parameters are bound in the same order as the INSERT columns, with
                // @LastUpdateTime taking currentTime; it has no Variables member and exists only
                // as this named parameter. @Count starts at 0 as an SQL int and receives
                // @@ROWCOUNT, so with one row per AgentSid, a first call inserts, a later call
                // updates, and each reports 1. The three string variables get 255 through
                // DefineReferenceTableColumn, keyed by their Variables members.
                command.Parameters.AddRange(
                    new[]
                    {
                        InputParameter("@AgentSid", typeof(byte[]), agentSid),
                        InputParameter("@CollectorSid", typeof(byte[]), collectorSid),
                        InputParameter("@AuditMachineName", typeof(string), auditMachineName),
                        InputParameter("@IPAddress", typeof(string), ipAddress),
                        InputParameter("@UpdateInterval", typeof(int), updateInterval),
                        InputParameter("@StartupTime", typeof(DateTime), startupTime),
                        InputParameter("@LastUpdateTime", typeof(DateTime), currentTime),
                        InputParameter("@State", typeof(AgentState), (AgentState)state),
                        InputParameter("@StateDescription", typeof(string), stateDescription),
                        InputParameter("@AgentType", typeof(AgentType), (AgentType)agentType),
                        InputParameter("@AgentVersion", typeof(string), agentVersion),
                        OutputParameter("@Count", System.Data.SqlDbType.Int, 0)
                    }
                        .DefineReferenceTableColumn(Variables.AuditMachineName, 255)
                        .DefineReferenceTableColumn(Variables.StateDescription, 255)
                        .DefineReferenceTableColumn(Variables.AgentVersion, 255));
                // Runs the batch and sends anything it produces to the client; the output
                // parameter holds its value only after this returns.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Assigned first because count is an out parameter and GetValue takes it by ref;
                // it keeps 0 unless GetValue overwrites it.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Mirrors the procedure's arguments with one field per input variable, including
        /// UpTimeTicks, which has no parameter in CommandText.
        /// </summary>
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
            [InputMapping((int)Variables.AgentVersion)] public string AgentVersion;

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
                string agentVersion)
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
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The @ names in CommandText and in the parameter array are literal strings, so renaming a
        /// member here leaves them unchanged.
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
            [Variable(Direction.Input)] AgentVersion,

            /// <summary>
            /// This is the member passed to GetValue when the batch's row count is copied into the
            /// out parameter.
            /// </summary>
            [Variable(Direction.Output)] Count
        }
    }
}
