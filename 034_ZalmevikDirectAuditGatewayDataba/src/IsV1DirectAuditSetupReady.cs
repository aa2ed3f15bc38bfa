/*
 * Checks whether an audit data store database has been prepared for use by verifying that the
 * database user named managementdb belongs to both the db_datareader and db_datawriter roles. The
 * client version is checked first. A connection to the named server and database then runs a
 * single COUNT over role memberships, and the result comes back as a bit output parameter. SQL
 * failures are routed through RaiseError.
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
        /// Check the AuditDataStore database if ready in V1 (or earlier) DirectAudit database
        /// </summary>
        /// <input>
        /// <para name="ServerName">The AuditDataStore database server name</para>
        /// <para name="DatabaseName">The Audit Data Store database name</para>
        /// </input>
        /// <output>
        /// <para name="IsReady">Indicate whether the DirectAudit Database is ready to store audit data</para>
        /// </output>
        public class IsV1DirectAuditSetupReady : GatewayStoredProcedure<IsV1DirectAuditSetupReady, IsV1DirectAuditSetupReady.Input, IsV1DirectAuditSetupReady.Output, IsV1DirectAuditSetupReady.Variables>
        {
            [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]

            public static void StoredProcedure(
                string clientVersion,
                string server,
                string database,
                out bool isReady)
            {
                // Runs before the out parameter is set and before any connection to the audit
                // store is opened.
                CheckVersion(clientVersion);
                isReady = false;

                try
                {
                    string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();

                        // The joins resolve role and member principal ids to names. The WHERE
                        // clause keeps only rows for managementdb in either of the two roles, so
                        // each of those roles it holds adds one to the count.
                        string sql = Build(@"SELECT COUNT(Members.name) FROM sys.database_role_members 
                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id
                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id
                        WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'");

                        using (SqlCommand command = CreateCommand(conn, sql))
                        {
                            int count = (int)command.ExecuteScalar();
                            // Both roles are required. Membership in db_datareader alone gives a
                            // count of 1 and false, both roles give 2 and true, and neither gives
                            // 0 and false.
                            isReady = (count == 2);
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
                /// Carries the ready flag back to the caller as SQL bit.
                /// </summary>
                [OutputMapping(2, SqlDbType.Bit)]
                public bool IsReady;
            }

            public enum Variables
            {
                [Variable(Direction.Input)]
                ServerName,

                [Variable(Direction.Input)]
                DatabaseName,

                [Variable(Direction.Output)]
                IsReady
            }
        }
    }
}
