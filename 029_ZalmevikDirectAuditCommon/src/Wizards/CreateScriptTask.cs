/*
 * Builds SQL setup scripts for the audit store, management, V1 and reporting databases and writes
 * each one to a new file in a chosen folder. Each internal Create...ScriptFile method takes script
 * text from the matching database class and, for some, appends statements that create logins and
 * users and add them to roles. It then passes the text to CreateScriptFile, which opens a stream
 * through CreateFileStream and returns the full path it wrote. CreateFileStream names the file
 * from the current date and adds an index suffix when the name is taken. EscapeLiteral and
 * EscapeIdentifier are applied to names before they are placed inside SQL quotes or brackets.
 */
#define CODE_ANALYSIS
extern alias gateway;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;
using DatabaseVersion = Zalmevik.DirectAudit.Common.SqlClr.DatabaseVersion;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// Helper class for create script task
    /// </summary>
    public class CreateScriptTask
    {
        /// <summary>
        /// Suffix appended to the file name on a retry; index 2 gives "_2". It fills the last
        /// format argument: {4} when a database name is given, {3} when not.
        /// </summary>
        const string EXTENDED_NAME = "_{0}";

        /// <summary>
        /// A private constructor means the class is never instantiated; every member is static.
        /// </summary>
        private CreateScriptTask() { }

        /// <summary>
        /// CreateFileStream
        /// </summary>
        /// <param name="scriptLocation">scriptLocation</param>
        /// <param name="nameFormat">nameFormat</param>
        /// <param name="databaseName">databaseName</param>
        /// <returns>file stream</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private static System.IO.FileStream CreateFileStream(string scriptLocation, string nameFormat, string databaseName)
        {
            System.IO.FileStream stream = null;
            int fileNameIndex = 0;
            // Becomes true once CreateNew has opened a file, which ends the retry loop.
            bool exists = false;

            // The date is read once, so every retry uses the same year, month and day, even if
            // midnight passes during the loop.
            System.DateTime dt = System.DateTime.Now;
            string fileName = null;
            if (databaseName != null)
            {
                // The character class lists every character that Path reports as invalid in a file
                // name, passed through Regex.Escape, so that the database name can be used inside
                // a file name.
                Regex re = new Regex(string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars()))));
                // Invalid characters are removed rather than replaced. On Windows, "db:1" becomes
                // "db1".
                databaseName = re.Replace(databaseName, "");
                // The first attempt passes an empty suffix. The numbers are not zero-padded, so
                // March is written as "3".
                fileName = System.IO.Path.Combine(scriptLocation, string.Format(CultureInfo.CurrentCulture, nameFormat, databaseName, dt.Year.ToString(CultureInfo.InvariantCulture), dt.Month.ToString(CultureInfo.InvariantCulture), dt.Day.ToString(CultureInfo.InvariantCulture), string.Empty));
            }
            else
            {
                fileName = System.IO.Path.Combine(scriptLocation, string.Format(CultureInfo.CurrentCulture, nameFormat, dt.Year.ToString(CultureInfo.InvariantCulture), dt.Month.ToString(CultureInfo.InvariantCulture), dt.Day.ToString(CultureInfo.InvariantCulture), string.Empty));
            }
            do
            {
                try
                {
                    // CreateNew throws an IOException if the file already exists, so an existing
                    // script is never overwritten.
                    stream = new System.IO.FileStream(fileName, System.IO.FileMode.CreateNew);
                    exists = true;
                }
                catch (IOException ex)
                {
                    Log.Error("Script file {0} already exists, error={1}", fileName, ex.Message);
                    // The loop continues only when the failure is a name collision. Any other
                    // IOException is rethrown to the caller.
                    if (!File.Exists(fileName))
                    {
                        throw;
                    }
                }

                if (!exists)
                {
                    // The first retry uses index 1, so the names tried run base, base_1, base_2
                    // and so on until one can be created.
                    fileNameIndex++;
                    if (databaseName != null)
                    {
                        fileName = System.IO.Path.Combine(scriptLocation, string.Format(CultureInfo.CurrentCulture, nameFormat, databaseName, dt.Year.ToString(CultureInfo.CurrentCulture), dt.Month.ToString(CultureInfo.CurrentCulture), dt.Day.ToString(CultureInfo.CurrentCulture), string.Format(CultureInfo.CurrentCulture, EXTENDED_NAME, fileNameIndex)));
                    }
                    else
                    {
                        fileName = System.IO.Path.Combine(scriptLocation, string.Format(CultureInfo.CurrentCulture, nameFormat, dt.Year.ToString(CultureInfo.CurrentCulture), dt.Month.ToString(CultureInfo.CurrentCulture), dt.Day.ToString(CultureInfo.CurrentCulture), string.Format(CultureInfo.CurrentCulture, EXTENDED_NAME, fileNameIndex)));
                    }
                }
            }
            while (!exists);

            // The caller owns the open stream and must dispose it. CreateScriptFile does this with
            // using blocks.
            return stream;
        }

        /// <summary>
        /// Create the script file in the scriptLocation with the nameFormat (year, month, day)
        /// </summary>
        /// <param name="scriptLocation"></param>
        /// <param name="nameFormat"></param>
        /// <param name="scriptContent"></param>
        /// <returns></returns>
        public static string CreateScriptFile(string scriptLocation, string nameFormat, string scriptContent)
        {
            // Passing a null database name means nameFormat receives year, month, day and suffix
            // as {0} to {3}.
            return CreateScriptFile(scriptLocation, nameFormat, null, scriptContent);
        }

        /// <summary>
        /// Create the script file in the scriptLocation with the nameFormat (database, year, month, day)
        /// </summary>
        /// <param name="scriptLocation">script location</param>
        /// <param name="nameFormat">name format</param>
        /// <param name="databaseName">database name</param>
        /// <param name="scriptContent">script content</param>
        /// <returns>file name</returns>
        public static string CreateScriptFile(string scriptLocation, string nameFormat, string databaseName, string scriptContent)
        {
            var fileName = string.Empty;
            // The stream comes back already open on a name that did not exist before, so the
            // writer below never overwrites an existing file.
            using (var fstream = CreateFileStream(scriptLocation, nameFormat, databaseName))
            {
                using (var writer = new System.IO.StreamWriter(fstream))
                {
                    // WriteLine adds a line break after the script text. A StreamWriter built on a
                    // stream writes UTF-8 by default.
                    writer.WriteLine(scriptContent);
                    // Name is the full path of the file actually created, including any "_n"
                    // suffix, and it is what the method returns.
                    fileName = fstream.Name;
                }
            }
            return fileName;
        }

        // Escape a value used inside a quoted SQL string literal
        private static string EscapeLiteral(string value)
        {
            // Doubles single quotes so the value stays inside '...'; "a'b" becomes "a''b". Null is
            // passed through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        // Escape a value used inside a bracketed SQL identifier
        private static string EscapeIdentifier(string value)
        {
            // Doubles closing brackets so the value stays inside [...]; "x]y" becomes "x]]y". Null
            // is passed through as null.
            return value == null ? null : value.Replace("]", "]]");
        }

        // Compose Add Account Script for managementdb account
        //          [In]connection             - connection instance
        //          [In]type                   - audit store database type
        //          [In]isAwsRds               - whether is Amazon RDS SQL Server
        private static string ComposeAddAccountsScript(Connection connection, AuditStoreDatabaseType type, string database, bool isAwsRds)
        {
            Log.Verbose("Compose add accounts script");

            // Get accounts from Audit Servers
            var accounts = new Dictionary<Account, List<string>>();
            // Collects the management databases whose outgoing account could not be read. They are
            // reported later as a commented-out template.
            var failedSettings = new List<ManagementDatabase>();
            // Reading OutgoingAccount below may throw DirectAuditException. That affects only the
            // one setting, which is caught and recorded while the loop goes on.
            foreach (var setting in connection.LoadInstall().ManagementDatabases)
            {
                try
                {
                    var servers = new List<string>();
                    // Accounts are dictionary keys, so settings whose accounts compare equal share
                    // one list and get one script block.
                    if (accounts.ContainsKey(setting.OutgoingAccount))
                    {
                        servers = accounts[setting.OutgoingAccount];
                    }

                    // With servers A and B on the same account, the entry becomes [A, B]. The
                    // header comment then reads "A, B".
                    servers.Add(setting.Name);
                    accounts[setting.OutgoingAccount] = servers;
                }
                catch (DirectAuditException ex)
                {
                    failedSettings.Add(setting);
                    Log.Error("Failed to retreive the outgoing account of Audit Server {0} {1} {2}, error={3}",
                                setting.Name,
                                setting.ServerName,
                                setting.DatabaseName,
                                ex.Message);
                }
            }

            // Compose the add account script
            var stringBuilder = new StringBuilder();
            foreach (var account in accounts.Keys)
            {
                var server = string.Join(", ", accounts[account].ToArray());
                Log.Verbose("Compose add accounts script for Audit Server: {0}", server);

                stringBuilder.AppendFormat(Resources.COMMENT_GRANT_CONTROL_DB, server);
                stringBuilder.AppendLine("DECLARE @username nvarchar(max)");
                // @username holds the escaped name so the IF NOT EXISTS checks can compare against
                // the catalog views without repeating the literal.
                stringBuilder.AppendFormat("set @username = '{0}'\r\n\r\n", EscapeLiteral(account.UserName));


                // A Windows account gets a login FROM WINDOWS. Any other account gets a SQL login
                // with an empty password, which the operator fills in before running the script.
                if (account.IsWindowsAuthentication)
                {
                    stringBuilder.AppendLine(Resources.COMMENT_CREATE_WINDOWS_LOGIN);
                    stringBuilder.AppendFormat("IF NOT EXISTS(SELECT sys.server_principals.name from sys.server_principals WHERE sys.server_principals.name = @username)\r\nBEGIN \r\n    CREATE LOGIN [{0}] FROM WINDOWS \r\nEND\r\n\r\n", EscapeIdentifier(account.UserName));
                }
                else
                {
                    stringBuilder.AppendLine(Resources.COMMENT_CREATE_SQL_LOGIN);
                    // The type 'S' filter limits this existence check to SQL logins.
                    stringBuilder.AppendFormat("IF NOT EXISTS(SELECT sys.server_principals.name FROM sys.server_principals WHERE sys.server_principals.type = 'S' AND sys.server_principals.name = @username)\r\nBEGIN\r\n    CREATE LOGIN [{0}] WITH PASSWORD = ''   -- Please enter the password here\r\nEND\r\n\r\n", EscapeIdentifier(account.UserName));
                }


                // This block is emitted only for SQL Server stores that have a database name; the
                // V1 caller passes MSAccess, so it is skipped. The script switches to master for
                // the server-level grants, then returns to the target database with USE so that
                // the user and role statements that follow run there. {2} becomes 1 or 0 for
                // @IsAwsRds.
                if (type == AuditStoreDatabaseType.SqlServer && !string.IsNullOrEmpty(database))
                {
                    stringBuilder.AppendFormat("\r\nUSE [master]\r\n\r\n-- If this is Amazon RDS SQL server, need to grant server level permissions to Management Database Account\r\nDECLARE @IsAwsRds BIT = {2}     /* Please specify whether this is Amazon RDS SQL server */\r\nIF @IsAwsRds = 1\r\nBEGIN\r\nGRANT ALTER ANY LOGIN TO [{0}] WITH GRANT OPTION\r\nGRANT ALTER TRACE TO [{0}] WITH GRANT OPTION\r\nGRANT VIEW ANY DEFINITION TO [{0}] WITH GRANT OPTION\r\nGRANT VIEW SERVER STATE TO [{0}] WITH GRANT OPTION\r\nEND\r\n\r\nUSE [{1}]\r\n\r\n", EscapeIdentifier(account.UserName), EscapeIdentifier(database), (isAwsRds ? 1 : 0));
                }

                stringBuilder.AppendLine(Resources.COMMENT_CHECK_DB_OWNER);
                // Skips creating the user when the login already owns the current database,
                // because the owner is mapped to dbo.
                stringBuilder.AppendLine("IF NOT EXISTS(SELECT sys.databases.owner_sid from sys.databases where sys.databases.name = db_name() and sys.databases.owner_sid = SUSER_SID(@username))\r\nBEGIN");
                stringBuilder.AppendFormat(Resources.INDENT_SPACE, Resources.COMMENT_CREATE_DB_USER);
                stringBuilder.AppendFormat("    IF NOT EXISTS(SELECT sys.database_principals.name from sys.database_principals WHERE sys.database_principals.name = @username)\r\n    BEGIN\r\n        CREATE USER [{0}]\r\n    END\r\n\r\n", EscapeIdentifier(account.UserName));
                stringBuilder.AppendFormat(Resources.INDENT_SPACE, Resources.COMMENT_ADD_ROLE);
                // GO closes the batch so the next account's DECLARE @username does not redeclare a
                // variable in the same batch.
                stringBuilder.AppendFormat("    EXEC sp_addrolemember 'managementdb', [{0}]\r\nEND\r\nGO\r\n\r\n", EscapeIdentifier(account.UserName));
            }

            // When any account could not be read, a template for a login, user and role grant is
            // appended. Every statement is prefixed with "--", so it does nothing until the
            // operator fills in the names and removes the comment marks.
            if (failedSettings.Count > 0)
            {
                // Failed to execute block script to grant control database for management database account
                // In this case -- add default account to control database
                stringBuilder.AppendLine(Resources.COMMENT_GRANT_CONTROL_DB_FAILED);
                foreach (ManagementDatabase database1 in failedSettings)
                {
                    // Lists each failed server and database in the template's header.
                    stringBuilder.AppendFormat(Resources.COMMENT_CONTROL_DB, database1.ServerName, database1.DatabaseName);
                }
                stringBuilder.AppendLine("--DECLARE @username nvarchar(max)");
                stringBuilder.AppendLine("--set @username = '' -- Please enter login name here\r\n");
                stringBuilder.AppendLine(Resources.COMMENT_CREATE_WINDOWS_LOGIN);
                stringBuilder.AppendLine("--IF NOT EXISTS(SELECT sys.server_principals.name from sys.server_principals WHERE sys.server_principals.name = @username)\r\n--BEGIN \r\n--    CREATE LOGIN [] FROM WINDOWS         -- Please enter login name here\r\n--END\r\n\r\n");
                stringBuilder.AppendLine(Resources.COMMENT_CREATE_SQL_LOGIN);
                stringBuilder.AppendLine("--IF NOT EXISTS(SELECT sys.server_principals.name FROM sys.server_principals WHERE sys.server_principals.type = 'S' AND sys.server_principals.name = @username)\r\n--BEGIN\r\n--    CREATE LOGIN [] WITH PASSWORD = ''  -- Please enter login name and password here\r\n--END\r\n\r\n");

                if (type == AuditStoreDatabaseType.SqlServer && !string.IsNullOrEmpty(database))
                {
                    // This block is fully commented out. Here {0} is the database and {1} is the
                    // RDS flag.
                    stringBuilder.AppendFormat("\r\n--USE [master]\r\n\r\n-- If this is Amazon RDS SQL server, need to grant server level permissions to Management Database Account\r\n-- DECLARE @IsAwsRds BIT = {1}     /* Please specify whether this is Amazon RDS SQL server */\r\n-- IF @IsAwsRds = 1\r\n--BEGIN\r\n--GRANT ALTER ANY LOGIN TO [] WITH GRANT OPTION\r\n--GRANT ALTER TRACE TO [] WITH GRANT OPTION\r\n--GRANT VIEW ANY DEFINITION TO [] WITH GRANT OPTION\r\n--GRANT VIEW SERVER STATE TO [] WITH GRANT OPTION\r\n--END\r\n\r\n--USE [{0}]\r\n\r\n", database, isAwsRds);
                }

                stringBuilder.AppendLine(Resources.COMMENT_CHECK_DB_OWNER);
                stringBuilder.AppendLine("--IF NOT EXISTS(SELECT sys.databases.owner_sid from sys.databases where sys.databases.name = db_name() and sys.databases.owner_sid = SUSER_SID(@username))\r\n--BEGIN");
                stringBuilder.AppendFormat(Resources.INDENT_SPACE, Resources.COMMENT_CREATE_DB_USER);
                stringBuilder.AppendLine("  --IF NOT EXISTS(SELECT sys.database_principals.name from sys.database_principals WHERE sys.database_principals.name = @username)\r\n  --BEGIN\r\n  --    CREATE USER []\t\t\t\t        -- Please enter database user name here\r\n  --END\r\n\r\n");
                stringBuilder.AppendFormat(Resources.INDENT_SPACE, Resources.COMMENT_ADD_ROLE);
                stringBuilder.AppendLine("  --EXEC sp_addrolemember 'managementdb', []\t-- Please enter database user name here\r\n--END\r\n--GO\r\n\r\n");
            }

            return stringBuilder.ToString();
        }

        internal static string CreateAuditStoreServerScriptFile(string database, string scriptLocation, string nameFormat, bool isAwsRds)
        {
            // The audit store server script is written on its own, without the account statements
            // that the database script gets.
            string script = AuditStoreDatabase.GetSetupServerScript(database, string.Empty, string.Empty, isAwsRds);
            return CreateScriptFile(scriptLocation, nameFormat, script);
        }

        internal static string CreateAuditStoreDatabaseScriptFile(Connection connection, string database, string scriptLocation, string nameFormat, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
        {
            var scripttext = new StringBuilder();
            // The current Windows user's name is passed into the setup script text.
            string username = WindowsIdentity.GetCurrent().Name;
            scripttext.AppendLine(AuditStoreDatabase.GetSetupDatabaseScript(database, string.Empty, username, customExecuteAs, isAwsRds, integrityCheckEnabled));
            // The account grants are appended after the database setup, so in the script they come
            // after the statements that set up the database.
            scripttext.AppendLine(ComposeAddAccountsScript(connection, AuditStoreDatabaseType.SqlServer, database, isAwsRds));
            return CreateScriptFile(scriptLocation, nameFormat, scripttext.ToString());
        }

        internal static string CreateManagementServerScriptFile(string database, string scriptLocation, string nameFormat)
        {
            string script = ManagementDatabase.GetSetupServerScript(database, string.Empty, string.Empty);
            return CreateScriptFile(scriptLocation, nameFormat, script);
        }

        internal static string CreateManagementDatabaseScriptFile(string database, string scriptLocation, string nameFormat, string customExecuteAs)
        {
            // The current database version is written into the script as @clientVersion further
            // down.
            Version databaseVersion = DatabaseVersion.GetCurrentVersion();

            var scripttext = new StringBuilder();
            scripttext.AppendLine(ManagementDatabase.GetSetupDatabaseScript(database, string.Empty, customExecuteAs));

            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            // The user running the wizard receives a Windows login, a database user, the 'user'
            // role and administrator rights below.
            scripttext.AppendFormat(Resources.COMMENT_GRANT_CURRENT_USER, identity.Name);
            scripttext.AppendLine("DECLARE @username nvarchar(max)");
            scripttext.AppendFormat("set @username = '{0}'\r\n\r\n", EscapeLiteral(identity.Name));
            scripttext.AppendLine(Resources.COMMENT_CREATE_WINDOWS_LOGIN);
            scripttext.AppendFormat("IF NOT EXISTS(SELECT sys.server_principals.name from sys.server_principals WHERE sys.server_principals.name = @username)\r\nBEGIN \r\n    CREATE LOGIN [{0}] FROM WINDOWS \r\nEND\r\n\r\n", EscapeIdentifier(identity.Name));
            scripttext.AppendLine(Resources.COMMENT_CREATE_DB_USER);
            // The database name is escaped as a literal because it appears inside N'...'. The user
            // is created only if no principal with that name exists and the current login does not
            // own the database.
            scripttext.AppendFormat("IF NOT EXISTS(SELECT sys.database_principals.name from sys.database_principals WHERE sys.database_principals.name = @username)\r\nAND NOT EXISTS(SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = N'{1}' and sys.databases.owner_sid = SUSER_SID(@username))\r\nBEGIN\r\n    CREATE USER [{0}]\r\nEND\r\n\r\n", EscapeIdentifier(identity.Name), EscapeLiteral(database));
            scripttext.AppendLine(Resources.COMMENT_ADD_ROLE);
            // The role is added only when the current login is not the owner, since an owner is
            // already mapped to dbo.
            scripttext.AppendFormat("IF NOT EXISTS(SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = N'{1}' and sys.databases.owner_sid = SUSER_SID(@username))\r\nBEGIN\r\n    EXEC sp_addrolemember 'user', [{0}]\r\nEND\r\nGO\r\n\r\n", EscapeIdentifier(identity.Name), EscapeLiteral(database));
            scripttext.AppendLine(Resources.COMMENT_SET_ADMIN);
            // ManagementDatabaseAdministratorSet receives the client version and the SID of the
            // current login. @count is declared as an OUTPUT parameter and is not used after the
            // call.
            scripttext.AppendFormat("DECLARE @clientVersion nvarchar(255)\r\nDECLARE @trusteeSid varbinary(max)\r\nDECLARE @count int\r\n\r\nset @clientVersion = '{0}'\r\nset @trusteeSid = SUSER_SID('{1}')\r\n\r\nEXECUTE ManagementDatabaseAdministratorSet\r\n   @clientVersion,\r\n   @trusteeSid,\r\n   @count OUTPUT\r\nGO\r\n\r\n", databaseVersion, EscapeLiteral(identity.Name));
            return CreateScriptFile(scriptLocation, nameFormat, scripttext.ToString());
        }

        internal static string CreateV1DirectAuditDatabaseScriptFile(Connection connection, string database, string scriptLocation, string nameFormat)
        {
            var scripttext = new StringBuilder();
            string username = WindowsIdentity.GetCurrent().Name;
            scripttext.AppendLine(V1DirectAuditDatabase.GetSetupDatabaseScript(database, username));
            // MSAccess as the type, with isAwsRds false, means ComposeAddAccountsScript leaves out
            // the Amazon RDS block for V1 databases.
            scripttext.AppendLine(ComposeAddAccountsScript(connection, AuditStoreDatabaseType.MSAccess, database, false));
            return CreateScriptFile(scriptLocation, nameFormat, scripttext.ToString());
        }

        internal static string CreateReportingServerScriptFile(string database, string scriptLocation, string nameFormat)
        {
            // As for the other server scripts, the data and log locations are left empty.
            string script = ReportingDatabase.GetSetupServerScript(database, string.Empty, string.Empty);
            // Only the server script is written, with no account statements added.
            return CreateScriptFile(scriptLocation, nameFormat, script);
        }

        internal static string CreateReportingDatabaseScriptFile(string database, string scriptLocation, string nameFormat, string reportingEngine)
        {
            // The reporting engine's account is granted its role in the new database by the script.
            string script = ReportingDatabase.GetSetupDatabaseScript(database, string.Empty, reportingEngine);
            // The reporting script is written exactly as ReportingDatabase returns it, with
            // nothing appended.
            return CreateScriptFile(scriptLocation, nameFormat, script);
        }
    }
}
