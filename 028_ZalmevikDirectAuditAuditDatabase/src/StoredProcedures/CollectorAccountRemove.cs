/*
 * Takes a principal out of the collector role and drops its database user once it belongs to no
 * role at all. If the principal owns the current database, the batch changes nothing and an
 * exception is raised after it runs. The batch reports ownership through an extra @dbOwner output
 * parameter, added beside the Input-bound parameters. It reports the row count of the role removal
 * through Count.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorAccountRemove : AuditDatabaseStoredProcedure<CollectorAccountRemove, CollectorAccountRemove.Input, CollectorAccountRemove.Output,
                                              CollectorAccountRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, out int count)
        {
            CheckVersion(clientVersion);

            string username_quote = SqlHelper.GetQuoteName(username);

            // @dbOwner is set to 0 before any branch, so the int cast after execution always finds
            // a value. The owner test compares sys.databases.owner_sid with the SID of the login
            // of that name. After sp_droprolemember, DROP USER runs only if the name no longer
            // appears as a member of any role.
            var commandString = Build(
                @"SET",
                Variables.Count,
                "= 0",
                "SET @dbOwner = 0",
                @"IF NOT EXISTS(SELECT owner_sid FROM sys.databases WHERE name = DB_NAME() AND owner_sid = suser_sid(",
                Variables.UserName,
                "))",
                @"BEGIN",
                @"EXEC sp_droprolemember 'collector',",
                Variables.UserName,
                @"SET",
                Variables.Count,
                "= @@ROWCOUNT",
                @"IF NOT EXISTS(SELECT Roles.name FROM sys.database_role_members", 
                @"LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id",
                @"LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id",
                @"WHERE Members.name = ",
                Variables.UserName,
                @")",
                @"BEGIN",
                string.Format("DROP USER {0}",username_quote),
                @"END",
                @"END",
                @"ELSE",
                @"BEGIN",
                "SET @dbOwner = 1",
                @"END");

            using (var command = CreateCommand(commandString))
            {
                // @dbOwner is not a Variables member, so it is declared here as an output
                // parameter. It must be added before execution so the batch can assign it.
                SqlParameter dbOwnerParameter = new SqlParameter("@dbOwner", SqlDbType.Int);
                dbOwnerParameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(dbOwnerParameter);
                command.Parameters.AddRange(Parameters(new Input(username)));
                SqlContext.Pipe.ExecuteAndSend(command);

                int dbOwner = (int)command.Parameters["@dbOwner"].Value;
                // In the owner case the batch took the ELSE branch, so no role or user was
                // touched. The exception is raised before Count is read back.
                if (dbOwner == 1)
                {
                    RaiseInvalidDatabaseOwnerRemoveException();
                }

                // Assigned first because C# requires a definitely assigned value before passing
                // the out parameter by ref.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMapping(Index = 0)]
            public string UserName;

            public Input(string username)
            {
                UserName = username;
            }
        }

        public struct Output
        {
            [OutputMapping(Index = 1, Type = SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction = Direction.Input)]
            UserName,
            [Variable(Direction = Direction.Output)]
            Count,
        }
    }
}
