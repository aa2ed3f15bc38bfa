/*
 * Returns the version string of an audit store database named by server and database. After the
 * client version check, it connects to that database, calls its VersionGet procedure with an
 * NVarChar(10) output parameter, and copies the value into version. It differs from
 * AuditStoreDatabaseDatabaseVersionGet, which streams a result set from DatabaseVersionGet and
 * takes no client version. The class is marked Obsolete.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public class AuditStoreDatabaseVersionGet : GatewayStoredProcedure<AuditStoreDatabaseVersionGet, AuditStoreDatabaseVersionGet.Input, AuditStoreDatabaseVersionGet.Output, AuditStoreDatabaseVersionGet.Variables>
    {
        #region Input/Output definition

        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;

            [InputMapping(1)]
            public string DatabaseName;

            public Input(string server, string database)
            {
                ServerName = server;
                DatabaseName = database;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            DatabaseName = 1,
            [Variable(Direction.Output)]
            Version = 2,
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Version, System.Data.SqlDbType.NVarChar, 10)]
            public string Version;
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out string version)
        {
            // Runs before version is assigned and before any connection is opened.
            CheckVersion(clientVersion);

            // string.Empty is the value left when the call fails before GetValue copies anything.
            version = string.Empty;
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using(SqlCommand cmd = CreateCommand(connection, "VersionGet"))
                    {
                        // A variable-length output parameter needs a Size. 10 sets the maximum
                        // number of characters the procedure can hand back.
                        SqlParameter versionParam = new SqlParameter("@Version", System.Data.SqlDbType.NVarChar, 10);
                        versionParam.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(versionParam);

                        cmd.ExecuteNonQuery();

                        // Read after ExecuteNonQuery, because the output value exists only once
                        // the command has completed.
                        SqlHelper.GetValue(cmd, Variables.Version, ref version);
                    }
                }
            }
            catch (SqlException ex)
            {
                // SqlException goes to RaiseError; any other exception propagates unchanged.
                RaiseError(ex);
            }
        }
    }
}
