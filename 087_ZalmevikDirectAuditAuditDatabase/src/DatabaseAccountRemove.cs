/*
 * Removes a user from the audit database. The generated batch first checks that the named user is
 * not the database owner. If it isn't, the batch drops the user from the managementdb role and,
 * once the user belongs to no role at all, drops the database user. The owner check comes back
 * through an extra output parameter, and the C# side calls the owner-removal error routine when
 * the batch reports that the target owns the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountRemove : AuditDatabaseStoredProcedure<DatabaseAccountRemove, DatabaseAccountRemove.Input, DatabaseAccountRemove.Output, DatabaseAccountRemove.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, out int count)
        {
            CheckVersion(clientVersion);
            // The batch sets Count and @dbOwner to 0 first so both have a value on every branch,
            // and @dbOwner becomes 1 only in the ELSE branch, where nothing is dropped. DROP USER
            // takes no parameter, so the name is put into the text in brackets with each ]
            // doubled. For example, a]b becomes [a]]b].
            string sql = Build
            (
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
                string.Format("DROP USER [{0}]", username == null ? null : username.Replace("]", "]]")),
                "END",
                "END",
                "ELSE",
                "BEGIN",
                "SET @dbOwner = 1",
                "END"
            );
            using(SqlCommand command = CreateCommand(sql))
            {
                // @dbOwner sits outside the mapped Input and Output parameters, so it is added by
                // hand and marked Output so its value can be read after execution.
                SqlParameter parameter = new SqlParameter("@dbOwner",SqlDbType.Int);
                parameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(parameter);
                command.Parameters.AddRange(Parameters(new Input(username)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // The cast to int relies on the batch having set @dbOwner to 0 or 1 on every path.
                // The owner check is made before count is read.
                int dbOwner = (int)command.Parameters["@dbOwner"].Value;
                if( dbOwner == 1 )
                {
                    RaiseInvalidDatabaseOwnerRemoveException();
                }

                count = 0;
                SqlHelper.GetValue(command,Variables.Count,ref count);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string UserName;

            public Input(string username)
            {
                UserName = username;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.I)]
            UserName,

            [Variable(Direction.O)]
            Count
        }
    }
}
