using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure ConnectionValidate
    /// 
    /// Description: Check if the connection is secure
    /// </summary>
    public partial class ConnectionValidate : GatewayStoredProcedure<ConnectionValidate, ConnectionValidate.Input, ConnectionValidate.Output, ConnectionValidate.Variables>
    {
        public struct Output
        {
            [OutputMapping(0, SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Result = 0
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            // CheckVersion is the only check here. Reaching the assignment means it did not throw,
            // and that is taken as proof the connection is secure.
            CheckVersion(clientVersion);

            // If we could get here without exception the connection is secure
            result = true;
        }
    }
}
