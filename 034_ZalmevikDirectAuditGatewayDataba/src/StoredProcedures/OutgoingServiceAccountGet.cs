/*
 * Returns the name and SID of the account the SQL Server instance runs under, taken from
 * SqlInstance.Current. No SQL runs, and there is no permission check beyond CheckVersion.
 */
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class OutgoingServiceAccountGet : GatewayStoredProcedure<
        OutgoingServiceAccountGet, OutgoingServiceAccountGet.Input,
        OutgoingServiceAccountGet.Output, OutgoingServiceAccountGet.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// The mapping sizes bound the values callers read back: up to 1024 characters for the
            /// name and 85 bytes for the SID.
            /// </summary>
            [OutputMapping((int) Variables.UserName, SqlDbType.NVarChar, 1024)]
            public string UserName;

            [OutputMapping((int) Variables.UserSid, SqlDbType.VarBinary, 85)]
            public byte[] UserSid;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            UserName,

            [Variable(Direction.Output)]
            UserSid
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out string username, out byte[] userSid)
        {
            CheckVersion(clientVersion);
            username = SqlInstance.Current.ServiceAccountName;
            userSid = SqlInstance.Current.ServiceAccountSid;
        }
        public struct Input { }
    }
}
