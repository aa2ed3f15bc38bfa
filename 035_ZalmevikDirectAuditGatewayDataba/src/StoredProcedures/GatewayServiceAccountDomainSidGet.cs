/*
 * A SQL CLR procedure checks the caller's client version and then returns the service account
 * domain SID held by SqlInstance.Current, without running any query.
 */
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class GatewayServiceAccountDomainSidGet : GatewayStoredProcedure<
        GatewayServiceAccountDomainSidGet, GatewayServiceAccountDomainSidGet.Input,
        GatewayServiceAccountDomainSidGet.Output, GatewayServiceAccountDomainSidGet.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Output)]
            Sid,
        }

        public struct Output
        {
            [OutputMapping(GatewayServiceAccountDomainSidGet.Variables.Sid, SqlDbType.VarBinary, 85)]
            public byte[] Sid;
        }


        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out byte[] sid)
        {
            CheckVersion(clientVersion);
            sid = SqlInstance.Current.ServiceAccountDomainSid;
        }
        /// <summary>
        /// Empty because clientVersion is the only parameter and it has no variable mapping; the
        /// struct fills the base type's Input type argument.
        /// </summary>
        public struct Input { }
    }
}
