/*
 * Exposes the inherited CanPerformAudit flag to clients as a bit output after the client version
 * check. It takes no inputs besides clientVersion, so Input is an empty struct that only fills the
 * generic base's type argument.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class IsAuditor : GatewayStoredProcedure<IsAuditor, IsAuditor.Input, IsAuditor.Output, IsAuditor.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Output)]
            Result,
        }

        public struct Output
        {
            /// <summary>
            /// Index 0 because result is the only parameter after clientVersion.
            /// </summary>
            [OutputMapping(0, SqlDbType.Bit)]
            public bool Result;
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, 
            out bool result)
        {
            CheckVersion(clientVersion);
            result = CanPerformAudit;
        }
        public struct Input { }
    }
}
