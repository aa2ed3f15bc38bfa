/*
 * Lists the trusted agent ids registered for one audit store. After the client version check it
 * runs a parameterized SELECT on the store id and streams the rows through the SQL CLR pipe. The
 * Output struct maps the single column those rows carry.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentList : GatewayStoredProcedure<AuditStoreTrustedAgentList, AuditStoreTrustedAgentList.Input, AuditStoreTrustedAgentList.Output, AuditStoreTrustedAgentList.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                this.AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(AuditStoreTrustedAgent), AuditStoreTrustedAgent.Id)]
            public string Id;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            CheckVersion(clientVersion);

            // There is no ORDER BY, so rows come back in no guaranteed order. A store with no
            // agents yields an empty result set rather than an error.
            string sql = Build("SELECT", AuditStoreTrustedAgent.Id, "FROM", typeof(AuditStoreTrustedAgent),
                                "WHERE", AuditStoreTrustedAgent.AuditStoreId, "=", Variables.AuditStoreId);
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
