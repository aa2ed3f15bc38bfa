/*
 * Streams the trustee SID and trustee type of each assignment for one audit role back to the
 * client as a result set. After the version check it builds a parameterized SELECT filtered on
 * RoleId and hands it to SqlContext.Pipe. Rows go straight to the caller, and nothing is returned
 * through out parameters.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleAssignmentList : GatewayStoredProcedure<AuditRoleAssignmentList, AuditRoleAssignmentList.Input, AuditRoleAssignmentList.Output, AuditRoleAssignmentList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int roleId
        )
        {
            CheckVersion(clientVersion);

            // The role id enters the SQL as the RoleId variable bound from Input. A roleId with no
            // assignments returns an empty result set rather than an error.
            string command = Build(
                "SELECT",
                    List(
                        AuditRoleAssignment.TrusteeSid,
                        AuditRoleAssignment.TrusteeType
                    ),
                "FROM", typeof(AuditRoleAssignment),
                "WHERE", AuditRoleAssignment.RoleId, "=", Variables.RoleId
            );

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(roleId)));

                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int RoleId;

            public Input(int roleId)
            {
                this.RoleId = roleId;
            }
        }

        /// <summary>
        /// Describes the result columns rather than out parameters. ColumnMapping indices 1 and 2
        /// point at AuditRoleAssignment columns, matching the two columns selected above.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditRoleAssignment), 1)]
            public byte[] TrusteeSid;

            [ColumnMapping(typeof(AuditRoleAssignment), 2)]
            public int TrusteeType;
        }

        public enum Variables : int
        {
            [Variable(Direction.Input)]
            RoleId,
        }
    }
}
