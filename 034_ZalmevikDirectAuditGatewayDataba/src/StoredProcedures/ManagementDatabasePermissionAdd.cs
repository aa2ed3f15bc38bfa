/*
 * Adds a permission entry for a trustee, or overwrites the type and access right if the trustee's
 * SID already has an entry. After the version check and a permission check, one T-SQL batch tests
 * for the SID and then inserts or updates. It stores @@ROWCOUNT in the Count output variable,
 * which is read back after the command runs through the SQL pipe.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabasePermissionAdd : GatewayStoredProcedure<ManagementDatabasePermissionAdd, ManagementDatabasePermissionAdd.Input, ManagementDatabasePermissionAdd.Output, ManagementDatabasePermissionAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] trusteeSid, int trusteeType, int accessRight, out int count)
        {
            CheckVersion(clientVersion);
            // Callers who fail CanChangeManagementDatabasePermission get
            // RaiseUnauthorizedException with a message naming this procedure.
            if (!CanChangeManagementDatabasePermission())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabasePermissionAdd stored procedure.");
            }

            // Merge INTO is not supported by SQL CLR.
            // http://support.microsoft.com/kb/2008521
            string sql = Build(
                "IF NOT EXISTS (SELECT 1 FROM", typeof(ManagementDatabasePermission), "WHERE",
                ManagementDatabasePermission.TrusteeSid, "=", Variables.TrusteeSid, ")",
                "BEGIN",
                "INSERT INTO", typeof(ManagementDatabasePermission),
                    "(", List(ManagementDatabasePermission.TrusteeSid, ManagementDatabasePermission.TrusteeType, ManagementDatabasePermission.AccessRight), ") VALUES (",
                        List(Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight), ")",
                "END", "ELSE", "BEGIN",
                    "UPDATE", typeof(ManagementDatabasePermission),
                        List(ToSql("SET", ManagementDatabasePermission.TrusteeType, "=", Variables.TrusteeType), ToSql(ManagementDatabasePermission.AccessRight, "=", Variables.AccessRight)),
                        "WHERE", ManagementDatabasePermission.TrusteeSid, "=", Variables.TrusteeSid,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // The Input values become the parameters that the TrusteeSid, TrusteeType and
                // AccessRight variables name in the batch.
                command.Parameters.AddRange(Parameters(new Input(trusteeSid, trusteeType, accessRight)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
                // count is zeroed before GetValue, which receives it by ref.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Indices follow the parameters after clientVersion: trusteeSid is 0, trusteeType is
            /// 1, accessRight is 2 and the count output is 3.
            /// </summary>
            [InputMapping(0)]
            public byte[] TrusteeSid;
            [InputMapping(1)]
            public int TrusteeType;
            [InputMapping(2)]
            public int AccessRight;
            public Input(byte[] trusteeSid, int trusteeType, int accessRight)
            {
                this.TrusteeSid = trusteeSid;
                this.TrusteeType = trusteeType;
                this.AccessRight = accessRight;
            }
        }

        public struct Output
        {
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Each member names a variable in the SQL text; Input members are bound from the Input
        /// fields, and Count is read back after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Input)]
            TrusteeType,
            [Variable(Direction.Input)]
            AccessRight,
            [Variable(Direction.Output)]
            Count
        }
    }
}
