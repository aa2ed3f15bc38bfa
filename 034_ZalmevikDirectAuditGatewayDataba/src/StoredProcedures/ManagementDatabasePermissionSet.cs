/*
 * Replaces the whole management database permission table with the entries decoded from aceBuffer
 * and returns how many were inserted. Before the table changes, it reads the current trustee SIDs
 * through ManagementDatabasePermissionList and works out which of them the new set drops. It then
 * adds user accounts for the new entries, runs one transactional batch that deletes every row and
 * inserts each entry, and reads back Count. Finally it passes the dropped SIDs to
 * Permission.RemoveUserAccounts.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabasePermissionSet : GatewayStoredProcedure<ManagementDatabasePermissionSet, ManagementDatabasePermissionSet.Input, ManagementDatabasePermissionSet.Output, ManagementDatabasePermissionSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanChangeManagementDatabasePermission())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabasePermissionSet stored procedure.");
            }

            count = 0;
            // The buffer has to deserialize to an AceEntry array; the cast fails for any other
            // type.
            AceEntry[] aceEntries = (AceEntry[])DeserializeBuffer(aceBuffer);

            // Replace current permission with AceEntries
            List<byte[]> existingTrusteeSids = new List<byte[]>();
            // The existing SIDs must be read here, before the batch's DELETE empties the table, or
            // the removed list could not be worked out.
            Permission.GetExistingTrusteeSids(
                ManagementDatabasePermissionList.Execute("context connection=true", new ManagementDatabasePermissionList.Input()),
                o => existingTrusteeSids.Add(o.TrusteeSid));
            IList<byte[]> removedTrusteeSids = Permission.GetRemovedTrusteeSids(aceEntries, existingTrusteeSids);

            // Add new user accounts if any.
            UserAccountsAdd.Process(aceEntries);

            // T-SQL won't catch SqlException.
            // http://stackoverflow.com/questions/3007602/sqlexception-messages-are-not-caught-in-a-try-catch-block-raiserror
            StringBuilder text = new StringBuilder();
            // Count is set to 0 first, so an empty entry list still returns 0; in that case the
            // DELETE leaves the table with no rows.
            text.AppendLine(ToSql("SET", Variables.Count, "= 0"));

            // Insert new ACE entries.
            text.AppendLine("BEGIN TRANSACTION");
            text.AppendLine("BEGIN TRY");
            text.AppendLine(ToSql("DELETE FROM", typeof(ManagementDatabasePermission)));
            foreach (AceEntry ace in aceEntries)
            {
                // Each entry's SID, type and right are written into the SQL text, and every INSERT
                // adds its @@ROWCOUNT to Count; three entries give Count 3 on commit.
                text.AppendLine(ToSql(
                    "INSERT INTO",
                    typeof(ManagementDatabasePermission),
                    "(", List(ManagementDatabasePermission.TrusteeSid, ManagementDatabasePermission.TrusteeType, ManagementDatabasePermission.AccessRight),
                    ") VALUES (", List(ace.TrusteeSid, ace.TrusteeType.ToString(), ace.AccessRight.ToString()), ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            text.AppendLine("COMMIT TRANSACTION");
            text.AppendLine("END TRY");
            text.AppendLine("BEGIN CATCH");
            // On any error inside TRY, the delete and all inserts are rolled back together, Count
            // returns to 0 and RethrowError passes the error on.
            text.AppendLine("ROLLBACK TRANSACTION");
            text.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            text.AppendLine("EXEC RethrowError");
            text.AppendLine("END CATCH");

            string sql = text.ToString();

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(aceBuffer)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
                // Count is read only after the whole batch has run, so it holds either the
                // committed insert total or 0.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // Runs after the command returns, using the SIDs computed before the table was
            // replaced.
            Permission.RemoveUserAccounts(removedTrusteeSids);
        }

        public struct Input
        {
            [InputMapping(0)]
            public byte[] AceBuffer;
            public Input(byte[] aceBuffer)
            {
                AceBuffer = aceBuffer;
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
            AceBuffer,
            [Variable(Direction.Output)]
            Count
        }
    }
}
