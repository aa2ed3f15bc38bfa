/*
 * Produces a T-SQL script that grants server-level view permissions to a collector account and
 * returns it through the script out parameter; the script is never run here. The script is built
 * only when the IsAwsRdsSqlServer procedure, executed over the context connection, reports true.
 * For Windows accounts the script begins with a conditional CREATE LOGIN.
 */
using System.Data;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Text;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorAccountSetupScriptGet : AuditDatabaseStoredProcedure<CollectorAccountSetupScriptGet, CollectorAccountSetupScriptGet.Input,
               CollectorAccountSetupScriptGet.Output, CollectorAccountSetupScriptGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, bool isWindowsAuthentication, out string script)
        {
            // Set before anything else, so the path where IsAwsRdsSqlServer reports false returns
            // null.
            script = null;

            CheckVersion(clientVersion);

            if (StoredProcedure<IsAwsRdsSqlServer, IsAwsRdsSqlServer.Input, IsAwsRdsSqlServer.Output, IsAwsRdsSqlServer.Variables>.
                ExecuteNonQuery("context connection=true", default(IsAwsRdsSqlServer.Input)).Result)
            {
                StringBuilder SetupScriptStmt = new StringBuilder();
                string userNameQuote = SqlHelper.GetQuoteName(username);
                // The single-quoted form is compared as a string value against
                // sys.server_principals.name. The GetQuoteName form is used where the login
                // appears as an identifier.
                string userNameQuoteWithSingleQuote = SqlHelper.GetQuoteNameWithSingleQuote(username);
                if (isWindowsAuthentication)
                {
                    SetupScriptStmt.AppendFormat(@"
IF NOT EXISTS(SELECT name from sys.server_principals WHERE name = {0})
    BEGIN CREATE LOGIN {1} FROM WINDOWS END", userNameQuoteWithSingleQuote, userNameQuote);
                    SetupScriptStmt.AppendLine();
                }

                // Two grants follow, both naming the account in identifier form. Unlike the
                // managementdb account script, they carry no WITH GRANT OPTION.
                SetupScriptStmt.AppendFormat(@"
GRANT VIEW ANY DEFINITION TO {0}
GRANT VIEW SERVER STATE TO {0}", userNameQuote);

                script = SetupScriptStmt.ToString();
            }
        }

        public struct Input
        {
            [InputMapping(Index = 0)]
            public string UserName;
            /// <summary>
            /// Indexes follow the procedure's parameters after clientVersion, with the script
            /// output at index 2.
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
            /// Size -1 declares the output as NVARCHAR(MAX), so the full script is not truncated.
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
