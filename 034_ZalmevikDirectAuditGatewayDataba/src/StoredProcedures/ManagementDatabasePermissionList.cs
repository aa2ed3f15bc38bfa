/*
 * Returns every row of the management database permission table to the caller through the SQL
 * pipe, after the client version check and without parameters. ManagementDatabasePermissionSet
 * also calls this class's Execute over the context connection to read the current trustee SIDs.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class ManagementDatabasePermissionList : GatewayStoredProcedure<ManagementDatabasePermissionList, ManagementDatabasePermissionList.Input, ManagementDatabasePermissionList.Output, ManagementDatabasePermissionList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            string sql = Build(
                "SELECT", AllColumns, "FROM", typeof(ManagementDatabasePermission));

            using (SqlCommand command = CreateCommand(sql))
            {
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            /// <summary>
            /// ColumnMapping ties each field to the matching table column, so a row read through
            /// Execute fills TrusteeSid, TrusteeType and AccessRight.
            /// </summary>
            [ColumnMapping(typeof(ManagementDatabasePermission), (int)ManagementDatabasePermission.TrusteeSid)]
            public byte[] TrusteeSid;
            [ColumnMapping(typeof(ManagementDatabasePermission), (int)ManagementDatabasePermission.TrusteeType)]
            public int TrusteeType;
            [ColumnMapping(typeof(ManagementDatabasePermission), (int)ManagementDatabasePermission.AccessRight)]
            public int AccessRight;
        }
        /// <summary>
        /// Input and Variables stay empty because the SELECT takes no parameters and sets no
        /// variables.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
