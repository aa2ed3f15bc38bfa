/*
 * Reads one named value from sys.extended_properties over the caller's in-process context
 * connection and returns it as the executeAs output. Output and Variables describe that single
 * NVARCHAR(128) output to the surrounding stored-procedure framework.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ExecuteAsServiceAccountGet : GatewayStoredProcedure<ExecuteAsServiceAccountGet, ExecuteAsServiceAccountGet.Input, ExecuteAsServiceAccountGet.Output, ExecuteAsServiceAccountGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(out string executeAs)
        {
            // The out parameter must be assigned on every path, so it starts as null and stays
            // null when a SqlException is caught.
            executeAs = null;

            try
            {
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    // The value is converted to NVARCHAR(128) so that it fits the width declared
                    // in the output mapping below.
                    const string sql = "SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '" +
                                       "Zalmevik.Database.StoredProcedures.ServiceAccount" + @"'";

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // ExecuteScalar returns the first column of the first row, and null when
                        // no property matches.
                        executeAs = (string)command.ExecuteScalar();
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is routed to RaiseError; any other exception leaves this
                // method unhandled.
                RaiseError(e);
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            ExecuteAs,
        }
    }
}
