/*
 * Stores one license key in the License table with the current UTC time as its import time, and
 * returns how many rows were inserted. The client version is checked first, then the
 * license-management right. The INSERT text is then built and the key is bound as a parameter
 * through SqlHelper.DefineReferenceTableColumn. The command runs on the SqlContext pipe and
 * @@ROWCOUNT is read into count. The installation's last-update mark changes only when a row was
 * actually added.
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
    /// The LicenseAdd provides stored procedure to add license key to a license storage.
    /// </summary>
    public class LicenseAdd : GatewayStoredProcedure<LicenseAdd, LicenseAdd.Input, LicenseAdd.Output, LicenseAdd.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The LicenseAdd provides stored procedure to add license key to a license storage.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string licenseKey, out int count)
        {
            CheckVersion(clientVersion);
            // Check permissions
            if (!CanManageLicense)
            {
                RaiseUnauthorizedException("You have no permission to execute LicenseAdd stored procedure.");
            }
            // GETUTCDATE is evaluated by the server, so ImportTime records the server clock in UTC
            // rather than any time taken from the caller.
            string cmdText = Build(
                "INSERT INTO", typeof(License), "(", License.LicenseKey, ",", License.ImportTime, ")", "VALUES", "(", Variables.LicenseKey, ", GETUTCDATE())",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                Input input = new Input(licenseKey);
                // Unlike the other procedures here, the parameter list passes through
                // DefineReferenceTableColumn, together with the LicenseKey variable and column,
                // before it is added to the command.
                cmd.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(input), Variables.LicenseKey, License.LicenseKey));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // count needs a value before it is passed by ref, and it stays 0 unless the output
                // value is written into it.
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
            // A count of 0 means nothing was inserted, and in that case the last-update mark is
            // left as it was.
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
