/*
 * Adds an account to the collector database role and, for Windows accounts, creates the server
 * login first if it is missing. The batch refers to the account name through the mapped parameter.
 * The escaped bracketed name is spliced into the statements that need an identifier. The Count
 * output is read back from the command after execution.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorAccountAdd : AuditDatabaseStoredProcedure<CollectorAccountAdd, CollectorAccountAdd.Input, CollectorAccountAdd.Output, CollectorAccountAdd.Variables>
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
        /// The enum values match the mapping indices: UserName and IsWindowsAuthentication are 0
        /// and 1, like their InputMapping slots, and Count is pinned to 2 to match
        /// OutputMapping(2).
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

            // Doubling each ] escapes it inside a bracketed identifier, so a]b becomes [a]]b]. A
            // null name becomes an empty string.
            string quotedUserName = (username ?? string.Empty).Replace("]", "]]");

            string windowsAuthenticationStatement = string.Empty;
            // Only Windows accounts get a login here; otherwise Build receives an empty string and
            // the batch goes straight to user creation.
            if (isWindowsAuthentication)
                windowsAuthenticationStatement = Build("BEGIN TRY",
                                                    "IF NOT EXISTS(SELECT name from sys.server_principals WHERE name =", Variables.UserName, ")",
                                                    string.Format("BEGIN CREATE LOGIN [{0}] FROM WINDOWS END", quotedUserName),
                                                    "END TRY", "BEGIN CATCH END CATCH");


            // The empty CATCH blocks swallow failures from CREATE LOGIN or CREATE USER, so the
            // batch still reaches sp_addrolemember, and Count takes @@ROWCOUNT right after that
            // call.
            string cmdText = Build("SET", Variables.Count, "= 0",
                            windowsAuthenticationStatement,
                            "BEGIN TRY",
                            "IF NOT EXISTS(SELECT name from sys.database_principals WHERE name =", Variables.UserName, ")", "BEGIN",
                            string.Format("CREATE USER [{0}]", quotedUserName), "END",
                            "END TRY", "BEGIN CATCH END CATCH",
                            string.Format("EXEC sp_addrolemember 'collector', [{0}]", quotedUserName),
                            "SET", Variables.Count, "=@@ROWCOUNT");


            using (var cmd = CreateCommand(cmdText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(username, isWindowsAuthentication)));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                count = 0;
                // count has to be assigned before it can be passed by ref; GetValue then reads the
                // Count output into it.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
