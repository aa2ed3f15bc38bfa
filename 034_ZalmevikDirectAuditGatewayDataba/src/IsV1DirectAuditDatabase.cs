/*
 * Decides whether a given audit data store database is a V1-era DirectAudit database by connecting
 * to it and counting extended properties named serviceConnectionPoint. The server and database
 * names become a connection string, one scalar COUNT query runs, and the answer comes back in a
 * bit output parameter. SQL errors are handed to RaiseError rather than escaping as raw
 * exceptions.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    namespace StoredProcedures
    {
        /// <summary>
        /// Check the AuditDataStore database whether is V1 (or earlier) DirectAudit database
        /// </summary>
        /// <input>
        /// <para name="ServerName">The AuditDataStore database server name</para>
        /// <para name="DatabaseName">The Audit Data Store database name</para>
        /// </input>
        /// <output>
        /// <para name="IsV1DirectAuditDatabase">Indicate whether the database is V1 DirectAudit Audit Data Store</para>
        /// </output>
        public class IsV1DirectAuditDatabase : GatewayStoredProcedure<IsV1DirectAuditDatabase, IsV1DirectAuditDatabase.Input, IsV1DirectAuditDatabase.Output, IsV1DirectAuditDatabase.Variables>
        {
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
            public static void StoredProcedure(string server, string database, out bool result)
            {
                // Set before the try so the out parameter is false on any path that does not reach
                // the count check.
                result = false;

                try
                {
                    string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();

                        string sql = string.Format("SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");
                        using (SqlCommand command = CreateCommand(conn, sql))
                        {
                            int count = (int)command.ExecuteScalar();
                            // Exactly one matching property gives true, while zero or two or more
                            // give false. For example, a count of 2 yields false.
                            result = (count == 1);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    RaiseError(ex);
                }
            }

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

            public struct Output
            {
                /// <summary>
                /// Index 2 points at the third procedure parameter, result, which follows server
                /// and database at 0 and 1. It is sent as SQL bit.
                /// </summary>
                [OutputMapping(2, SqlDbType.Bit)]
                public bool Result;
            }

            public enum Variables
            {
                [Variable(Direction.Input)]
                ServerName,

                [Variable(Direction.Input)]
                DatabaseName,

                [Variable(Direction.Output)]
                Result
            }
        }
    }
}
