namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.AuditDatabase;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// ExecuteAsServiceAccountGet
    /// </summary>
    public class ExecuteAsServiceAccountGet : AuditDatabaseStoredProcedure<
      ExecuteAsServiceAccountGet, ExecuteAsServiceAccountGet.Input, ExecuteAsServiceAccountGet.Output, ExecuteAsServiceAccountGet.Variables>
    {
        /// <summary>
        /// The OUT parameters to use with the Stored Procedure
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// ExecuteAs
            /// </summary>
            [OutputMapping(0, SqlDbType.NVarChar, 128)]
            public string ExecuteAs;
        }

        /// <summary>
        /// The enumerated variables to use with the Stored Procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// ExecuteAs
            /// </summary>
            [Variable(Direction.Output)]
            ExecuteAs,
        }

        /// <summary>
        /// Gets the service account name stored in the database's extended properties.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out string executeAs)
        {
            // Stays null when no extended property of that name exists, because ExecuteScalar
            // returns null for no rows.
            executeAs = null;
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                // Read the service account name from extended properties
                string sqlCommand = string.Format(
                   "SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '{0}'",
                   "Zalmevik.Database.StoredProcedures.ServiceAccount");

                using (SqlCommand command = CreateCommand(connection, sqlCommand))
                {
                    // The as cast yields null instead of throwing for a DBNull or non-string
                    // result.
                    executeAs = command.ExecuteScalar() as string;
                }
            }
        }
    }
}
