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
    /// The LicenseList procedure gets data from a License table.
    /// </summary>
    public partial class LicenseList : GatewayStoredProcedure<LicenseList, LicenseList.Input, LicenseList.Output, LicenseList.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The LicenseList procedure gets data from a License table.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Any version-approved caller may list keys; no management permission is checked here.
            CheckVersion(clientVersion);
            string cmdText = " SELECT  [License].[LicenseKey]  FROM  [License] ";
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// The ColumnMapping index must match the column position in the SELECT text above.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(License), 0)]
            public string LicenseKey;
        }
        public struct Input { }
        public enum Variables { }
    }
}
