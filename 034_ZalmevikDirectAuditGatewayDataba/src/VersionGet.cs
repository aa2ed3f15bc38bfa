/*
 * Reports the gateway database version as a fixed string through an output parameter, after the
 * caller's client version has been checked.
 */
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        /// <summary>
        /// Get the gateway database version number
        /// </summary>
        /// <output>
        /// <para name="version">The version number</para>
        /// </output>
        public class VersionGet : GatewayStoredProcedure<VersionGet, VersionGet.Input, VersionGet.Output, VersionGet.Variables>
        {
            [SqlProcedure(Name = "VersionGet")]
            [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(string clientVersion, out string version)
            {
                CheckVersion(clientVersion);
                // This is a constant, not read from any table. The NVarChar length of 10 in the
                // output mapping bounds how long this value can be, so changing the version means
                // editing this literal within that limit.
                version = "1.1";
            }

            public struct Output
            {
                [OutputMapping(0, System.Data.SqlDbType.NVarChar, 10)]
                public string Version;
            }

            public enum Variables
            {
                [Variable(Direction.Output)]
                Version
            }
            public struct Input { }
        }
    }
}
