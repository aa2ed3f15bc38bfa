/*
 * Fetches one integer disk usage figure from an audit store database by calling that database's
 * DiskUsageGet procedure. StoredProcedure checks the client version, turns the database id into a
 * connection string, opens a connection, runs the command with a single Int output parameter named
 * @Size and copies the returned value into size. Input, Output and Variables describe the same
 * call as data, and the enum values match the mapping indexes: DatabaseId is 0 and Size is 1.
 */
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseDiskUsageGet : GatewayStoredProcedure<AuditStoreDatabaseDiskUsageGet, AuditStoreDatabaseDiskUsageGet.Input, AuditStoreDatabaseDiskUsageGet.Output, AuditStoreDatabaseDiskUsageGet.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int size)
        {
            CheckVersion(clientVersion);

            // Set before the try because C# needs the out parameter assigned on every path, and
            // needs the variable assigned before it is passed by ref to GetValue.
            size = 0;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "DiskUsageGet", true))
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
                // Only SqlException is caught and handed to RaiseError; other exception types
                // thrown inside the try are not caught by this method.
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
