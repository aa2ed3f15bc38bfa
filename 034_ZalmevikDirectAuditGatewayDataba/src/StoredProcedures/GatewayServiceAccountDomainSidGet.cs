/*
 * Returns the service account domain SID held by SqlInstance.Current as a binary output, after the
 * client version is passed to CheckVersion.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class GatewayServiceAccountDomainSidGet : GatewayStoredProcedure<GatewayServiceAccountDomainSidGet, GatewayServiceAccountDomainSidGet.Input, GatewayServiceAccountDomainSidGet.Output, GatewayServiceAccountDomainSidGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out byte[] sid)
        {
            CheckVersion(clientVersion);

            // No query runs here; the value comes straight from SqlInstance.Current.
            sid = SqlInstance.Current.ServiceAccountDomainSid;
        }

        public struct Output
        {
            /// <summary>
            /// VARBINARY(85) is the width SQL Server uses for principal sids.
            /// </summary>
            [OutputMapping(0, SqlDbType.VarBinary, 85)]
            public byte[] Sid;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Sid,
        }
    }
}
