using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class SqlLoginAdd
    : AuditDatabaseStoredProcedure<
        SqlLoginAdd,
        SqlLoginAdd.Input,
        SqlLoginAdd.Output,
        SqlLoginAdd.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, String login, String password)
        {
            CheckVersion(clientVersion);

            // The context connection is opened only to trace the call and is closed before the
            // login is created.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                // The password is written to the trace as a fixed mask, never as its value.
                connection.Trace("exec SqlLoginAdd @login=N'{0}',@password=N'{1}'", login, "****************");
            }

            // CREATE LOGIN does not accept parameters for the name or password, so both are
            // inlined: ] is doubled inside the bracketed name and ' is doubled inside the quoted
            // password; for example, a'b becomes 'a''b'.
            string StoredProcedureSqlStatement = Build(
              string.Format("CREATE LOGIN [{0}] WITH PASSWORD = '{1}'",
                  login == null ? null : login.Replace("]", "]]"),
                  password == null ? null : password.Replace("'", "''")));

            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // The Input parameters are still added, and Password is marked MaskTraceValue so
                // tracing hides it.
                command.Parameters.AddRange(Parameters(new Input(login, password)));
                // The login is created by this call; a duplicate login name makes the server raise
                // an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }


        /// <summary>
        /// Contains the variables used within the stored procedure's sql.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// &#64;login
            /// </summary>
            [Variable]
            Login,

            /// <summary>
            /// &#64;password
            /// </summary>
            [Variable]
            Password,
        }

        /// <summary>
        /// Contains the parameters mapping into the stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// #param login
            /// </summary>
            [InputMapping((int)Variables.Login)]
            public String Login;

            /// <summary>
            /// #param password
            /// </summary>
            [InputMapping((int)Variables.Password), MaskTraceValue]
            public String Password;


            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="password">#param password</param>
            /// <param name="login">#param login</param>
            public Input(String login, String password)
            {
                Login = login;
                Password = password;
            }
        }
    }
}
