/*
 * Reports whether a license key is present in the License table. The procedure checks only the
 * client version and, unlike LicenseAdd and LicenseRemove, has no permission check. An IF EXISTS
 * batch sets a bit output variable to 1 or 0. That variable is read back into the out argument
 * through the Variables enum, and the Output struct maps it to a bool.
 */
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
    /// The LicenseExists procedure checks that license exists in a license storage.
    /// </summary>
    public class LicenseExists : GatewayStoredProcedure<LicenseExists, LicenseExists.Input, LicenseExists.Output, LicenseExists.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The LicenseExists procedure checks that license exists in a license storage.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string licenseKey, out bool exists)
        {
            CheckVersion(clientVersion);
            // IF EXISTS stops at the first matching row, so duplicate keys still give 1 and a
            // missing key gives 0. The comparison follows the column's collation, so under a
            // case-insensitive collation "ABC" would match a stored "abc".
            string cmdText = Build(
                "IF EXISTS(SELECT", License.LicenseKey, "FROM", typeof(License), "WHERE", License.LicenseKey, "=", Variables.LicenseKey, ")",
                "SET", Variables.Exists, "=", "1", "ELSE", "SET", Variables.Exists, "=", "0");
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                Input input = new Input(licenseKey);
                cmd.Parameters.AddRange(Parameters(input));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // exists needs a value before it is passed by ref, and it stays false unless the
                // output value is written into it.
                exists = false;
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            LicenseKey,
            [Variable(Direction.Output)]
            Exists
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
            /// <summary>
            /// SqlDbType.Bit is how the 1 or 0 set by the batch maps onto the bool field.
            /// </summary>
            [OutputMapping((int)Variables.Exists, System.Data.SqlDbType.Bit)]
            public bool Exists;
        }
    }
}
