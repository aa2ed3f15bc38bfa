/*
 * Reads the version string of an audit store database after checking the client's version.
 * StoredProcedure calls CheckVersion first, then connects with a connection string built from the
 * remaining inputs. It runs VersionGet with an @Version nvarchar output parameter of size 10 and
 * copies the result into the out argument through SqlHelper.GetValue. Input, Output and Variables
 * describe the three connection inputs and the one output, without clientVersion, for the
 * GatewayStoredProcedure base.
 */
using System.Data;
using System.Data.SqlClient;

using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseVersionGetV1 : GatewayStoredProcedure<AuditStoreDatabaseVersionGetV1, AuditStoreDatabaseVersionGetV1.Input, AuditStoreDatabaseVersionGetV1.Output, AuditStoreDatabaseVersionGetV1.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters, out string version)
        {
            // Runs before version is assigned and before any connection is made.
            CheckVersion(clientVersion);
            // An empty string is what the caller gets when no value is copied back, such as after
            // a SqlException.
            version = string.Empty;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand command = CreateCommand(sqlConnection, "VersionGet", true))
                    {
                        // A variable-length output parameter needs an explicit Size. With a size
                        // of 10, a longer value coming back from VersionGet is cut to its first 10
                        // characters.
                        SqlParameter versionParam = new SqlParameter("@Version", SqlDbType.NVarChar, 10);
                        versionParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(versionParam);

                        command.ExecuteNonQuery();

                        // Read after ExecuteNonQuery, once the output parameter holds its value;
                        // Variables.Version matches the @Version name.
                        SqlHelper.GetValue<string>(command, Variables.Version, ref version);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handed to RaiseError; other exception types propagate.
                RaiseError(ex);
            }
        }

        public struct Input
        {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
            public string ServerName;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
            public string DatabaseName;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.NVarChar, 10)]
            public string Version;
        }

        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            ServerName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            DatabaseName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AdditionalConnectionParameters,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Version
        }	
    }
}
