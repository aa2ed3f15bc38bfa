/*
 * Returns the inherited IsUser value as a bit output after the client version check. It takes no
 * further inputs, so Input is empty and Variables holds only the output Result.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class IsUser : GatewayStoredProcedure<IsUser, IsUser.Input, IsUser.Output, IsUser.Variables>
    {
        public enum Variables
        {   
            [Variable(Direction.Output)]
            Result,
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.Bit)]
            public bool Result;
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, 
            out bool result)
        {
            CheckVersion(clientVersion);
            // The simple name resolves to the inherited member, not to this class.
            result = IsUser;
        }
        public struct Input { }
    }
}
