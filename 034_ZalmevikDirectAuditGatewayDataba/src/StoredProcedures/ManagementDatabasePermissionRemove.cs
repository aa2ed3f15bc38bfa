/*
 * Deletes the permission entries of one trustee, matched by SID, and reports how many rows were
 * removed. The caller must pass the version check and the CanChangeManagementDatabasePermission
 * check. A DELETE batch then stores @@ROWCOUNT in the Count output variable, which is read back
 * after the command runs through the SQL pipe.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabasePermissionRemove : GatewayStoredProcedure<ManagementDatabasePermissionRemove, ManagementDatabasePermissionRemove.Input, ManagementDatabasePermissionRemove.Output, ManagementDatabasePermissionRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanChangeManagementDatabasePermission())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabasePermissionRemove stored procedure.");
            }

            // Count is 0 when no row has the given SID, and it is more than 1 if several rows
            // share that SID.
            string sql = Build(
                "DELETE FROM", typeof(ManagementDatabasePermission),
                "WHERE", ManagementDatabasePermission.TrusteeSid, "=", Variables.TrusteeSid,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // The SID is bound as the parameter that Variables.TrusteeSid names in the WHERE
                // clause.
                command.Parameters.AddRange(Parameters(new Input(trusteeSid)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
                // count is zeroed before GetValue, which receives it by ref.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Index 0 is trusteeSid, the first parameter after clientVersion; the count output is
            /// index 1.
            /// </summary>
            [InputMapping(0)]
            public byte[] TrusteeSid;
            public Input(byte[] trusteeSid)
            {
                this.TrusteeSid = trusteeSid;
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
            TrusteeSid,
            [Variable(Direction.Output)]
            Count
        }
    }
}
