/*
 * Answers whether a SQL-authenticated login with a given name exists on the instance. A single
 * T-SQL batch tests sys.server_principals and sets a bit output parameter, which is read back into
 * the out argument after the command runs. Output and Variables carry the same bit under the name
 * Exist.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SqlLoginExist : AuditDatabaseStoredProcedure<SqlLoginExist, SqlLoginExist.Input, SqlLoginExist.Output, SqlLoginExist.Variables>
    {
        /// <summary>
        /// Determines whether a SQL login exists on the SQL server instance.     
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string login, out bool exist)
        {
            SqlLoginExist.CheckVersion(clientVersion);

            // Type 'S' limits the match to SQL logins, so a Windows login or group with the same
            // name gives 0. The name comparison follows the server's collation for case.
            string commandText =
                @" IF EXISTS (SELECT sys.server_principals.name
  FROM sys.server_principals
  WHERE sys.server_principals.type = 'S'
  AND sys.server_principals.name = @Login
	) SET @Exist = 1 ELSE SET @Exist = 0 ";



            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // init input parameters
                cmd.Parameters.AddRange(new SqlParameter[]{
                    InputParameter( Variables.Login, login),
                    OutputParameter( Variables.Exist, SqlDbType.Bit)
                    });

                // execute command
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // parse output parameters
                exist = false;
                // exist is set to false first because a ref argument must be assigned. False
                // remains the answer unless GetValue writes the returned bit.
                SqlHelper.GetValue<bool>(cmd, Variables.Exist, ref exist);

            }
        }

        public struct Input
        {
            public Input(string login)
            {
                Login = login;
            }

            [InputMapping((int)Variables.Login)]
            public string Login;
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Exist, SqlDbType.Bit)]
            public bool Exist;

        }


        public enum Variables
        {
            [Variable(Direction.Input)]
            Login,

            [Variable(Direction.Output)]
            Exist,

        }
    }
}
