/*
 * Reports the inherited IsDatabaseOwner value to the caller as a bit output, after the client
 * version check. This class declares no member of that name, so inside StoredProcedure the simple
 * name resolves to the inherited member rather than to this type. Renaming either one changes what
 * the name binds to.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class IsDatabaseOwner : GatewayStoredProcedure<IsDatabaseOwner, IsDatabaseOwner.Input, IsDatabaseOwner.Output, IsDatabaseOwner.Variables>
    {
        public enum Variables
        {   
            [Variable(Direction.Output)]
            Result,
        }

        public struct Output
        {
            /// <summary>
            /// Index 0 matches result, the only parameter after clientVersion.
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
            result = IsDatabaseOwner;
        }
        public struct Input { }
    }
}
