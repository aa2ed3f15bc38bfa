/*
 * Reports whether the SQL Server instance accepts SQL Server logins as well as Windows logins.
 * After the version check it runs one SELECT through the context pipe, which assigns the Result
 * output variable, then reads that variable back into the out parameter.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class IsSqlServerAuthenticationEnabled : AuditDatabaseStoredProcedure<IsSqlServerAuthenticationEnabled, IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output, IsSqlServerAuthenticationEnabled.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            CheckVersion(clientVersion);
            // SERVERPROPERTY('IsIntegratedSecurityOnly') is 1 when only Windows authentication is
            // allowed. Casting it to BIT and applying ~ inverts it, so 1 becomes false and 0
            // (mixed mode) becomes true.
            string command = StoredProcedure.Build(
                "SELECT",
                Variables.Result, "= ~CAST( SERVERPROPERTY('IsIntegratedSecurityOnly') AS BIT)"
            );

            using (SqlCommand sqlCommand = StoredProcedure.CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(StoredProcedure.Parameters(default(Input)));
                
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                result = default(bool);
                SqlHelper.GetValue(sqlCommand, Variables.Result, ref result);
            }
        }

        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Variable(Direction.Output)] Result
        }
    }
}
