/*
 * Returns the fixed version string 1.1 through an NVarChar output parameter of length 10, after
 * passing the client version to CheckVersion.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class VersionGet  : AuditDatabaseStoredProcedure<VersionGet, VersionGet.Input, VersionGet.Output, VersionGet.Variables>
    {
        public struct Input { }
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

        /// <summary>
        /// Besides the project's StoredProcedure attribute, this method carries SqlProcedure, the
        /// SQL CLR attribute whose Name sets the procedure name VersionGet.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "VersionGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion, out string version)
        {
            CheckVersion(clientVersion);

            // The value is a literal and does not depend on SqlHelper.EMBEDDED_DB_VERSION, which
            // DatabaseVersionGet returns, so the two procedures can report different strings.
            version = "1.1";
        }
    }
}
