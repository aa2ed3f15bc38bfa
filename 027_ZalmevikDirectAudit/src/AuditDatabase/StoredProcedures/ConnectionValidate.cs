/*
 * Stored procedure, declared for "managementdb" and run as LocalSystem, whose only work is
 * CheckVersion on the client version. Its empty Input, Output and Variables types exist only to
 * fill the generic base class parameters.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

    public class ConnectionValidate : AuditDatabaseStoredProcedure<ConnectionValidate, ConnectionValidate.Input, ConnectionValidate.Output, ConnectionValidate.Variables> {
        public struct Input { }
        public struct Output { }
        public enum Variables { }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion) {
            CheckVersion(clientVersion);
        }
    }
}
