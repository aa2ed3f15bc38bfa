/*
 * Replaces the whole trusted-agent list of one audit store with the entries deserialized from
 * agentBuffer. After the version and permission checks, one T-SQL batch is put together: it zeroes
 * the count, deletes every row of the store and inserts one row per agent, all inside a
 * transaction. The transaction's catch block rolls back, resets the count and rethrows. Each agent
 * id travels as its own NVarChar parameter, added next to the mapped inputs. When the store has an
 * active audit store database, SetInstallationLastUpdate runs after the batch, whatever the count.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentSet : GatewayStoredProcedure<AuditStoreTrustedAgentSet, AuditStoreTrustedAgentSet.Input, AuditStoreTrustedAgentSet.Output, AuditStoreTrustedAgentSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] agentBuffer, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageAuditedMachine && !CanManageAuditStoreAuditedMachine(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedAgentSet stored procedure.");
            }
            // count is assigned early because it is an out parameter and is later passed by ref to
            // GetValue.
            count = 0;

            TrustedComputerEntry[] agents = (TrustedComputerEntry[])DeserializeBuffer(agentBuffer);
            
            StringBuilder commands = new StringBuilder();
            // Count starts at zero so the per-insert additions have a base; the DELETE's own row
            // count is never added.
            commands.AppendLine(ToSql(
                "SET", Variables.Count, "= 0"));
            commands.AppendLine("BEGIN TRANSACTION");
            commands.AppendLine("BEGIN TRY");
            // Clearing every row of the store first gives replace-all behaviour: agents absent
            // from the buffer disappear.
            commands.AppendLine(ToSql(
                "DELETE FROM", typeof(AuditStoreTrustedAgent), 
                "WHERE", AuditStoreTrustedAgent.AuditStoreId, "=", Variables.AuditStoreId));
            List<SqlParameter> agentParameters = new List<SqlParameter>();
            // With an empty array the batch only deletes, and Count stays 0.
            foreach (TrustedComputerEntry agent in agents)
            {
                // The name is taken before the Add, so indexes run from 0: three agents give
                // @TrustedAgentId0, @TrustedAgentId1 and @TrustedAgentId2.
                string agentParameterName = "@TrustedAgentId" + agentParameters.Count;
                SqlParameter agentParameter = new SqlParameter(agentParameterName, System.Data.SqlDbType.NVarChar);
                // A null id is stored as an empty string rather than a null value.
                agentParameter.Value = agent.Id ?? string.Empty;
                agentParameters.Add(agentParameter);
                // Each insert adds its own @@ROWCOUNT, so three successful inserts leave Count at
                // 3.
                commands.AppendLine(ToSql(
                    "INSERT INTO", typeof(AuditStoreTrustedAgent), "(", List(AuditStoreTrustedAgent.AuditStoreId, AuditStoreTrustedAgent.Id), 
                    ") VALUES (", List(Variables.AuditStoreId, agentParameterName),
                    ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            commands.AppendLine("COMMIT TRANSACTION");
            commands.AppendLine("END TRY");
            // On any error inside the TRY, the delete and inserts are undone together, and Count
            // goes back to 0 before RethrowError raises the error again.
            commands.AppendLine("BEGIN CATCH");
            commands.AppendLine("ROLLBACK TRANSACTION");
            commands.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            commands.AppendLine("EXEC RethrowError");
            commands.AppendLine("END CATCH");
            string statement = commands.ToString();
            using (SqlCommand command = CreateCommand(statement))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, agentBuffer)));
                // The per-agent parameters must sit on the same command, or the names used in the
                // batch would not resolve.
                command.Parameters.AddRange(agentParameters.ToArray());
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
            }
            if (HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            [InputMapping(1)]
            public byte[] AgentBuffer;

            public Input(int auditStoreId, byte[] agentBuffer)
            {
                AuditStoreId = auditStoreId;
                AgentBuffer = agentBuffer;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,

            [Variable(Direction.Input)]
            AgentBuffer,

            [Variable(Direction.Output)]
            Count
        }
    }
}
