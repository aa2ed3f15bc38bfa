/*
 * Produces a T-SQL script that grants server-level permissions to a managementdb account and
 * returns it through the script out parameter; the script is never run here. The script is built
 * only when IsAwsRdsSqlServer, executed over the context connection, reports true. For Windows
 * accounts a conditional CREATE LOGIN comes first.
 */
using System.Data;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Text;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountSetupScriptGet : AuditDatabaseStoredProcedure<DatabaseAccountSetupScriptGet, DatabaseAccountSetupScriptGet.Input,
               DatabaseAccountSetupScriptGet.Output, DatabaseAccountSetupScriptGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, bool isWindowsAuthentication, out string script)
        {
            // Set first, so the path where IsAwsRdsSqlServer reports false returns null.
            script = null;

            CheckVersion(clientVersion);

            if (StoredProcedure<IsAwsRdsSqlServer, IsAwsRdsSqlServer.Input, IsAwsRdsSqlServer.Output, IsAwsRdsSqlServer.Variables>.
                ExecuteNonQuery("context connection=true", default(IsAwsRdsSqlServer.Input)).Result)
            {
                StringBuilder SetupScriptStmt = new StringBuilder();
                string userNameQuote = SqlHelper.GetQuoteName(username);
                // The single-quoted form is compared as a string value against
                // sys.server_principals.name. The GetQuoteName form is used where the login is an
                // identifier.
                string userNameQuoteWithSingleQuote = SqlHelper.GetQuoteNameWithSingleQuote(username);
                if (isWindowsAuthentication)
                {
                    SetupScriptStmt.AppendFormat(@"
IF NOT EXISTS(SELECT name from sys.server_principals WHERE name = {0})
    BEGIN CREATE LOGIN {1} FROM WINDOWS END", userNameQuoteWithSingleQuote, userNameQuote);
                    SetupScriptStmt.AppendLine();
                }

                // All four permissions are granted WITH GRANT OPTION, which lets the account grant
                // them on to other principals. Each statement names the account in identifier
                // form.
                SetupScriptStmt.AppendFormat(@"
GRANT ALTER ANY LOGIN TO {0} WITH GRANT OPTION
GRANT ALTER TRACE TO {0} WITH GRANT OPTION
GRANT VIEW ANY DEFINITION TO {0} WITH GRANT OPTION
GRANT VIEW SERVER STATE TO {0} WITH GRANT OPTION", userNameQuote);

                script = SetupScriptStmt.ToString();
            }
        }

        public struct Input
        {
            [InputMapping(Index = 0)]
            public string UserName;
            /// <summary>
            /// Indexes follow the procedure's parameters after clientVersion, and the script output
            /// sits at index 2.
            /// </summary>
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
            /// <summary>
            /// Size -1 declares NVARCHAR(MAX), so the whole script fits in the output.
            /// </summary>
            [OutputMapping(Index = 2, Type = SqlDbType.NVarChar, Size = -1)]
            public string Script;
        }

        public enum Variables
        {
            [Variable(Direction = Direction.Input)]
            UserName,
            [Variable(Direction = Direction.Input)]
            IsWindowsAuthentication,
            [Variable(Direction = Direction.Output)]
            Script,
        }
    }
}
