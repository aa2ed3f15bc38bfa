/*
 * Streams the collector ids registered for one audit store back to the caller as a result set
 * through SqlContext.Pipe. Unlike the add and remove procedures, it runs only the client version
 * check before querying, and it returns no count.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedCollectorList : GatewayStoredProcedure<AuditStoreTrustedCollectorList, AuditStoreTrustedCollectorList.Input, AuditStoreTrustedCollectorList.Output, AuditStoreTrustedCollectorList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            CheckVersion(clientVersion);
            
            // An audit store with no trusted collectors yields an empty result set, not an error.
            string statement = Build(
                "SELECT", AuditStoreTrustedCollector.Id,
                "FROM", typeof(AuditStoreTrustedCollector),
                "WHERE", AuditStoreTrustedCollector.AuditStoreId, "=", Variables.AuditStoreId);
            using (SqlCommand command = CreateCommand(statement))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Index 0 follows auditStoreId in the signature; clientVersion is not numbered.
            /// </summary>
            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        /// <summary>
        /// This struct gives the shape of each returned row, the Id column of the trusted-collector
        /// table, rather than an output parameter.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditStoreTrustedCollector), 1)]
            public string Id;
        }

        /// <summary>
        /// AuditStoreId is the only variable because the query only filters and sets no output
        /// value.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
        }
    }
}
