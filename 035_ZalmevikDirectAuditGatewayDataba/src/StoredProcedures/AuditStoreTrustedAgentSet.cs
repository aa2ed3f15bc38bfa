/*
 * Replaces the whole trusted-agent list of an audit store in one SQL batch. The agent buffer is
 * deserialized into TrustedComputerEntry items, and a T-SQL script is built that deletes the
 * store's rows and inserts one row per entry, all inside a transaction wrapped in TRY/CATCH. Count
 * adds up @@ROWCOUNT after each insert. On any error the transaction is rolled back, Count is
 * reset to 0 and RethrowError is executed. Afterwards the installation update is recorded whenever
 * the store has an active database.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentSet :
        GatewayStoredProcedure<AuditStoreTrustedAgentSet, AuditStoreTrustedAgentSet.Input, AuditStoreTrustedAgentSet.Output, AuditStoreTrustedAgentSet.Variables>
    {
        #region Stored Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] agentBuffer, out int count)
        {
            CheckVersion(clientVersion);
            if (CanManageAuditedMachine == false && CanManageAuditStoreAuditedMachine(auditStoreId) == false)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedAgentSet stored procedure.");
            }
            // Assigned early so the out parameter already has a value when GetValue reads into it
            // by ref.
            count = default(int);

            TrustedComputerEntry[] agentList = (TrustedComputerEntry[])DeserializeBuffer(agentBuffer, typeof(TrustedComputerEntry).FullName);

            StringBuilder builder = new StringBuilder();
            // Count starts at 0 in SQL so each insert can add to it; the DELETE adds nothing, so
            // Count reports inserted rows only.
            builder.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            builder.AppendLine("BEGIN TRANSACTION");
            builder.AppendLine("BEGIN TRY");
            builder.AppendLine(
                ToSql(
                    "DELETE FROM", typeof(AuditStoreTrustedAgent),
                    "WHERE", AuditStoreTrustedAgent.AuditStoreId, "=", Variables.AuditStoreId));
            // An empty list yields a script that only deletes, so the store ends with no trusted
            // agents and Count stays 0.
            foreach (TrustedComputerEntry agent in agentList)
            {
                // Each id is placed in the SQL text as a literal rather than a parameter, so
                // single quotes are doubled to keep the id within one quoted string: a'b becomes
                // 'a''b'.
                string agentId = Convert.ToString((object)agent.Id).Replace("'", "''");
                // Example: with three entries Count goes 0, 1, 2, 3.
                builder.AppendLine(ToSql(
                    "INSERT INTO", typeof(AuditStoreTrustedAgent), "(", List(AuditStoreTrustedAgent.AuditStoreId, AuditStoreTrustedAgent.Id), ") VALUES (", List(Variables.AuditStoreId, string.Format("'{0}'", agentId)), ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            builder.AppendLine("COMMIT TRANSACTION");
            builder.AppendLine("END TRY");
            builder.AppendLine("BEGIN CATCH");
            // Rolling back restores the rows the DELETE removed, and Count returns to 0 so the
            // caller never receives a partial total.
            builder.AppendLine("ROLLBACK TRANSACTION");
            builder.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            builder.AppendLine("EXEC RethrowError");
            builder.AppendLine("END CATCH");

            string text = builder.ToString();
            using (SqlCommand command = CreateCommand(text))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, agentBuffer)));
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Unlike the add and remove procedures, this condition does not depend on count.
            if (HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
        #endregion

        #region Types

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
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,

            [Variable(Direction.Input)]
            AgentBuffer,

            [Variable(Direction.Output)]
            Count,
        }

        #endregion
    }
}
