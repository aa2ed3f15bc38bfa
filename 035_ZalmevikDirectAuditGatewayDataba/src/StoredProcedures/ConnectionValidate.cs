/*
 * Lets a client confirm it can call the gateway database: once CheckVersion has been called with
 * the client version, the output Result is set to true.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class ConnectionValidate : GatewayStoredProcedure<ConnectionValidate, ConnectionValidate.Input, ConnectionValidate.Output, ConnectionValidate.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.Result,SqlDbType.Bit)]public bool Result;
        }
        public enum Variables
        {
            [Variable(Direction.Output)] Result,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            CheckVersion(clientVersion);
            result = true;
        }
        /// <summary>
        /// Input is empty because the procedure takes nothing besides the client version; it only
        /// fills the base class's type parameter.
        /// </summary>
        public struct Input { }
    }
}
