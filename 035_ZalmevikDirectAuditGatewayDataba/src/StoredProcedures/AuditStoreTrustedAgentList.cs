/*
 * Lists the trusted agent ids registered for one audit store. After the version check, a `SELECT`
 * filtered by store id is built and the id is bound from `Input`. The rows are sent directly to
 * the caller through the SQL CLR pipe. Nothing is read back into the procedure.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentList : GatewayStoredProcedure<AuditStoreTrustedAgentList, AuditStoreTrustedAgentList.Input, AuditStoreTrustedAgentList.Output, AuditStoreTrustedAgentList.Variables>
    {
        /// <summary>
        /// The only variable is the input store id, and this procedure has no output variables.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId = 0
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreId)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The agent id is carried as a string.
            /// </summary>
            [ColumnMapping(typeof(AuditStoreTrustedAgent), (int)AuditStoreTrustedAgent.Id)]
            public string Id;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            CheckVersion(clientVersion);
            // Returns one row per agent linked to the store id. A store with no agents yields an
            // empty result set rather than an error.
            string sql = Build(
                "SELECT",
                AuditStoreTrustedAgent.Id,
                "FROM",
                typeof(AuditStoreTrustedAgent),
                "WHERE",
                AuditStoreTrustedAgent.AuditStoreId,
                "=",
                Variables.AuditStoreId);

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
