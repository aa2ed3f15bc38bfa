/*
 * Replaces the whole permission list of one audit role with the entries sent in a serialized
 * buffer, after checking the client version and the caller's right to change that role. The
 * current trustee SIDs are read first so the ones dropped by the new list can be found. New
 * accounts are then registered, and one transactional batch deletes the role's rows and inserts
 * the new ones while counting them. Only after that batch returns are the dropped accounts
 * cleared, and the row count goes back through the output parameter.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditRolePermissionSet : GatewayStoredProcedure<AuditRolePermissionSet, AuditRolePermissionSet.Input, AuditRolePermissionSet.Output, AuditRolePermissionSet.Variables>
    {
        /// <summary>
        /// Parameters:
        /// @ClientVersion nvarchar(50),
        /// @RoleId    int,
        /// @AceBuffer varbinary(max)
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int roleId, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);

            // The permission check runs before anything is read or written, so a refused caller
            // changes nothing.
            if (!CanChangeAuditRolePermission(roleId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRolePermissionSet stored procedure.");
            }

            // The buffer must hold a serialized AceEntry array; each entry supplies one trustee
            // SID, its trustee type and its access right.
            AceEntry[] permission = (AceEntry[])DeserializeBuffer(aceBuffer, "Zalmevik.DirectAudit.GatewayDatabase.AceEntry");

            // Process accounts
            List<byte[]> existingTrusteeSids = new List<byte[]>();
            // The old trustee list must be read before the DELETE below runs, because once the old
            // rows are gone the removed trustees can no longer be found.
            Permission.GetExistingTrusteeSids(AuditRolePermissionList.Execute("context connection=true", new AuditRolePermissionList.Input(roleId)),
                o => existingTrusteeSids.Add(o.TrusteeSid));

            IList<byte[]> removedTrusteeSids = Permission.GetRemovedTrusteeSids(permission, existingTrusteeSids);

            // Add account to database
            UserAccountsAdd.Process(permission);

            StringBuilder sql = new StringBuilder();
            // Each INSERT adds @@ROWCOUNT to this counter, so three entries that each insert one
            // row leave it at 3. An empty entry list deletes all of the role's rows and leaves it
            // at 0.
            sql.AppendLine(ToSql("SET", Variables.@Count, "= 0"));
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");
            // The delete clears the role's old rows, so the role ends up with exactly the rows in
            // the new list and not a merge with the old ones.
            sql.AppendLine(ToSql("DELETE FROM", typeof(AuditRolePermission), "WHERE", AuditRolePermission.RoleId, "=", Variables.RoleId));
            foreach (AceEntry item in permission)
            {
                sql.AppendLine(ToSql("INSERT INTO", typeof(AuditRolePermission), "(", List(AuditRolePermission.RoleId, AuditRolePermission.TrusteeSid, AuditRolePermission.TrusteeType, AuditRolePermission.AccessRight),
                    ") VALUES (", List(Variables.RoleId, item.TrusteeSid, item.TrusteeType.ToString(), item.AccessRight.ToString()), ")",
                    "SET", Variables.@Count, "=", Variables.@Count, "+@@ROWCOUNT"));
            }
            sql.AppendLine("COMMIT TRANSACTION");
            sql.AppendLine("END TRY");
            // If any statement fails, the delete and every insert are rolled back together, the
            // counter is reset to 0 and the error is raised again to the caller.
            sql.AppendLine("BEGIN CATCH");
            sql.AppendLine("ROLLBACK TRANSACTION");
            sql.AppendLine(ToSql("SET", Variables.@Count, "= 0"));
            sql.AppendLine("EXEC RethrowError");
            sql.AppendLine("END CATCH");

            string sqlText = sql.ToString();

            using (SqlCommand command = CreateCommand(sqlText))
            {
                // Only RoleId and AceBuffer are bound as parameters; Count is an output variable
                // that the batch itself sets.
                command.Parameters.AddRange(Parameters(new Input(roleId, aceBuffer)));
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                // Reads the final counter value back from the command's output variable after the
                // batch has run.
                SqlHelper.GetValue(command, Variables.@Count, ref count);
            }

            // Clean cached
            Permission.RemoveUserAccounts(removedTrusteeSids);
        }

        public struct Input
        {
            [InputMapping(0)]
            public int RoleId;

            [InputMapping(1)]
            public byte[] AceBuffer;
            
            public Input(int roleId, byte[] aceBuffer)
            {
                this.RoleId = roleId;
                this.AceBuffer = aceBuffer;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The two Input entries are fed from the Input struct, and Count is the one value the
        /// batch writes back.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            RoleId,

            [Variable(Direction.Input)]
            AceBuffer,

            [Variable(Direction.Output)]
            Count
        }
    }
}
