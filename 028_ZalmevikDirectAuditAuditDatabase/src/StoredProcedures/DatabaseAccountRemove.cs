/*
 * Removes a user from the managementdb role in the current database, and drops the database user
 * once it has no role left. It refuses when the user owns the database. One T-SQL batch does the
 * checks and changes. The C# side binds the user name, runs the batch, reads a @dbOwner output
 * flag to decide whether to raise an error, and returns the count taken after the role drop.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountRemove : AuditDatabaseStoredProcedure<DatabaseAccountRemove, DatabaseAccountRemove.Input, DatabaseAccountRemove.Output, DatabaseAccountRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, out int count)
        {
            CheckVersion(clientVersion);
            // The quoted name is put into the DROP USER text because DROP USER takes an
            // identifier, not a variable; everywhere else the name is a bound parameter.
            string userQuote = SqlHelper.GetQuoteName(username);

            // When the database's owner_sid equals suser_sid of the name, both drops are skipped
            // and @dbOwner becomes 1. Otherwise Count takes @@ROWCOUNT after sp_droprolemember,
            // and DROP USER runs only if sys.database_role_members shows no role for the name.
            string stmt = Build(
                "SET", Variables.Count, "= 0",
                "SET @dbOwner = 0",
                "IF NOT EXISTS(SELECT owner_sid FROM sys.databases WHERE name = DB_NAME() AND owner_sid = suser_sid(", Variables.UserName, "))",
                "BEGIN",
                "EXEC sp_droprolemember 'managementdb',", Variables.UserName,
                "SET", Variables.Count, "= @@ROWCOUNT",
                "IF NOT EXISTS(SELECT Roles.name FROM sys.database_role_members",
                "LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id",
                "LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id",
                "WHERE Members.name = ", Variables.UserName, ")",
                "BEGIN",
                string.Format("DROP USER {0}", userQuote),
                "END",
                "END",
                "ELSE",
                "BEGIN",
                "SET @dbOwner = 1",
                "END");

            using (SqlCommand command = CreateCommand(stmt))
            {
                // @dbOwner is added by hand because it is not one of the Variables members; it
                // carries the owner check back to C#.
                var dbOwnerParam = new SqlParameter("@dbOwner", SqlDbType.Int);
                dbOwnerParam.Direction = ParameterDirection.Output;
                command.Parameters.Add(dbOwnerParam);
                command.Parameters.AddRange(Parameters(new Input(username)));
                SqlContext.Pipe.ExecuteAndSend(command);
                int dbOwner = (int)command.Parameters["@dbOwner"].Value;
                // An owner raises the exception before count is assigned, so no count comes back
                // in that case.
                if (dbOwner == 1)
                {
                    RaiseInvalidDatabaseOwnerRemoveException();
                }
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            public Input(string username)
            {
                UserName = username;
            }
            [InputMapping(0)]
            public String UserName;
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            UserName = 0,
            [Variable(Direction.Output)]
            Count = 1,
        }
    }
}
