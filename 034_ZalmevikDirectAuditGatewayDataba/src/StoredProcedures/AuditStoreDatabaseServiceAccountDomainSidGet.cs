/*
 * Returns a binary SID value from an audit store database by calling its
 * ServiceAccountDomainSidGet procedure. StoredProcedure checks the client version, resolves the
 * connection string for databaseId and opens a connection. It declares a VarBinary output
 * parameter @Sid of length 85, executes the command and copies the result into sid through
 * SqlHelper.GetValue. Output declares the same type and length at mapping 1, and Variables numbers
 * DatabaseId 0 and Sid 1.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseServiceAccountDomainSidGet : GatewayStoredProcedure<AuditStoreDatabaseServiceAccountDomainSidGet, AuditStoreDatabaseServiceAccountDomainSidGet.Input, AuditStoreDatabaseServiceAccountDomainSidGet.Output, AuditStoreDatabaseServiceAccountDomainSidGet.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out byte[] sid)
        {
            CheckVersion(clientVersion);

            // initialize the output parameter
            sid = null;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (var sqlCommand = CreateCommand(sqlConnection, "ServiceAccountDomainSidGet", true))
                    {
                        // Output parameters.
                        var paramSid = new System.Data.SqlClient.SqlParameter("@Sid", System.Data.SqlDbType.VarBinary, 85);
                        // The 85 matches the length in Output's OutputMapping. SqlClient truncates
                        // a longer variable-length output value to the declared size, so the two
                        // numbers should change together.
                        paramSid.Direction = System.Data.ParameterDirection.Output;
                        sqlCommand.Parameters.Add(paramSid);

                        sqlCommand.ExecuteNonQuery();

                        SqlHelper.GetValue<byte[]>(sqlCommand, Variables.Sid, ref sid);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException reaches RaiseError; other exception types are not caught here.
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
            [OutputMapping(1, System.Data.SqlDbType.VarBinary, 85)]
            public byte[] Sid;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId = 0,

            [Variable(Direction.Output)]
            Sid = 1,
        }

    }

}
