/*
 * Returns the name, SID and principal type of every member of the collector database role, as a
 * result set sent straight to the caller. The version check runs first, and the query itself takes
 * no parameters.
 */
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorAccountList : AuditDatabaseStoredProcedure<CollectorAccountList, CollectorAccountList.Input, CollectorAccountList.Output,
                                              CollectorAccountList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The WHERE filter on Roles.name drops any row whose role side found no match. This
            // makes the left join to Roles act as an inner join.
            var commandString = Build(@"SELECT Members.name, Members.sid, Members.type FROM sys.database_role_members 
                            LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id
                            LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id
                            WHERE Roles.name = 'collector'");

            using (var command = CreateCommand(commandString))
            {
                // Input is empty, so this adds whatever Parameters yields for a struct with no
                // fields.
                command.Parameters.AddRange(Parameters(new Input()));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            /// <summary>
            /// The three ColumnMapping fields follow the SELECT column order: name, sid, type.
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
