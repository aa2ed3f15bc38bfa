/*
 * Makes a principal a member of the managementdb database role, creating a server login for
 * Windows accounts and a database user where needed. It returns a count through the out parameter.
 * The batch has the same shape as the collector add procedure, but wraps the user and role steps
 * in an owner test. When the principal already owns the current database, those steps are skipped
 * and Count is set to 1 instead, so the owner case reports 1 rather than 0.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountAdd : AuditDatabaseStoredProcedure<DatabaseAccountAdd, DatabaseAccountAdd.Input, DatabaseAccountAdd.Output,
                                              DatabaseAccountAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, bool isWindowsAuthentication, out int count)
        {
            CheckVersion(clientVersion);

            string username_quote = SqlHelper.GetQuoteName(username);

            var windowsUserCommandString = string.Empty;
            // Only Windows accounts get the login step. For any other account the empty string
            // leaves the batch unchanged.
            if (isWindowsAuthentication)
            {
                // The login TRY block has an empty CATCH, so a failed CREATE LOGIN does not stop
                // the rest of the batch.
                windowsUserCommandString = Build(
                    @"BEGIN TRY",
                    @"IF NOT EXISTS(SELECT name from sys.server_principals WHERE name ="
                    , Variables.UserName
                    , @")",
                    string.Format("BEGIN CREATE LOGIN {0} FROM WINDOWS END", username_quote),
                    @"END TRY",
                    @"BEGIN CATCH END CATCH");
            }

            //Add the user to the current database only in the case that the databaseowner is
            //a different account (e.g. built-in dbo).
            var commandString = Build(
                @"SET",
                Variables.Count,
                "= 0",
                windowsUserCommandString,
                @"IF NOT EXISTS(SELECT sys.databases.owner_sid from sys.databases where sys.databases.name = DB_NAME() and sys.databases.owner_sid = SUSER_SID(", 
                Variables.UserName,
                "))",
                @"BEGIN",
                @"BEGIN TRY",
                @"IF NOT EXISTS(SELECT name from sys.database_principals WHERE name ="
                , Variables.UserName
                , ")",
                @"BEGIN",
                string.Format("CREATE USER {0}", username_quote),
                @"END",
                @"END TRY",
                @"BEGIN CATCH END CATCH",
                @"EXEC sp_addrolemember 'managementdb',", 
                Variables.UserName,                
                @"SET",
                Variables.Count,
                "=@@ROWCOUNT",
                @"END",
                "ELSE SET",
                Variables.Count,
                "=1");

            // The batch first sets Count to 0. In the non-owner path, a failed CREATE USER is
            // swallowed by its empty CATCH, and Count takes @@ROWCOUNT right after
            // sp_addrolemember. The owner test compares owner_sid with SUSER_SID of the given
            // name.
            using (var command = CreateCommand(commandString))
            {
                command.Parameters.AddRange(Parameters(new Input(username, isWindowsAuthentication)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Assigned before being passed by ref, as C# requires for an out parameter.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Indexes follow the procedure's parameters after clientVersion: username 0,
            /// isWindowsAuthentication 1, and count 2 in Output.
            /// </summary>
            [InputMapping(Index = 0)]
            public string UserName;
            [InputMapping(Index = 1)]
            public bool IsWindowsAuthentication;

            public Input(string username, bool isWindowsAuthentication)
            {
                UserName = username;
                IsWindowsAuthentication = isWindowsAuthentication;
            }
        }

        public struct Output
        {
            [OutputMapping(Index = 2, Type = SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction = Direction.Input)]
            UserName,
            [Variable(Direction = Direction.Input)]
            IsWindowsAuthentication,
            [Variable(Direction = Direction.Output)]
            Count,
        }
    }
}
