/*
 * Checks the caller's client version, then returns through a bit output parameter whether the
 * caller is the database owner, taken from the inherited IsDatabaseOwner value.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class IsDatabaseOwner : ReportingStoredProcedure<IsDatabaseOwner, IsDatabaseOwner.Input, IsDatabaseOwner.Output,
            IsDatabaseOwner.Variables>
    {
        public struct Input { }
        /// <summary>
        /// The SQL procedure name is given explicitly as IsDatabaseOwner.
        /// </summary>
        [SqlProcedure(Name = "IsDatabaseOwner")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]//Don't Change Execute As property, rbac dependent on it.
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            // The version check runs before any result is assigned.
            CheckVersion(clientVersion);

            result = IsDatabaseOwner;
        }

        #pragma warning disable 0649
        // ReSharper disable MemberCanBePrivate.Global
        public struct Output { [OutputMapping(0, SqlDbType.Bit)]public bool Result; }
        #pragma warning restore 0649
        // ReSharper restore MemberCanBePrivate.Global

        public enum Variables
        {
            [Variable(Direction.Output)] Result
        }
    }
}
