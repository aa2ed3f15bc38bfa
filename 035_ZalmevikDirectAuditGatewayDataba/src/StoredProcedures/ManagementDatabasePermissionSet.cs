/*
 * Replaces the whole management-database permission table with the access entries deserialized
 * from a caller-supplied buffer, after a version check and a permission check. Trustee SIDs
 * already in the table are read first through ManagementDatabasePermissionList, so the trustees
 * about to disappear can be worked out before anything changes. User accounts for the new entries
 * are then added. A single batch deletes every row and inserts one row per entry inside a
 * transaction. The accounts of removed trustees are dropped only after that batch has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabasePermissionSet : GatewayStoredProcedure<
        ManagementDatabasePermissionSet,
        ManagementDatabasePermissionSet.Input,
        ManagementDatabasePermissionSet.Output,
        ManagementDatabasePermissionSet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Byte[] AceBuffer;

            public Input(Byte[] aceBuffer)
            {
                AceBuffer = aceBuffer;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AceBuffer,

            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Byte[] aceBuffer, out Int32 count)
        {
            CheckVersion(clientVersion);
            if (!CanChangeManagementDatabasePermission())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabasePermissionSet stored procedure.");
            }

            count = 0;
            // The buffer must deserialize to an AceEntry array, and the array's order decides the
            // order of the INSERT statements below.
            AceEntry[] source = (AceEntry[])DeserializeBuffer(aceBuffer, "Zalmevik.DirectAudit.GatewayDatabase.AceEntry");
            List<Byte[]> existingTrusteeSids = new List<Byte[]>();

            // Reads the current table through the list procedure on the context connection, and
            // the callback collects each row's trustee SID.
            Permission.GetExistingTrusteeSids(
                ManagementDatabasePermissionList.Execute("context connection=true", new ManagementDatabasePermissionList.Input()),
                delegate(ManagementDatabasePermissionList.Output o)
                {
                    existingTrusteeSids.Add(o.TrusteeSid);
                    return;
                }
            );

            // Compute the removed trustees that will be removed from the table. We should do this before we update the table.
            IList<Byte[]> removedTrusteeSids = Permission.GetRemovedTrusteeSids(source, existingTrusteeSids);

            UserAccountsAdd.Process(source);

            StringBuilder sqlQueryText = new StringBuilder();
            // Count starts at zero, so an empty entry array still returns 0 after the DELETE has
            // emptied the table.
            sqlQueryText.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sqlQueryText.AppendLine("BEGIN TRANSACTION");
            sqlQueryText.AppendLine("BEGIN TRY");

            sqlQueryText.AppendLine(ToSql("DELETE FROM", typeof(ManagementDatabasePermission)));

            foreach (AceEntry entry in source)
            {
                // Each INSERT adds its @@ROWCOUNT to Count, so three entries that insert one row
                // each leave Count at 3.
                sqlQueryText.AppendLine(
                    ToSql("INSERT INTO", typeof(ManagementDatabasePermission),
                          "(", List((Object)ManagementDatabasePermission.TrusteeSid,
                                    (Object)ManagementDatabasePermission.TrusteeType,
                                    (Object)ManagementDatabasePermission.AccessRight), ") VALUES (",
                          List((Object)entry.TrusteeSid, (Object)entry.TrusteeType.ToString(), (Object)entry.AccessRight.ToString()), ")",
                          "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            sqlQueryText.AppendLine("COMMIT TRANSACTION");
            sqlQueryText.AppendLine("END TRY");
            // On any error the delete and all inserts are rolled back together, Count is reset to
            // 0, and the error is passed on through RethrowError.
            sqlQueryText.AppendLine("BEGIN CATCH");
            sqlQueryText.AppendLine("ROLLBACK TRANSACTION");
            sqlQueryText.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sqlQueryText.AppendLine("EXEC RethrowError");
            sqlQueryText.AppendLine("END CATCH");

            using (SqlCommand command = CreateCommand(sqlQueryText.ToString()))
            {
                command.Parameters.AddRange(Parameters(new Input(aceBuffer)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // Reads the Count output variable back from the command once the batch has run.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // And after the update is done, we will delete the unused accounts
            Permission.RemoveUserAccounts(removedTrusteeSids);
        }
    }
}
