/*
 * Reports through a bit output whether the instance accepts SQL Server logins. It inverts the
 * server's integrated-security-only property in one T-SQL statement and reads the output parameter
 * back after the command has run.
 */
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Determine whether SQL Server Authentication is Enabled.
    /// </summary>
    public partial class IsSqlServerAuthenticationEnabled : AuditDatabaseStoredProcedure<IsSqlServerAuthenticationEnabled, IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output, IsSqlServerAuthenticationEnabled.Variables>
    {
        public struct Input { }
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            IsSqlServerAuthenticationEnabled.CheckVersion(clientVersion);

            // SERVERPROPERTY returns 1 when only Windows authentication is allowed. Casting to BIT
            // and applying ~ flips it, so 1 gives 0 (false) and 0 gives 1 (true, mixed mode).
            string commandText = " SELECT @Result = ~CAST( SERVERPROPERTY('IsIntegratedSecurityOnly') AS BIT) ";

            using (SqlCommand cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(
                    new SqlParameter[] {
                    OutputParameter( Variables.Result, SqlDbType.Bit)

                    });

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // The ref argument must be definitely assigned before GetValue, and false stays
                // the result unless GetValue writes another value.
                result = false;

                SqlHelper.GetValue<bool>(cmd, Variables.Result, ref result);
            }
        }
        

        public struct Output
        {
            [OutputMapping((int)Variables.Result, SqlDbType.Bit)]
            public bool Result;
        }
        

        public enum Variables
        {
            [Variable(Direction.Output)]
            Result = 0,
        }
    }
}
