/*
 * Replaces the whole InstallationPermission table with the entries in a serialized ACE buffer and
 * keeps user accounts in step with that change. After the version and permission checks, the
 * buffer is deserialized into AceEntry objects. The current permissions are read through
 * InstallationPermissionList on the context connection, and the trustee SIDs that the new list
 * drops are worked out. User accounts are then updated from the new entries. One batch then
 * deletes every row and inserts each entry inside a transaction, and the total inserted count is
 * read back. Last, user accounts are removed for the dropped trustees.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// DirectAudit SQLCLR stored procedure.
    /// The InstallationPermissionSet procedure could be used with any SQL client or ADO.NET.
    /// </summary>
    public class InstallationPermissionSet : GatewayStoredProcedure<InstallationPermissionSet, InstallationPermissionSet.Input, InstallationPermissionSet.Output
        , InstallationPermissionSet.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The InstallationPermissionSet procedure could be used with any SQL client or ADO.NET.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] aceBuffer, out int count)
        {
            CheckVersion(clientVersion);
            // Check permissions
            if (!CanChangeInstallationPermission)
            {
                RaiseUnauthorizedException("You have no permission to execute InstallationPermissionSet stored procedure.");
            }
            count = 0;
            // The string array passed to DeserializeBuffer names the type expected in the buffer.
            // The cast fails with InvalidCastException if the result is not an AceEntry array.
            AceEntry[] aceArray = (AceEntry[])DeserializeBuffer(aceBuffer, new string[] { "Zalmevik.DirectAudit.GatewayDatabase.AceEntry" }); // Array of AceEntry
            // The existing rows must be read before the batch below clears the table. Reading them
            // afterwards would compare the new entries against themselves.
            var installationPermissions = StoredProcedure<InstallationPermissionList, InstallationPermissionList.Input, InstallationPermissionList.Output, InstallationPermissionList.Variables>.Execute("context connection=true", default(InstallationPermissionList.Input));
            var existingTrustees = new List<byte[]>();
            Permission.GetExistingTrusteeSids(installationPermissions, (o) => existingTrustees.Add(o.TrusteeSid));
            // The removed SIDs are fixed here, before any change, so the cleanup at the end works
            // from the table's old contents.
            var removed = Permission.GetRemovedTrusteeSids(aceArray, existingTrustees);
            // Update user accounts table
            UserAccountsAdd.Process(aceArray);
            StringBuilder cmdText = new StringBuilder();
            // Count starts at 0 and each INSERT adds its @@ROWCOUNT. For example, three entries
            // that each insert one row give 3.
            cmdText.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            cmdText.AppendLine("BEGIN TRANSACTION"); // Transaction with rollback in CATCH.
            cmdText.AppendLine("BEGIN TRY");
            // The DELETE has no WHERE, so every row goes. An empty aceArray therefore leaves the
            // table empty and Count at 0.
            cmdText.AppendLine(ToSql("DELETE FROM", typeof(InstallationPermission)));
            foreach (AceEntry ace in aceArray)
            {
                // Each entry's values are written into the statement text, with TrusteeType and
                // AccessRight converted by ToString(). The only parameter bound is the buffer
                // variable.
                cmdText.AppendLine(ToSql("INSERT INTO", typeof(InstallationPermission),
                    "(", List(InstallationPermission.TrusteeSid, InstallationPermission.TrusteeType, InstallationPermission.AccessRight), ") VALUES (",
                    List(ace.TrusteeSid, ace.TrusteeType.ToString(), ace.AccessRight.ToString()), ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            cmdText.AppendLine("COMMIT TRANSACTION");
            cmdText.AppendLine("END TRY");
            // If any statement in the TRY block fails, the rollback restores the deleted rows and
            // Count is reset to 0. RethrowError then raises the error again.
            cmdText.AppendLine("BEGIN CATCH");
            cmdText.AppendLine("ROLLBACK TRANSACTION");
            cmdText.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            cmdText.AppendLine("EXEC RethrowError");
            cmdText.AppendLine("END CATCH");
            using (SqlCommand cmd = CreateCommand(cmdText.ToString()))
            {
                Input input = new Input(aceBuffer);
                cmd.Parameters.AddRange(Parameters(input));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
            // This uses the SIDs computed before the batch ran, because the old rows are gone once
            // the command has completed.
            Permission.RemoveUserAccounts(removed);
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AceBuffer,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            public Input(byte[] aceBuffer)
            {
                AceBuffer = aceBuffer;
            }
            [InputMapping((int)Variables.AceBuffer)]
            public byte[] AceBuffer;
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }
    }
}
