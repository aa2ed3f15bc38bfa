/*
 * Exposes SqlInstance.Current.GetRequiredSPNs as a procedure: after the version check it hands all
 * work to that call, and this method itself builds no command. Output declares the three columns a
 * caller maps rows to: the required SPN, the service account name and that account's SID as raw
 * bytes.
 */
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class SqlInstanceGetRequiredSPNs : AuditDatabaseStoredProcedure<SqlInstanceGetRequiredSPNs, SqlInstanceGetRequiredSPNs.Input, SqlInstanceGetRequiredSPNs.Output, SqlInstanceGetRequiredSPNs.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion)
        {
            SqlInstanceGetRequiredSPNs.CheckVersion(clientVersion);

            SqlInstance.Current.GetRequiredSPNs();
        }

        public struct Output
        {

            [ColumnMapping()]
            public string RequiredSPN;

            [ColumnMapping()]
            public string ServiceAccount;

            [ColumnMapping()]
            public byte[] ServiceAccountSid;
        }
    }
}
