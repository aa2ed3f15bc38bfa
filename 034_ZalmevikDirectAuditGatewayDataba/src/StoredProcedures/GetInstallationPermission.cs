/*
 * Computes the calling login's access right on the installation as a whole by ORing the
 * AccessRight of every InstallationPermission row whose TrusteeSid is in the LoginToken list. It
 * follows the same build, execute and read-back order as GetAuditStorePermission. The only filter
 * is the trustee, so Input is empty and the only SQL variable is the output AccessRight.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// This stored procedure is used to get installation access right.
    /// </summary>
    public partial class GetInstallationPermission : GatewayStoredProcedure<GetInstallationPermission, GetInstallationPermission.Input, GetInstallationPermission.Output, GetInstallationPermission.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// With no mapped input fields, the output takes mapping index 0.
            /// </summary>
            [OutputMapping(0, SqlDbType.Int)] public int AccessRight;
        }

        /// <summary>
        /// Stored procedure.
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="accessRight">Access right.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out int accessRight)
        {
            CheckVersion(clientVersion);

            accessRight = 0;

            // The leading SET starts the fold at 0, because ORing into a NULL variable would leave
            // NULL. Rows with rights 2 and 8 give 10, and no rows give 0.
            var sql = Build(
                "SET", Variables.AccessRight, "=", accessRight,
                "SELECT", Variables.AccessRight, "=", Variables.AccessRight, "|", InstallationPermission.AccessRight,
                "FROM", typeof(InstallationPermission),
                "WHERE", InstallationPermission.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (var command = CreateCommand(sql))
            {
                // An empty Input is still passed because Parameters takes one; the only variable
                // in the SQL is the output AccessRight.
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Must follow ExecuteAndSend so the value copied out is the one the batch
                // computed.
                SqlHelper.GetValue(command, Variables.AccessRight, ref accessRight);
            }
        }

        #region Variables

        public enum Variables
        {
            [VariableAttribute(Direction.Output)] AccessRight,
        }

        #endregion
        public struct Input { }
    }
}
