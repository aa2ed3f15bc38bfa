/*
 * Returns the name, SID and type of each member of the collector database role to the caller as a
 * result set. The query starts from role memberships and joins database principals twice. One join
 * supplies the role, filtered on the name collector. The other supplies the member whose three
 * columns are returned, in the order of the Output fields.
 */
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorAccountList : AuditDatabaseStoredProcedure<CollectorAccountList, CollectorAccountList.Input, CollectorAccountList.Output, CollectorAccountList.Variables>
    {
        public struct Output
        {
            [ColumnMapping]
            public string UserName;
            [ColumnMapping]
            public byte[] Sid;
            [ColumnMapping]
            public string Type;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            string storedProcedureSource = Build("SELECT Members.name, Members.sid, Members.type FROM sys.database_role_members " +
                            "LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id " +
                            "LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id " +
                            "WHERE Roles.name = 'collector'");

            using (SqlCommand cmd = CreateCommand(storedProcedureSource))
            {
                // No input fields are declared here, so an empty Input is passed.
                cmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
