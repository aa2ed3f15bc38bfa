/*
 * Returns the trusted collector ids of one audit store as a result set. After the version check it
 * selects the Id column filtered by store id. The rows go straight to the caller through
 * SqlContext.Pipe, and the procedure has no output parameters.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedCollectorList :
        GatewayStoredProcedure<AuditStoreTrustedCollectorList, AuditStoreTrustedCollectorList.Input, AuditStoreTrustedCollectorList.Output, AuditStoreTrustedCollectorList.Variables>
    {
        #region Stored Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            CheckVersion(clientVersion);

            // An audit store id with no rows gives an empty result set, not an error.
            string text = Build(
                "SELECT", AuditStoreTrustedCollector.Id,
                "FROM", typeof(AuditStoreTrustedCollector),
                "WHERE", AuditStoreTrustedCollector.AuditStoreId, "=", Variables.AuditStoreId);

            using (var command = CreateCommand(text))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                // ExecuteAndSend streams the query's rows to the client instead of returning them
                // to this code.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion

        #region Types

        public struct Input
        {
            [InputMapping(0)]
            public int AuditStoreId;

            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Describes each returned row by pointing at the Id column of
            /// AuditStoreTrustedCollector.
            /// </summary>
            [ColumnMapping(typeof(AuditStoreTrustedCollector), (int)AuditStoreTrustedCollector.Id)]
            public string Id;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
        }

        #endregion
    }
}
