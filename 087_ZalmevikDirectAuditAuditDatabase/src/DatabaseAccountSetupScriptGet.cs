/*
 * Builds the setup script for an account on an AWS RDS SQL Server instance. It grants ALTER ANY
 * LOGIN, ALTER TRACE, VIEW ANY DEFINITION and VIEW SERVER STATE, each WITH GRANT OPTION, so the
 * account can pass these rights on. For Windows authentication it prepends a CREATE LOGIN guarded
 * by a sys.server_principals check. The text is returned and not run, and outside RDS the out
 * value stays null. The structure matches CollectorAccountSetupScriptGet except for the
 * permissions granted.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseAccountSetupScriptGet : AuditDatabaseStoredProcedure<DatabaseAccountSetupScriptGet, DatabaseAccountSetupScriptGet.Input, DatabaseAccountSetupScriptGet.Output, DatabaseAccountSetupScriptGet.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, Boolean isWindowsAuthentication, out string script)
        {
            // Assigning null first satisfies the out parameter and is the result whenever the RDS
            // branch is skipped.
            script = null;

            CheckVersion(clientVersion);

            // The server type is read through the context connection before any text is built.
            IsAwsRdsSqlServer.Output isRDS = IsAwsRdsSqlServer.ExecuteNonQuery("context connection=true", new IsAwsRdsSqlServer.Input());
            if (isRDS.Result)
            {
                StringBuilder sb = new StringBuilder();
                string quotedUser = SqlHelper.GetQuoteName(username);
                // The name appears in two forms: a quoted string for the sys.server_principals
                // lookup, and a quoted identifier for CREATE LOGIN and the GRANT lines.
                string quotedUserString = SqlHelper.GetQuoteNameWithSingleQuote(username);
                if (isWindowsAuthentication)
                {
                    sb.AppendFormat("\r\nIF NOT EXISTS(SELECT name from sys.server_principals WHERE name = {0})\r\n    BEGIN CREATE LOGIN {1} FROM WINDOWS END", quotedUserString, quotedUser);
                    // The line break keeps the guarded CREATE LOGIN apart from the first GRANT.
                    sb.AppendLine();
                }

                // All four GRANT lines reuse {0}, so one quoted name receives every permission.
                sb.AppendFormat("\r\nGRANT ALTER ANY LOGIN TO {0} WITH GRANT OPTION\r\nGRANT ALTER TRACE TO {0} WITH GRANT OPTION\r\nGRANT VIEW ANY DEFINITION TO {0} WITH GRANT OPTION\r\nGRANT VIEW SERVER STATE TO {0} WITH GRANT OPTION", quotedUser);

                script = sb.ToString();
            }
        }

        public struct Input
        {
            [InputMappingAttribute(0)]
            public string UserName;
            [InputMappingAttribute(1)]
            public Boolean IsWindowsAuthentication;

            public Input(string username, bool isWindowsAuthentication)
            {
                UserName = username;
                IsWindowsAuthentication = isWindowsAuthentication;
            }
        }

        public struct Output
        {
            /// <summary>
            /// -1 is the ADO.NET size for NVARCHAR(MAX), so the script is not held to a fixed
            /// length.
            /// </summary>
            [OutputMappingAttribute(2, SqlDbType.NVarChar, -1)]
            public string Script;
        }

        public enum Variables
        {
            [Variable]
            UserName,
            [Variable]
            IsWindowsAuthentication,
            [Variable(Direction = Direction.Output)]
            Script,
        }
    }
}
