/*
 * Returns the integer reported by an audit store database's DiskUsageGetUnallocated procedure. The
 * static StoredProcedure method checks the client version, resolves a connection string from
 * databaseId and opens a connection. It then declares one Int output parameter @Size, executes the
 * command and copies the output into size through SqlHelper.GetValue, keyed by Variables.Size. The
 * nested types restate the call: Input carries the id at mapping 0 and Output the size at mapping
 * 1.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseDiskUsageGetUnallocated : GatewayStoredProcedure<AuditStoreDatabaseDiskUsageGetUnallocated, AuditStoreDatabaseDiskUsageGetUnallocated.Input, AuditStoreDatabaseDiskUsageGetUnallocated.Output, AuditStoreDatabaseDiskUsageGetUnallocated.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int size)
        {
            CheckVersion(clientVersion);

            // Gives size a value before the try, as C# requires for the out parameter on every
            // path and for passing it by ref below.
            size = 0;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "DiskUsageGetUnallocated", true))
                    {
                        // Output parameters.
                        var paramSize = new System.Data.SqlClient.SqlParameter("@Size", System.Data.SqlDbType.Int);
                        paramSize.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramSize);

                        sqlCommand.ExecuteNonQuery();

                        SqlHelper.GetValue<int>(sqlCommand, Variables.Size, ref size);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is caught and handed to RaiseError; any other exception type
                // thrown in the try is not caught by this method.
                RaiseError(e);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Size;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId = 0,

            [Variable(Direction.Output)]
            Size = 1,
        }

    }

}
