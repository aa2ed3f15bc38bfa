/*
 * Adds one trusted agent id to an audit store and reports the number of rows inserted. After the
 * version check, the caller needs either the general right to manage audited machines or that
 * right for this particular store. A single INSERT stores the pair and copies @@ROWCOUNT into an
 * output variable, which is read into count. A successful insert into a store with an active
 * database refreshes the installation's last-update stamp.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentAdd : GatewayStoredProcedure<AuditStoreTrustedAgentAdd, AuditStoreTrustedAgentAdd.Input, AuditStoreTrustedAgentAdd.Output, AuditStoreTrustedAgentAdd.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public string Id;

            public Input(int auditStoreId, string id)
            {
                this.AuditStoreId = auditStoreId;
                this.Id = id;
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
            Id,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string id, out int count)
        {
            CheckVersion(clientVersion);
            // Either permission alone is enough; the error path is reached only when both are
            // missing.
            if (!CanManageAuditedMachine && !CanManageAuditStoreAuditedMachine(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedAgentAdd stored procedure.");
            }

            string sql = Build("INSERT INTO", typeof(AuditStoreTrustedAgent),
                                "(", List(AuditStoreTrustedAgent.AuditStoreId, AuditStoreTrustedAgent.Id), ")",
                                "VALUES",
                                "(", List(Variables.AuditStoreId, Variables.Id), ")", 
                                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(sql))
            {
                // Before the parameters are added, SqlHelper.DefineReferenceTableColumn is applied
                // to the Id parameter, with the table's Id column as the reference.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(auditStoreId, id)), Variables.Id, AuditStoreTrustedAgent.Id));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Count starts at 0 so it stays 0 if GetValue leaves it unchanged; a successful
                // insert sets it to 1.
                count = 0;
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }

            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }
    }
}
