/*
 * Returns the service account domain SID held by SqlInstance.Current as a varbinary output,
 * without running any SQL. CheckVersion is the only step before the value is read.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class ServiceAccountDomainSidGet : AuditDatabaseStoredProcedure<ServiceAccountDomainSidGet, ServiceAccountDomainSidGet.Input,
        ServiceAccountDomainSidGet.Output, ServiceAccountDomainSidGet.Variables> {

        public struct Output {
            /// <summary>
            /// Output index 0 matches the position of Sid in Variables.
            /// </summary>
            [OutputMapping(0, SqlDbType.VarBinary, 85)]
            public byte[] Sid;
        }

        /// <summary>
        ///     StoredProcedure Call
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out byte[] sid) {
            CheckVersion(clientVersion);
            sid = SqlInstance.Current.ServiceAccountDomainSid;
        }

        public enum Variables {
            [Variable(Direction.Output)]  Sid
        }
    }
}
