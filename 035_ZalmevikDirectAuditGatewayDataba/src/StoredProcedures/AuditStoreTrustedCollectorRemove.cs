/*
 * Deletes one trusted-collector row of an audit store and reports how many rows went. After the
 * version check it requires either the general collector-management right or the right for this
 * store. It then builds a DELETE whose @@ROWCOUNT is captured into the Count variable, runs it
 * through the SQL context pipe with parameters built from Input, and reads Count back. The
 * installation's last-update mark changes only when a row was removed and the store has an active
 * database.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedCollectorRemove : GatewayStoredProcedure<AuditStoreTrustedCollectorRemove, AuditStoreTrustedCollectorRemove.Input, AuditStoreTrustedCollectorRemove.Output, AuditStoreTrustedCollectorRemove.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreId)]public int AuditStoreId;
            [InputMapping((int)Variables.Id)]public string Id;
            public Input(int auditStoreId, string id)
            {
                this.AuditStoreId = auditStoreId;
                this.Id = id;
            }
        }
        public struct Output
        {
            [OutputMapping((int)Variables.Count,SqlDbType.Int)]public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Input)] AuditStoreId,
            [Variable(Direction.Input)] Id,
            [Variable(Direction.Output)] Count,
        }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            int auditStoreId,
            string id,
            out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageCollector && !CanManageAuditStoreCollector(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedCollectorRemove stored procedure.");
            }

            // The SET comes straight after the DELETE so that @@ROWCOUNT is copied before any
            // other statement resets it. Count is 0 when no row matches both the store id and the
            // collector id.
            string sql = Build("DELETE FROM", typeof(AuditStoreTrustedCollector),
                "WHERE", AuditStoreTrustedCollector.AuditStoreId,"=", Variables.AuditStoreId,
                "AND", AuditStoreTrustedCollector.Id,"=", Variables.Id,
                "SET",Variables.Count,"=@@ROWCOUNT");

            using(SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, id)));
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Removing nothing, for example an id that is not in the list, leaves count at 0 and
            // the last-update mark unchanged.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }        
    }
}
