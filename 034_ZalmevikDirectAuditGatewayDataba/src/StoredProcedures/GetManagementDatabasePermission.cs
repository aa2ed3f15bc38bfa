/*
 * Returns the bitwise OR of the AccessRight values in ManagementDatabasePermission for every row
 * whose TrusteeSid is among the LoginToken entries, giving the caller's combined right on the
 * management database. After the version check, a batch sets the output variable to 0 and folds
 * matching rows into it. The batch runs through the SQL pipe, and the final value is copied back
 * into the out parameter.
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
    /// This stored procedure is used to get management database access right.
    /// </summary>
    public partial class GetManagementDatabasePermission : GatewayStoredProcedure<GetManagementDatabasePermission, GetManagementDatabasePermission.Input, GetManagementDatabasePermission.Output, GetManagementDatabasePermission.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// Index 0 because the empty Input contributes no mapped fields.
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

            // Seeds the fold, and because this 0 is built into the SET text, a caller with no
            // matching rows receives 0 rather than NULL.
            accessRight = 0;

            var sql = Build(
                "SET", Variables.AccessRight, "=", accessRight,
                "SELECT", Variables.AccessRight, "=", Variables.AccessRight, "|", ManagementDatabasePermission.AccessRight,
                "FROM", typeof(ManagementDatabasePermission),
                "WHERE", ManagementDatabasePermission.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Placed after ExecuteAndSend, since the variable holds the folded value only
                // after the batch has run.
                SqlHelper.GetValue(command, Variables.AccessRight, ref accessRight);
            }
        }

        #region Variables

        public enum Variables
        {
            [VariableAttribute(Direction.Output)] AccessRight,
        }

        #endregion
        /// <summary>
        /// Empty because the query filters only on the trustee; it satisfies the generic base type
        /// and the Parameters call.
        /// </summary>
        public struct Input { }
    }
}
