/*
 * Removes an account from the collector role and then drops its database user if it no longer
 * belongs to any role. Nothing is changed when the account's login owns the current database.
 * Ownership is reported through an extra @dbOwner output parameter that is added by hand next to
 * the mapped Input parameter. The C# side turns a value of 1 into an error before it reads Count.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorAccountRemove : AuditDatabaseStoredProcedure<CollectorAccountRemove, CollectorAccountRemove.Input, CollectorAccountRemove.Output, CollectorAccountRemove.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string UserName;

            public Input(string username)
            {
                this.UserName = username;
            }
        }
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// Count is pinned to 1 so it matches OutputMapping(1).
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            UserName,
            [Variable(Direction.Output)]
            Count = 1
        };

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, out int count)
        {
            CheckVersion(clientVersion);

            // Doubling ] keeps the name intact inside the brackets used by DROP USER.
            // sp_droprolemember and the lookups receive the name as a parameter instead.
            string quotedUserName = (username ?? string.Empty).Replace("]", "]]");

            // check if target database user is the owner
            // if db owner, raise error accordingly
            string cmdText = Build("SET", Variables.Count, "= 0",
                             "SET @dbOwner = 0",
                             "IF NOT EXISTS(SELECT owner_sid FROM sys.databases WHERE name = DB_NAME() AND owner_sid = suser_sid(", Variables.UserName, "))",
                            "BEGIN",
                            "EXEC sp_droprolemember 'collector',", Variables.UserName,  "SET", Variables.Count, "= @@ROWCOUNT",
                            "IF NOT EXISTS(SELECT Roles.name FROM sys.database_role_members",
                            "LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id",
                            "LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id",
                            "WHERE Members.name = ", Variables.UserName, ")",
                            "BEGIN",
                            string.Format("DROP USER [{0}]", quotedUserName),
                            "END",
                            "END",
                            "ELSE",
                            "BEGIN",
                            "SET @dbOwner = 1",
                            "END");

            using (var cmd = CreateCommand(cmdText))
            {
                // @dbOwner is not part of Variables, so it is declared here. The batch sets it to
                // 0 before anything else and to 1 only in the owner branch, so the int cast below
                // reads one of those two values.
                var output = new SqlParameter("@dbOwner", System.Data.SqlDbType.Int);
                output.Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add(output);

                cmd.Parameters.AddRange(Parameters(new Input(username)));
                // When the login does not own the database, Count takes @@ROWCOUNT after
                // sp_droprolemember. DROP USER runs only if the membership query finds no
                // remaining role row for that member name.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                int dbOwner = (int)cmd.Parameters["@dbOwner"].Value;
                // This check runs after the batch. In the owner case
                // RaiseInvalidDatabaseOwnerRemoveException is reached with no role or user
                // changed, and Count is still 0.
                if (dbOwner == 1)
                {
                    RaiseInvalidDatabaseOwnerRemoveException();
                }

                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
