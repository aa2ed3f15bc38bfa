/*
 * Renames the installation recorded in an audit store database that is found by server and
 * database name. It first reads the owning audit store id from the AuditStoreDatabase table over
 * the context connection. Next it checks that the caller may manage that audit store. Only then
 * does it open a connection to the audit store database and run its DatabaseInstallationSet
 * procedure with the new name. The Input struct and Variables enum hold the same four values the
 * procedure takes after clientVersion.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Update database installation.
    /// </summary>
    public class AuditStoreDatabaseInstallationSetV1 : GatewayStoredProcedure<AuditStoreDatabaseInstallationSetV1, AuditStoreDatabaseInstallationSetV1.Input, AuditStoreDatabaseInstallationSetV1.Output, AuditStoreDatabaseInstallationSetV1.Variables>
    {
        /// <summary>
        /// Update database installation.
        /// </summary>
        /// <param name="clientVersion">client version</param>
        /// <param name="server">database server name</param>
        /// <param name="database">database name</param>
        /// <param name="additionalConnectionParameters">additional connection parameters</param>
        /// <param name="installationName">new installation name</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters, string installationName)
        {
            // The version check comes before any database access, so an incompatible client is
            // turned away before the lookup runs.
            CheckVersion(clientVersion);

            // Server and database are bound as the @server and @database parameters instead of
            // being joined into the query text; Build supplies only the column and table names.
            var query = Build(
                "SELECT", Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.AuditStoreId, "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase),
                "WHERE", Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Server, "=", "@server", "AND",
                Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Database, "=", "@database"
            );

            int auditStoreId;
            // The context connection runs inside the calling session, so the lookup reads the
            // gateway's own AuditStoreDatabase table without a separate login.
            using (var context = new SqlConnection("context connection=true"))
            {
                context.Open();

                using (var command = SqlHelper.CreateCommand(context, query))
                {
                    command.Parameters.Add(new SqlParameter("@server", server));
                    command.Parameters.Add(new SqlParameter("@database", database));

                    // SingleRow reads only the first match, so if the same server and database
                    // pair appears in more than one row, the first row's audit store id is the one
                    // checked.
                    using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        reader.Read();

                        // convert field to it's value
                        auditStoreId = (int)reader[0];
                    }

                    SqlTrace.Trace(context, "Result: {0}", auditStoreId);
                }
            }

            // Permission is checked per audit store, not per database, and before any connection
            // to the audit store database is opened. This lookup sits outside the try block, so a
            // SqlException raised by it does not go through RaiseError.
            if (!CanManageAuditStore(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseInstallationSetV1 stored procedure.");
            }

            try
            {
                // The connection string is built from the caller's server, database and extra
                // parameters, not from the stored row, so the same server and database values both
                // find the permission record and pick the target database.
                var connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // call the stored procedure in the audit store database
                    using (var sqlCommand = CreateCommand(connection, "DatabaseInstallationSet", true))
                    {
                        // input parameter
                        var parameterInstallationName = new SqlParameter("@InstallationName", SqlDbType.NVarChar)
                        {
                            Direction = ParameterDirection.Input,
                            Value = installationName
                        };
                        // The name is sent as NVarChar with no size set, so ADO.NET infers the
                        // parameter length from the value.
                        sqlCommand.Parameters.Add(parameterInstallationName);

                        // execute
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is passed to RaiseError here; other exceptions propagate
                // unchanged.
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// database server name
            /// </summary>
            [InputMapping(0)]
            public string ServerName;

            /// <summary>
            /// database name
            /// </summary>
            [InputMapping(1)]
            public string DatabaseName;

            /// <summary>
            /// additional connection parameters
            /// </summary>
            [InputMapping(2)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// new installation name
            /// </summary>
            [InputMapping(3)]
            public string InstallationName;

            /// <summary>
            /// Constructor .
            /// </summary>
            /// <param name="server">database server name</param>
            /// <param name="database">database name</param>
            /// <param name="additionalConnectionParameters">additional connection parameters</param>
            /// <param name="installationName">new installation name</param>
            public Input(string server, string database, string additionalConnectionParameters, string installationName)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
                InstallationName = installationName;
            }
        }

        /// <summary>
        /// The variables.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Database server name.
            /// </summary>
            [Variable(Direction.Input)]
            ServerName,

            /// <summary>
            /// Database name.
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseName,

            /// <summary>
            /// additional connection parameters
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// new installation name
            /// </summary>
            [Variable(Direction.Input)]
            InstallationName,
        }
        /// <summary>
        /// The empty struct fills the base class's output type argument, because this procedure
        /// returns no values.
        /// </summary>
        public struct Output { }
    }
}
