/*
 * Builds a T-SQL script that grants an account VIEW ANY DEFINITION and VIEW SERVER STATE, and only
 * does so when the IsAwsRdsSqlServer check reports an RDS server. For Windows authentication, the
 * script first creates the login when no server principal of that name exists. The script is
 * returned through the out parameter and is not executed here. On any other server the result is
 * null. Input, Output and Variables restate the procedure's parameters as the type arguments of
 * AuditDatabaseStoredProcedure.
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
    public class CollectorAccountSetupScriptGet : AuditDatabaseStoredProcedure<CollectorAccountSetupScriptGet, CollectorAccountSetupScriptGet.Input, CollectorAccountSetupScriptGet.Output, CollectorAccountSetupScriptGet.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string username, Boolean isWindowsAuthentication, out string script)
        {
            // script starts as null, so a server that is not RDS gets no script back.
            script = null;

            // The caller's version string is checked before any query runs.
            CheckVersion(clientVersion);

            // The RDS check runs over the context connection, which is the caller's own in-process
            // session.
            IsAwsRdsSqlServer.Output isRDS = IsAwsRdsSqlServer.ExecuteNonQuery("context connection=true", new IsAwsRdsSqlServer.Input());
            if (isRDS.Result)
            {
                StringBuilder sb = new StringBuilder();
                string quotedUser = SqlHelper.GetQuoteName(username);
                // The single-quoted form goes into the WHERE comparison as a string literal, while
                // GetQuoteName's form goes where T-SQL expects an identifier, in CREATE LOGIN and
                // GRANT.
                string quotedUserString = SqlHelper.GetQuoteNameWithSingleQuote(username);
                if (isWindowsAuthentication)
                {
                    sb.AppendFormat("\r\nIF NOT EXISTS(SELECT name from sys.server_principals WHERE name = {0})\r\n    BEGIN CREATE LOGIN {1} FROM WINDOWS END", quotedUserString, quotedUser);
                    // AppendLine ends the IF block before the grants, so the two statements stay
                    // on separate lines.
                    sb.AppendLine();
                }

                // {0} is used twice, so both GRANT statements name the same quoted user.
                sb.AppendFormat("\r\nGRANT VIEW ANY DEFINITION TO {0}\r\nGRANT VIEW SERVER STATE TO {0}", quotedUser);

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
            /// Position 2 follows Input's 0 and 1, as script follows username and
            /// isWindowsAuthentication after clientVersion; -1 is the ADO.NET size for an
            /// NVARCHAR(MAX) value.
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
            /// <summary>
            /// Only Script is marked as output; the other two entries are inputs.
            /// </summary>
            [Variable(Direction = Direction.Output)]
            Script,
        }
    }
}
