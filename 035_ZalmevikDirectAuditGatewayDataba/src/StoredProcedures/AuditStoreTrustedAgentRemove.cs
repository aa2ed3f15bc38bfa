/*
 * Deletes trusted-agent rows of an audit store that match a given id, as a SQL CLR stored
 * procedure. It runs the same version and audited-machine permission checks as the add procedure.
 * A parameterized DELETE stores @@ROWCOUNT in the Count variable, and that value is returned
 * through the out parameter. Only a nonzero count for a store with an active database leads to
 * SetInstallationLastUpdate.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreTrustedAgentRemove :
        GatewayStoredProcedure<AuditStoreTrustedAgentRemove, AuditStoreTrustedAgentRemove.Input, AuditStoreTrustedAgentRemove.Output, AuditStoreTrustedAgentRemove.Variables>
    {
        #region Stored Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string id, out int count)
        {
            CheckVersion(clientVersion);
            if (CanManageAuditedMachine == false && CanManageAuditStoreAuditedMachine(auditStoreId) == false)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreTrustedAgentRemove stored procedure.");
            }
            
            // Both columns must match, so the same id under another audit store is left untouched.
            // @@ROWCOUNT is read straight after the DELETE, before any other statement can change
            // it.
            string text = Build(
                "DELETE FROM", typeof(AuditStoreTrustedAgent),
                "WHERE", AuditStoreTrustedAgent.AuditStoreId, "=", Variables.AuditStoreId, "AND",
                    AuditStoreTrustedAgent.Id, "=", Variables.Id, "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(text))
            {
                // The parameters go in directly, without the DefineReferenceTableColumn step that
                // the add procedure applies to Id.
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, id)));
                SqlContext.Pipe.ExecuteAndSend(command);

                count = default(int);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Removing an id that is not present leaves count at 0 and skips the installation
            // update.
            if ((count > 0) && HasActiveAuditStoreDatabase(auditStoreId))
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
            public string Id;

            public Input(int auditStoreId, string id)
            {
                AuditStoreId = auditStoreId;
                Id = id;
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
            Count,
        }

        #endregion
    }
}
