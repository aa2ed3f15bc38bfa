/*
 * Three gateway procedures that open their own connection to a separate database, named by server,
 * database and, in two of them, extra connection parameters, and probe it with one scalar query.
 * IsV1DirectAuditDatabaseV1 counts extended properties named serviceConnectionPoint and reports
 * true only when exactly one exists. The two setup-ready procedures check the client version, then
 * count how many of db_datareader and db_datawriter the principal managementdb belongs to, and
 * report ready only when both are found. Each procedure sets its output to false before connecting
 * and passes any SqlException to RaiseError.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsV1DirectAuditDatabaseV1 : GatewayStoredProcedure<IsV1DirectAuditDatabaseV1, IsV1DirectAuditDatabaseV1.Input, IsV1DirectAuditDatabaseV1.Output, IsV1DirectAuditDatabaseV1.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;
            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;
            [InputMapping((int)Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Fills all three mapped fields in one call, in the same order as the stored
            /// procedure's input parameters.
            /// </summary>
            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Result, SqlDbType.Bit)]
            public bool Result;
        }

        /// <summary>
        /// The mapping attributes refer to these members through integer casts, so reordering the
        /// members changes which index each Input or Output field maps to.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            Result
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out bool result)
        {
            // Assigned before the try so the out parameter has a defined value of false if opening
            // the connection or running the query raises an SqlException.
            result = false;
            try
            {
                // A new SqlConnection is built from the caller's arguments instead of using the
                // context the procedure runs in, so the query sees the other database's catalog
                // views.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // COUNT returns 0, not NULL, when no property has that name, so the int cast
                    // below always receives a number.
                    string sql = string.Format("SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");
                    using(SqlCommand cmd=CreateCommand(conn,sql))
                    {
                        int pcount = (int) cmd.ExecuteScalar();
                        // Exactly one property gives true; zero, or two or more, give false.
                        result = (pcount == 1);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is handled here; other exception types leave the method
                // unchanged.
                RaiseError(e);
            }
        }
    }

    /// <summary>
    /// Runs the same role-membership query as IsV1DirectAuditSetupReadyV1 but takes no additional
    /// connection parameters and passes null for them.
    /// </summary>
    [Obsolete]
    public class IsV1DirectAuditSetupReady : GatewayStoredProcedure<IsV1DirectAuditSetupReady, IsV1DirectAuditSetupReady.Input, IsV1DirectAuditSetupReady.Output, IsV1DirectAuditSetupReady.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;
            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            public Input(string server, string database)
            {
                ServerName = server;
                DatabaseName = database;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.IsReady, SqlDbType.Bit)]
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

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string database,
            out bool isReady)
        {
            // The client version is checked before any connection is opened.
            CheckVersion(clientVersion);
            isReady = false;
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, null);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // Joins role memberships to principals twice, once to name the role and once
                    // to name the member, then counts rows where managementdb belongs to
                    // db_datareader or db_datawriter. Each membership is one row, so the count
                    // ranges from 0 to 2.
                    string sqlStatement = Build("SELECT COUNT(Members.name) FROM sys.database_role_members \r\n" +
                                                "                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id\r\n" +
                                                "                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id\r\n" +
                                                "                        WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'");
                    using (SqlCommand cmd = CreateCommand(conn, sqlStatement))
                    {
                        int roleCount = (int)cmd.ExecuteScalar();
                        // Ready only when both memberships exist: reader only gives 1 and false;
                        // reader plus writer gives 2 and true.
                        isReady = (2 == roleCount);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }

    /// <summary>
    /// Same check as the obsolete variant, but its Input and parameter list carry
    /// additionalConnectionParameters, which is passed on when the connection string is built.
    /// </summary>
    public class IsV1DirectAuditSetupReadyV1 : GatewayStoredProcedure<IsV1DirectAuditSetupReadyV1, IsV1DirectAuditSetupReadyV1.Input, IsV1DirectAuditSetupReadyV1.Output, IsV1DirectAuditSetupReadyV1.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;
            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;
            [InputMapping((int)Variables.AdditionalConnectionParameters)]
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
            [OutputMapping((int)Variables.IsReady, SqlDbType.Bit)]
            public bool IsReady;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            IsReady
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string server,
            string database,
            string additionalConnectionParameters,
            out bool isReady)
        {
            CheckVersion(clientVersion);
            isReady = false;
            try
            {
                // Unlike the obsolete variant, the caller's extra connection parameters are passed
                // through here instead of null.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    string sqlStatement = Build("SELECT COUNT(Members.name) FROM sys.database_role_members \r\n" +
                                                "                        LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id\r\n" +
                                                "                        LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id\r\n" +
                                                "                        WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'");
                    using (SqlCommand cmd = CreateCommand(conn, sqlStatement))
                    {
                        int roleCount = (int)cmd.ExecuteScalar();
                        // As in the obsolete variant, a count of 2 means managementdb is in both
                        // roles; any other count leaves isReady false.
                        isReady = (2 == roleCount);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
