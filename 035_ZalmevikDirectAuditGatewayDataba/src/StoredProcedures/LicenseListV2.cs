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
    /// The LicenseListV2 procedure gets data from a License table.
    /// </summary>
    public partial class LicenseListV2 : GatewayStoredProcedure<LicenseListV2, LicenseListV2.Input, LicenseListV2.Output, LicenseListV2.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The LicenseListV2 procedure gets data from a License table.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Like LicenseList, this needs only a passing version check, not the license
            // management right.
            CheckVersion(clientVersion);
            string cmdText = " SELECT  [License].[LicenseKey], [License].[ImportTime]  FROM  [License] ";
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Indexes 0 and 1 follow the SELECT order of LicenseKey then ImportTime; changing one
        /// requires changing the other.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(License), 0)]
            public string LicenseKey;
            [ColumnMapping(typeof(License), 1)]
            public DateTime ImportTime;
        }
    }
}
