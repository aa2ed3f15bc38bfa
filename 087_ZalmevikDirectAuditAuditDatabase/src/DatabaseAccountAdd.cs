/*
 * Grants an account the managementdb role. For Windows accounts it first creates the server login
 * if missing, then creates the database user if needed. An account whose login owns the current
 * database is left untouched. The account name reaches the existence checks as the mapped
 * parameter and the DDL as an escaped bracketed identifier. The resulting Count output is read
 * back after execution.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountAdd : AuditDatabaseStoredProcedure<DatabaseAccountAdd, DatabaseAccountAdd.Input, DatabaseAccountAdd.Output, DatabaseAccountAdd.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string UserName;
            [InputMapping(1)]
            public bool IsWindowsAuthentication;

            public Input(string username, bool isWindowsAuthentication)
            {
                this.UserName = username;
                this.IsWindowsAuthentication = isWindowsAuthentication;
            }
        }
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }
        /// <summary>
        /// The enum values match the mapping indices: 0 and 1 for the inputs, and Count pinned to 2
        /// for OutputMapping(2).
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            UserName,
            [Variable(Direction.Input)]
            IsWindowsAuthentication,
            [Variable(Direction.Output)]
            Count = 2
        };

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, bool isWindowsAuthentication, out int count)
        {
            CheckVersion(clientVersion);

            // Doubling ] keeps the name inside the brackets, so x]y becomes [x]]y]. A null name
            // becomes empty.
            string quotedUserName = (username ?? string.Empty).Replace("]", "]]");

            string windowsAuthenticationStatement = string.Empty;
            // Without Windows authentication no login is created, and an empty string takes this
            // slot in the batch.
            if (isWindowsAuthentication)
                windowsAuthenticationStatement = Build("BEGIN TRY",
                                                    "IF NOT EXISTS(SELECT name from sys.server_principals WHERE name =", Variables.UserName, ")",
                                                    string.Format("BEGIN CREATE LOGIN [{0}] FROM WINDOWS END", quotedUserName),
                                                    "END TRY", "BEGIN CATCH END CATCH");


            // If SUSER_SID of the name matches the database owner SID, no user or role change
            // happens and Count is set to 1. Otherwise, errors from CREATE USER are swallowed by
            // the empty CATCH so sp_addrolemember still runs, and Count takes its @@ROWCOUNT.
            string cmdText = Build("SET", Variables.Count, "= 0",
                            windowsAuthenticationStatement,
                             "IF NOT EXISTS(SELECT sys.databases.owner_sid from sys.databases where sys.databases.name = DB_NAME() and sys.databases.owner_sid = SUSER_SID(", Variables.UserName, "))",
                            "BEGIN",
                            "BEGIN TRY",
                            "IF NOT EXISTS(SELECT name from sys.database_principals WHERE name =", Variables.UserName, ")", "BEGIN",
                            string.Format("CREATE USER [{0}]", quotedUserName), "END",
                            "END TRY", "BEGIN CATCH END CATCH",
                            string.Format("EXEC sp_addrolemember 'managementdb', [{0}]", quotedUserName),
                            "SET", Variables.Count, "=@@ROWCOUNT",
                            "END",
                            "ELSE SET", Variables.Count, "=1");


            using (var cmd = CreateCommand(cmdText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(username, isWindowsAuthentication)));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                count = 0;
                // count must be assigned before being passed by ref; GetValue then reads the Count
                // output into it.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
