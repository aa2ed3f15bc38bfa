/*
 * Reports the procedure version as the fixed string "1.1" after checking the client's version. The
 * value is returned through a single output variable mapped to NVarChar with length 10.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class VersionGet:GatewayStoredProcedure<VersionGet,
        VersionGet.Input,VersionGet.Output,VersionGet.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.Version, System.Data.SqlDbType.NVarChar, 10)]
            public string Version;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Version
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "VersionGet")]
        public static void StoredProcedure(string clientVersion, out string version)
        {
            // CheckVersion runs before the output is assigned, so the version check happens first
            // on every call.
            CheckVersion(clientVersion);
            version = "1.1";
        }
    }
}
