/*
 * Lists the name of every SQL-authenticated login on the instance by selecting server principals
 * of type 'S' and streaming the rows to the client through the pipe. Output maps each row's single
 * column to Login.
 */
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class SqlLoginList : AuditDatabaseStoredProcedure<SqlLoginList, SqlLoginList.Input, SqlLoginList.Output, SqlLoginList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        /// <summary>
        /// Lists all SQL logins on the SQL server instance.     
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            SqlLoginList.CheckVersion(clientVersion);

            // The query takes no parameters, so Variables is empty and the command carries no
            // parameters. An instance with no SQL logins gives the caller an empty result set.
            string commandText =
                Build(
@"SELECT sys.server_principals.name
  FROM sys.server_principals
  WHERE sys.server_principals.type = 'S'");

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // execute command
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        public struct Output
        {
            [ColumnMapping()]
            public string Login;
        }
    }
}
