/*
 * Returns the name, SID and principal type of every member of the managementdb database role as a
 * result set sent to the caller, after the version check.
 */
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountList : AuditDatabaseStoredProcedure<DatabaseAccountList, DatabaseAccountList.Input, DatabaseAccountList.Output,
                                              DatabaseAccountList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The query matches the collector listing except for the role name. Filtering on
            // Roles.name keeps only rows whose role side matched, so unmatched left-join rows drop
            // out.
            var commandString = Build(@"SELECT Members.name, Members.sid, Members.type FROM sys.database_role_members 
                            LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id
                            LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id
                            WHERE Roles.name = 'managementdb'");

            using (var command = CreateCommand(commandString))
            {
                // No parameters are added here, since the query has none and Variables is empty.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            /// <summary>
            /// The fields follow the SELECT column order: name, sid, type.
            /// </summary>
            [ColumnMapping]
            public string UserName;
            [ColumnMapping]
            public byte[] Sid;
            [ColumnMapping]
            public string Type;
        }
    }
}
