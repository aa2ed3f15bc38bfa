using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class SqlLoginExist
    : AuditDatabaseStoredProcedure<
        SqlLoginExist,
        SqlLoginExist.Input,
        SqlLoginExist.Output,
        SqlLoginExist.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, String login, out Boolean exist)
        {
            // Runs before the query, so a client whose version is rejected gets no answer.
            CheckVersion(clientVersion);

            // The login name is bound as a variable rather than spliced into the text; only type
            // 'S' SQL logins count, so a Windows login of the same name gives 0.
            string StoredProcedureSqlStatement = Build(
              @"IF EXISTS (SELECT sys.server_principals.name FROM sys.server_principals WHERE sys.server_principals.type = 'S' AND sys.server_principals.name =", Variables.Login, ") SET", Variables.Exist, "= 1 ELSE SET", Variables.Exist, "= 0");

            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                command.Parameters.AddRange(Parameters(new Input(login)));
                SqlContext.Pipe.ExecuteAndSend(command);

                // Starts as false so the out parameter is still assigned if the output value
                // cannot be read.
                exist = false;
                // The bit output gives 1 when the login exists and 0 otherwise.
                command.GetValue<Boolean>(Variables.Exist, ref exist);
            }
        }


        /// <summary>
        /// Contains the variables used within the stored procedure's sql.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Input: the login name that is looked up.
            /// </summary>
            [Variable(Direction.Input)]
            Login,

            [Variable(Direction.Output)]
            Exist,
        }


        /// <summary>
        /// Contains the parameters mapping into the stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// @login
            /// </summary>
            [InputMapping((int)Variables.Login)]
            public String Login;


            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="login">@login</param>
            public Input(String login)
            {
                Login = login;
            }
        }

        /// <summary>
        /// Contains the columns mapping from the stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// @exist
            /// </summary>
            [OutputMapping((int)Variables.Exist, SqlDbType.Bit)]
            public Boolean Exist;
        }
    }
}
