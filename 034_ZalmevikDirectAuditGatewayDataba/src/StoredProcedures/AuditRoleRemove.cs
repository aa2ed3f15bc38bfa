/*
 * Deletes the audit role with the given id and returns in count the number of rows removed, which
 * is 0 when no row has that id. The client version and the right to manage audit roles are checked
 * first. Then the DELETE and a SET that captures @@ROWCOUNT are built, the id is bound, the batch
 * runs through the SQL pipe, and Count is read back.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using AuditRole = Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditRole;
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRoleRemove :
        GatewayStoredProcedure<AuditRoleRemove, AuditRoleRemove.Input, AuditRoleRemove.Output, AuditRoleRemove.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, int id, out int count)
        {
            CheckVersion(clientVersion);
            // Unlike adding a role, removing one has no exception for predefined roles: only the
            // right to manage audit roles allows it.
            if (!CanManageAuditRole)
                RaiseUnauthorizedException("You have no permission to execute AuditRoleRemove stored procedure.");
            var procSetupSql = Build(
                "DELETE FROM", typeof(AuditRole),
                "WHERE", AuditRole.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (var procedure = CreateCommand(procSetupSql))
            {
                procedure.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(procedure);
                // count must be assigned before it can be passed by ref to GetValue.
                count = 0;
                procedure.GetValue(Variables.Count, ref count);
            }                
        }

        public struct Input
        {
            [InputMapping(0)]
            public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Output)]
            Count
        }
    }
}
