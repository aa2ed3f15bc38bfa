/*
 * Deletes the License rows that hold the given key and returns how many were removed. The client
 * version is checked first, then the license-management right. The DELETE text is built with the
 * key bound from the Input struct, the command runs on the SqlContext pipe, and @@ROWCOUNT is read
 * into count. The installation's last-update mark is refreshed only when at least one row went.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// DirectAudit SQLCLR stored procedure.
    /// The LicenseRemove provides stored procedure to remove license key from a license storage.
    /// </summary>
    public class LicenseRemove : GatewayStoredProcedure<LicenseRemove, LicenseRemove.Input, LicenseRemove.Output, LicenseRemove.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The LicenseRemove provides stored procedure to remove license key from a license storage.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string licenseKey, out int count)
        {
            CheckVersion(clientVersion);
            // Check permissions
            if (!CanManageLicense)
            {
                RaiseUnauthorizedException("You have no permission to execute LicenseRemove stored procedure.");
            }
            // Every row whose key matches is deleted, so stored duplicates of one key make count
            // greater than 1. An unknown key gives 0.
            string cmdText = Build(
                "DELETE FROM", typeof(License), "WHERE", License.LicenseKey, "=", Variables.LicenseKey,
               "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                Input input = new Input(licenseKey);
                // Here the parameters come straight from Parameters(input). LicenseAdd instead
                // routes them through DefineReferenceTableColumn.
                cmd.Parameters.AddRange(Parameters(input));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
            // When count is 0 nothing changed, so the last-update mark is left untouched.
            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            LicenseKey,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            public Input(string licenseKey)
            {
                LicenseKey = licenseKey;
            }
            [InputMapping((int)Variables.LicenseKey)]
            public string LicenseKey;
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }
    }
}
