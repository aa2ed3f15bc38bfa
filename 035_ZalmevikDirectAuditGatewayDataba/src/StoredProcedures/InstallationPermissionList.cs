using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class InstallationPermissionList : GatewayStoredProcedure<InstallationPermissionList, InstallationPermissionList.Input, InstallationPermissionList.Output, InstallationPermissionList.Variables>
    {
        /// <summary>
        /// Executes the CLR stored procedure, returning a result set.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // There is no permission check here; any caller with a valid client version gets every
            // row of the permission table.
            CheckVersion(clientVersion);

            // Execute query
            string sql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(InstallationPermission));

            using (SqlCommand command = CreateCommand(sql))
            {
                // The columns are sent as the table has them; the ColumnMapping ordinals 0 to 2
                // below must follow that table's column order.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #region Input, Output, Variables.

        /// <summary>
        /// The output column list.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents the output column "TrusteeSid".
            /// </summary>
            [ColumnMapping(typeof(InstallationPermission), 0)]
            public byte[] TrusteeSid;

            /// <summary>
            /// Represents the output column "TrusteeType".
            /// </summary>
            [ColumnMapping(typeof(InstallationPermission), 1)]
            public int TrusteeType;

            /// <summary>
            /// Represents the output column "AccessRight".
            /// </summary>
            [ColumnMapping(typeof(InstallationPermission), 2)]
            public int AccessRight;
        }
        #endregion
    }
}
