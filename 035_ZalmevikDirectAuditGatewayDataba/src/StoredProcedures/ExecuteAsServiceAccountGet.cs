/*
 * A SQL CLR procedure reads the ExecuteAs value from the database it runs in, using the in-process
 * context connection instead of a connection string. It takes the first row of
 * sys.extended_properties with the fixed property name, converted to NVARCHAR(128) to fit
 * Output.ExecuteAs. When no row matches, executeAs stays null, and a SqlException goes to
 * RaiseError.
 */
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class ExecuteAsServiceAccountGet : GatewayStoredProcedure<
        ExecuteAsServiceAccountGet, ExecuteAsServiceAccountGet.Input,
        ExecuteAsServiceAccountGet.Output, ExecuteAsServiceAccountGet.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        public struct Output
        {
            [OutputMapping(ExecuteAsServiceAccountGet.Variables.ExecuteAs, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(out string executeAs)
        {
            executeAs = null;
            try
            {
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    conn.Open();
                    string statement = string.Format("SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '{0}'", "Zalmevik.Database.StoredProcedures.ServiceAccount");
                    using (SqlCommand cmd = CreateCommand(conn, statement))
                    {
                        executeAs = (string)cmd.ExecuteScalar();
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
        /// <summary>
        /// Empty because the procedure takes no inputs; it fills the base type's Input type
        /// argument.
        /// </summary>
        public struct Input { }
    }
}
