/*
 * Creates a SQL Server login with a password in three steps. It checks the caller's version, then
 * writes a trace entry of the call with the password replaced by asterisks. It then builds a
 * CREATE LOGIN statement whose name and password pass through SqlHelper quoting helpers and sends
 * it through the pipe. Input marks Password with MaskTraceValue.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class SqlLoginAdd : AuditDatabaseStoredProcedure<SqlLoginAdd, SqlLoginAdd.Input, SqlLoginAdd.Output, SqlLoginAdd.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Creates a SQL login on the SQL server instance.     
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string login, string password)
        {
            SqlLoginAdd.CheckVersion(clientVersion);

            // The trace entry uses its own context connection, opened and disposed before the
            // CREATE LOGIN runs. It shows only the fixed mask string in place of the real
            // password.
            using (SqlConnection tcn = new SqlConnection("context connection=true"))
            {
                tcn.Open();
                SqlTrace.Trace(
                    tcn,
                    "exec SqlLoginAdd @login=N'{0}',@password=N'{1}'",
                    login, "****************");
            }


            string quoteName = SqlHelper.GetQuoteName(login);
            string dollarPassword = SqlHelper.GetQuoteNameWithSingleQuote(password);

            // T-SQL's CREATE LOGIN takes the login name as an identifier, so the values are
            // formatted into the text. The result is CREATE LOGIN, the name returned by
            // GetQuoteName, WITH PASSWORD =, then the string returned by
            // GetQuoteNameWithSingleQuote.
            string commandText =
                string.Format(
                    @"CREATE LOGIN {0} WITH PASSWORD = {1}",
                    quoteName,
                    dollarPassword);

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // init input parameters
                cmd.Parameters.AddRange(new SqlParameter[]{
                    InputParameter( Variables.Login, login),
                    InputParameter( Variables.Password, password)
                    });

                // execute command
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        public struct Input
        {
            public Input(string login, string password)
            {
                Login = login;
                Password = password;
            }

            [InputMapping((int)Variables.Login)]
            public string Login;

            [InputMapping((int)Variables.Password)]
            [MaskTraceValue()]
            public string Password;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Login,

            [Variable(Direction.Input)]
            Password,

        }
    }
}
