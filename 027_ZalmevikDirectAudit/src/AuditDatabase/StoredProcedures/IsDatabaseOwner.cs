/*
 * Stored procedure that checks the client version and then returns the inherited IsDatabaseOwner
 * value as a bit output. Variables and Output map that single Result.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
using System.Data;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

    public class IsDatabaseOwner : AuditDatabaseStoredProcedure<IsDatabaseOwner, IsDatabaseOwner.Input, IsDatabaseOwner.Output, IsDatabaseOwner.Variables> {
        public struct Input { }
        /// <summary>
        /// Unlike the other procedures, it also carries SqlProcedure with Name "IsDatabaseOwner"
        /// and has no ExecuteBy.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "IsDatabaseOwner")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, out bool result) {
            CheckVersion(clientVersion);

            // IsDatabaseOwner here is the inherited member, not this class of the same name, and
            // it is read only after CheckVersion returns.
            result = IsDatabaseOwner;
        }

        public enum Variables {
            [Variable(Direction.Output)] Result,
        }

        public struct Output {
            [OutputMapping((int)Variables.Result, SqlDbType.Bit)] public bool Result;
        }
    }
}
