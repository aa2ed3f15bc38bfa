/*
 * Replaces the whole permission list of an audit store with the entries in a serialized buffer.
 * After the version and permission checks, it deserializes the buffer into AceEntry values. It
 * then runs AuditStorePermissionList in-process to learn which trustee sids exist now and works
 * out the removed sids from those and the new entries. Next it registers the new sids in the user
 * account table and runs one transactional batch that deletes every row of the store and inserts
 * one row per entry. Finally it reads back the inserted count and removes user accounts for the
 * removed sids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStorePermissionSet : GatewayStoredProcedure<AuditStorePermissionSet, AuditStorePermissionSet.Input, AuditStorePermissionSet.Output, AuditStorePermissionSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeAuditStorePermission(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStorePermissionSet stored procedure.");
            }

            count = 0;

            // The buffer must deserialize to an AceEntry array. Any other type makes this cast
            // throw before anything is written.
            AceEntry[] aces = (AceEntry[])DeserializeBuffer(aceBuffer);

            var existingTrusteeSids = new List<Byte[]>();

            // The current sids must be read before the batch below runs, because its DELETE
            // removes the rows this comparison needs.
            Permission.GetExistingTrusteeSids(
                StoredProcedure<AuditStorePermissionList, AuditStorePermissionList.Input, AuditStorePermissionList.Output, AuditStorePermissionList.Variables>
                    .Execute("context connection=true", new AuditStorePermissionList.Input(auditStoreId)),
                o => existingTrusteeSids.Add(o.TrusteeSid)
            );

            IList<byte[]> removedTrusteeSids = Permission.GetRemovedTrusteeSids(aces, existingTrusteeSids);

            // add or refresh the sid records in the user account table
            UserAccountsAdd.Process(aces);

            // compose a transaction sql to apply the changes
            StringBuilder sb = new StringBuilder();
            // Count starts at 0 and each INSERT adds its @@ROWCOUNT. For example, three entries
            // that insert normally end with Count = 3. The DELETE does not change Count.
            sb.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sb.AppendLine("BEGIN TRANSACTION");
            sb.AppendLine("BEGIN TRY");
            sb.AppendLine(ToSql(
                "DELETE FROM", typeof(AuditStorePermission),
                "WHERE",
                AuditStorePermission.AuditStoreId, "=", Variables.AuditStoreId
                ));

            // Entry values are written into the batch text as literals, while the store id stays a
            // parameter. An empty entry list leaves just the DELETE, which clears the store's
            // permissions and leaves Count at 0.
            foreach (var trustee in aces)
            {
                sb.AppendLine(ToSql(
                    "INSERT INTO", typeof(AuditStorePermission),
                    "(",
                        List(
                            AuditStorePermission.AuditStoreId,
                            AuditStorePermission.TrusteeSid,
                            AuditStorePermission.TrusteeType,
                            AuditStorePermission.AccessRight
                        ),
                    ") VALUES (",
                        List(
                            Variables.AuditStoreId,
                            trustee.TrusteeSid,
                            trustee.TrusteeType.ToString(),
                            trustee.AccessRight.ToString()
                        ),
                    ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"
                    ));
            }

            sb.AppendLine("COMMIT TRANSACTION");
            sb.AppendLine("END TRY");
            // On any error inside the TRY block, the whole delete-and-insert is rolled back, Count
            // is reset to 0, and the error is passed on through RethrowError.
            sb.AppendLine("BEGIN CATCH");
            sb.AppendLine("ROLLBACK TRANSACTION");
            sb.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            sb.AppendLine("EXEC RethrowError");
            sb.AppendLine("END CATCH");

            string commandText = sb.ToString();
            
            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, aceBuffer)));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }

            // remove the removed trustee sids from the user account table
            Permission.RemoveUserAccounts(removedTrusteeSids);
        }

        public struct Input
        {
            [InputMapping(Ordinal = 0)]
            public int AuditStoreId;
            [InputMapping(Ordinal = 1)]
            public byte[] AceBuffer;

            public Input(int auditStoreId, byte[] aceBuffer)
            {
                AuditStoreId = auditStoreId;
                AceBuffer = aceBuffer;
            }
        }

        public struct Output
        {
            [OutputMapping(Ordinal = 2, DbType = SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            AceBuffer,
            [Variable(Direction.Output)]
            Count
        }
    }
}
