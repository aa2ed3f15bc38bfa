/*
 * Two SQL CLR stored procedures report whether a named audit store database is ready for the
 * gateway. Each one connects to that database and counts how many of the roles db_datareader and
 * db_datawriter the database user managementdb belongs to. Each procedure first passes the
 * caller's client version to CheckVersion, sets its output to false, builds a connection string
 * for the given server and database, opens a connection and runs one COUNT query. Only a count of
 * exactly two yields true. A SqlException from any of these steps is handed to RaiseError. The
 * second class differs only in forwarding additional connection parameters.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

// ReSharper disable once CheckNamespace
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Marked obsolete; unlike the V1 class below, it passes null in place of additional connection
	/// parameters when building the connection string.
	/// </summary>
	[Obsolete]
    public class IsV1DirectAuditSetupReady : GatewayStoredProcedure<IsV1DirectAuditSetupReady, IsV1DirectAuditSetupReady.Input, IsV1DirectAuditSetupReady.Output, IsV1DirectAuditSetupReady.Variables>
    {
        /// <summary>
        /// Each Input field is tied by InputMapping to the Variables member of the same name, so a
        /// field and its enum member have to be added or removed together.
        /// </summary>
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
            [OutputMapping((int)Variables.IsReady, System.Data.SqlDbType.Bit)]
            public bool IsReady;
        }

        /// <summary>
        /// The Direction on each member marks which values are read in and which one is returned;
        /// IsReady is the single output, sent back as a SQL bit.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,

            [Variable(Direction.Input)]
            DatabaseName,

            [Variable(Direction.Output)]
            IsReady,
        }

        /// <summary>
        /// The attribute declares execution under the LocalSystem SID for user callers; the client
        /// version is checked before any connection string is built.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, String server, String database, out bool isReady)
        {
            CheckVersion(clientVersion);

            // Set before the try block so the out parameter already holds false when building the
            // connection string, connecting or querying throws and RaiseError is reached.
            isReady = false;

            try
            {
                // Get the database connection string to database specified by managementdb
                var connectionString = GetAuditStoreDatabaseConnectionString(server, database, null);

                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();

					// Check whether the gateway's database user has the appropriate dbDataReader membership
                    var membershipCheckStatement = Build("SELECT COUNT(Members.name) FROM sys.database_role_members " +
                    "LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id\r\n" +
                    "LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id\r\n" +
                    "WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'");

                    using (var cmd = CreateCommand(connection, membershipCheckStatement))
                    {
                        // The query joins each role membership to the role's name and the member's
                        // name, so every role among db_datareader and db_datawriter that
                        // managementdb holds adds one row to the count.
                        var count = (Int32)cmd.ExecuteScalar();
                        // Example: managementdb in both db_datareader and db_datawriter gives 2
                        // and true; membership in only db_datareader gives 1 and false, and no
                        // membership gives 0 and false.
                        isReady = (count == 2);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Only SqlException is caught here; exceptions of other types leave the method
                // unhandled.
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Same membership check as the class above, with an extra AdditionalConnectionParameters input
    /// that is forwarded to GetAuditStoreDatabaseConnectionString.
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
            [OutputMapping((int)Variables.IsReady, System.Data.SqlDbType.Bit)]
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
            IsReady,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, String server, String database, String additionalConnectionParameters, out bool isReady)
        {
            CheckVersion(clientVersion);

            isReady = false;

            try
            {
                // Get the database connection string to database specified by managementdb
                var connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();

                    // Check whether the gateway's database user has the appropriate dbDataReader membership
                    var membershipCheckStatement = Build("SELECT COUNT(Members.name) FROM sys.database_role_members " +
                    "LEFT JOIN sys.database_principals AS Roles ON sys.database_role_members.role_principal_id = Roles.principal_id\r\n" +
                    "LEFT JOIN sys.database_principals AS Members ON sys.database_role_members.member_principal_id = Members.principal_id\r\n" +
                    "WHERE (Roles.name = 'db_datareader' OR Roles.name = 'db_datawriter') AND Members.name = 'managementdb'");

                    using (var cmd = CreateCommand(connection, membershipCheckStatement))
                    {
                        var count = (Int32)cmd.ExecuteScalar();
                        isReady = (count == 2);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
