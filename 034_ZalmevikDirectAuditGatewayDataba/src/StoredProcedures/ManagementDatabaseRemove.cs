/*
 * Deletes one management database row by id and, when a row was removed, marks the installation as
 * updated. The caller needs CanManageManagementDatabaseList or CanRemoveDatabase. The DELETE batch
 * stores @@ROWCOUNT in Count, which is read back after the command runs through the SQL pipe and
 * decides whether SetInstallationLastUpdate is called.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabaseRemove : GatewayStoredProcedure<ManagementDatabaseRemove, ManagementDatabaseRemove.Input, ManagementDatabaseRemove.Output, ManagementDatabaseRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out int count)
        {
            CheckVersion(clientVersion);
            // The caller is refused only when both checks fail; CanManageManagementDatabaseList or
            // CanRemoveDatabase alone lets the caller through.
            if (!CanManageManagementDatabaseList && !CanRemoveDatabase())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseRemove stored procedure.");
            }

            string sql = Build(
                "DELETE FROM", typeof(ManagementDatabase),
                "WHERE", ManagementDatabase.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(id)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
                // count is zeroed before GetValue, which receives it by ref.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Database is removed, update installation last update.
            if (count > 0)
            {
                // An id with no matching row gives count 0, so the installation's last update is
                // left unchanged.
                SetInstallationLastUpdate();
            }
        }

        public struct Input
        {
            /// <summary>
            /// Index 0 is id, the first parameter after clientVersion; the count output is index 1.
            /// </summary>
            [InputMapping(0)]
            public int Id;
            public Input(int id)
            {
                this.Id = id;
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
