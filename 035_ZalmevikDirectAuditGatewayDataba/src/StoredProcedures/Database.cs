/*
 * Defines gateway SQL CLR stored procedures that read or change audit store databases, each
 * deriving from GatewayStoredProcedure. Each class describes its parameter layout to the base
 * through its nested Input, Output and Variables types, using ordinals and directions. Most of
 * them open a connection through GetAuditStoreDatabaseConnectionString, run one query or remote
 * procedure, return values through out parameters and pass any SqlException to RaiseError.
 * AuditStoreDatabaseInstallationSet first looks up the store's id over the context connection and
 * checks CanManageAuditStore. AuditStoreDatabaseListByTypeV1 instead queries the local
 * AuditStoreDatabase table and streams its rows through SqlContext.Pipe. Every procedure except
 * AuditStoreDatabaseInstallationGet starts with CheckVersion.
 */
using System;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Reports whether a database with the given name exists on an audit store server.
    /// </summary>
    [Obsolete]
    public class DatabaseExists : GatewayStoredProcedure<DatabaseExists,DatabaseExists.Input,DatabaseExists.Output,DatabaseExists.Variables>
    {
        /// <summary>
        /// There is no field for the leading clientVersion argument: ordinal 0 is ServerName and
        /// ordinal 1 is DatabaseName, and the Exists output is ordinal 2.
        /// </summary>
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
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Output)]
            Exists
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out bool exists)
        {
            // The version check runs before any connection is opened, so a rejected client never
            // reaches the remote server.
            CheckVersion(clientVersion);

            exists = false;
            try
            {
                // Null is passed for the database and extra parameters because the lookup reads
                // sys.databases, which lists every database on the server.
                string instanceConnection = GetAuditStoreDatabaseConnectionString(server, null, null);
                using (SqlConnection connection = new SqlConnection(instanceConnection))
                {
                    connection.Open();

                    using (
                        SqlCommand command =
                            CreateCommand(connection, "SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = @dbname"))
                        {
                            // The name goes in as a parameter value rather than being joined into
                            // the SQL text.
                            command.Parameters.AddWithValue("@dbname", database);
                            // ExecuteScalar returns null when no row matches, and "as string"
                            // keeps that null. For example, a lookup for "Audit1" on a server
                            // without it gives null, so exists stays false.
                            string result = command.ExecuteScalar()  as string;

                            SqlTrace.Trace(connection, "DatabaseExists name: {0}", result);

                            // An empty name is treated the same as a missing row.
                            if (!String.IsNullOrEmpty(result))
                            {
                                exists = true;
                            }
                        }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Returns one SERVERPROPERTY value from an audit store server as an object.
    /// </summary>
    [Obsolete]
    public class ServerPropertyGet : GatewayStoredProcedure<ServerPropertyGet,ServerPropertyGet.Input,ServerPropertyGet.Output,ServerPropertyGet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string PropertyName;
            public Input(string server, string propertyName)
            {
                ServerName = server;
                PropertyName = propertyName;
            }
        }
        public struct Output
        {
            /// <summary>
            /// The output is Variant because SERVERPROPERTY returns sql_variant, so the value may
            /// be a string, a number or NULL.
            /// </summary>
            [OutputMapping(2, SqlDbType.Variant)]
            public object Result;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            PropertyName,
            [Variable(Direction.Output)]
            Result
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
        public static void StoredProcedure(string clientVersion, string server, string propertyName, out object result)
        {
            CheckVersion(clientVersion);

            result = null;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, null, null);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // String.Format inserts only the parameter name, giving "SELECT
                    // SERVERPROPERTY(@property)"; the caller's property name is supplied
                    // separately as a parameter value.
                    using (SqlCommand command =
                        CreateCommand(connection,
                            String.Format(
                                CultureInfo.InvariantCulture,
                                "SELECT SERVERPROPERTY({0})",
                                "@property")))
                    {
                        command.Parameters.Add(new SqlParameter("@property", propertyName));
                        // A property that SQL Server does not recognise yields NULL, which
                        // ExecuteScalar returns as DBNull.Value rather than null.
                        result = command.ExecuteScalar();

                        SqlTrace.Trace(connection, "ServerPropertyGet result: {0}", result);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    /// Reads the installation name stored in an audit store database by calling that database's
    /// DatabaseInstallationGet procedure.
    /// </summary>
    [Obsolete]
    public class AuditStoreDatabaseInstallationGet
        : GatewayStoredProcedure<AuditStoreDatabaseInstallationGet, AuditStoreDatabaseInstallationGet.Input,AuditStoreDatabaseInstallationGet.Output, AuditStoreDatabaseInstallationGet.Variables>
    {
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
            [OutputMapping(2, SqlDbType.NVarChar, 64)]
            public string InstallationName;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Output)]
            InstallationName,
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out string installationName)
        {
            // This starts as an empty string rather than null, so that is what the caller gets if
            // the call fails before the value is read.
            installationName = String.Empty;

            try
            {
                // The database name is passed this time, so DatabaseInstallationGet runs in that
                // audit store database itself.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, null);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, "DatabaseInstallationGet", true))
                    {
                        SqlParameter param = new SqlParameter("@InstallationName", SqlDbType.NVarChar, 64);
                        param.Direction = ParameterDirection.Output;
                        command.Parameters.Add(param);
                        command.ExecuteNonQuery();
                        // The output parameter is copied into installationName only after
                        // ExecuteNonQuery has completed.
                        SqlHelper.GetValue(command, Variables.InstallationName, ref installationName);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }

    /// <summary>
    ///  Helper Stored Procedure for GIP to set the Installation Name for an AuditStore.
    /// </summary>
    [Obsolete]
    public class AuditStoreDatabaseInstallationSet : GatewayStoredProcedure
    <AuditStoreDatabaseInstallationSet, AuditStoreDatabaseInstallationSet.Input, AuditStoreDatabaseInstallationSet.Output, AuditStoreDatabaseInstallationSet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string InstallationName;
            public Input(string server, string database, string installationName)
            {
                ServerName = server;
                DatabaseName = database;
                InstallationName = installationName;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            InstallationName,
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string installationName)
        {
            CheckVersion(clientVersion);

            // For root login,
            // Check whether target audit store is root audit store.
            // If not, we should check the login is audit store login.
            string autditStoreIdSql = Build("SELECT", Tables.AuditStoreDatabase.AuditStoreId, "FROM", typeof(Tables.AuditStoreDatabase),
                "WHERE", Tables.AuditStoreDatabase.Server,    "=", "@server",
                "AND", Tables.AuditStoreDatabase.Database,    "=", "@database");

            // This holds the AuditStoreId found in the gateway's AuditStoreDatabase table for the
            // given server and database pair, and it is used for the permission check.
            int result;
            // The context connection runs inside the calling session on the hosting server, so the
            // lookup reads the gateway's own tables and not the remote store.
            using (SqlConnection local_connection = new SqlConnection("context connection=true"))
            {
                local_connection.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(local_connection, autditStoreIdSql))
                {
                    cmd.Parameters.Add(new SqlParameter("@server", server));
                    cmd.Parameters.Add(new SqlParameter("@database", database));
                    // SingleRow limits the reader to the first matching row, and only column 0 is
                    // cast to int.
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        reader.Read();
                        result = (int)reader[0];
                    }
                    SqlTrace.Trace(local_connection, "Result: {0}", result);
                }
            }

            // The permission check runs before any connection to the remote store is opened, so an
            // unauthorised caller never reaches DatabaseInstallationSet.
            if (!CanManageAuditStore(result))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseInstallationSet stored procedure.");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, null);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, "DatabaseInstallationSet", true))
                    {
                        // No size is given, and the value is set directly, so the name is sent as
                        // supplied.
                        SqlParameter param = new SqlParameter("@InstallationName", SqlDbType.NVarChar);
                        param.Direction = ParameterDirection.Input;
                        param.Value = installationName;
                        command.Parameters.Add(param);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
        /// <summary>
        /// Output is empty and Variables lists only inputs because this procedure returns nothing.
        /// </summary>
        public struct Output { }
    }

    /// <summary>
    ///  Helper Stored Procedure for GIP to update the Installation Name for an AuditStore during install.
    /// </summary>
    [Obsolete]
    public class AuditStoreDatabaseInstallationUpdate : GatewayStoredProcedure
    <AuditStoreDatabaseInstallationUpdate, AuditStoreDatabaseInstallationUpdate.Input, AuditStoreDatabaseInstallationUpdate.Output, AuditStoreDatabaseInstallationUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string InstallationName;
            public Input(string server, string database, string installationName)
            {
                ServerName = server;
                DatabaseName = database;
                InstallationName = installationName;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            InstallationName,
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string installationName)
        {
            // Unlike AuditStoreDatabaseInstallationSet, no id lookup or CanManageAuditStore check
            // runs before the remote procedure is called.
            CheckVersion(clientVersion);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, null);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, "DatabaseInstallationUpdate", true))
                    {
                        // This sends the installation name as a plain NVarChar input to
                        // DatabaseInstallationUpdate in the target database.
                        SqlParameter param = new SqlParameter("@InstallationName", SqlDbType.NVarChar);
                        param.Direction = ParameterDirection.Input;
                        param.Value = installationName;
                        command.Parameters.Add(param);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
        /// <summary>
        /// Output is empty because nothing is returned to the caller.
        /// </summary>
        public struct Output { }
    }

    /// <summary>
    /// Lists the AuditStoreDatabase rows for one audit store and type, reading from the gateway's
    /// own table instead of a remote server.
    /// </summary>
    public class AuditStoreDatabaseListByTypeV1
        : GatewayStoredProcedure<AuditStoreDatabaseListByTypeV1, AuditStoreDatabaseListByTypeV1.Input,AuditStoreDatabaseListByTypeV1.Output, AuditStoreDatabaseListByTypeV1.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;
            [InputMapping(1)]
            public Int32 Type;
            public Input(int auditStoreId, int type)
            {
                AuditStoreId = auditStoreId;
                Type = type;
            }
        }
        /// <summary>
        /// Each field maps to an AuditStoreDatabase column, in the same order as the columns
        /// selected in the query below.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.Id)]
            public Int32 Id;
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.AuditStoreId)]
            public Int32 AuditStoreId;
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.Guid)]
            public Guid Guid;
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.Name)]
            public string Name;
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.Server)]
            public string Server;
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.Database)]
            public string Database;
            [ColumnMapping(typeof(Tables.AuditStoreDatabase), Tables.AuditStoreDatabase.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;
        }
        /// <summary>
        /// Only inputs are listed, because results go back as a streamed result set and not as out
        /// parameters.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            Type
        }
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int type)
        {
            CheckVersion(clientVersion);

            // When type is 2, the procedure returns without sending any result set, so the caller
            // receives no rows.
            if (type == 2)
            {
                return;
            }

            // Both filters must match. For example, auditStoreId 5 and type 1 return only rows
            // where AuditStoreId is 5 and Type is 1, and if no row matches, an empty result set is
            // sent.
            string commandText =
                " SELECT " +
                "  [AuditStoreDatabase].[Id] " +
                ",  [AuditStoreDatabase].[AuditStoreId] " +
                ",  [AuditStoreDatabase].[Guid] " +
                ",  [AuditStoreDatabase].[Name] " +
                ",  [AuditStoreDatabase].[Server] " +
                ",  [AuditStoreDatabase].[Database] " +
                ",  [AuditStoreDatabase].[AdditionalConnectionParameters] " +
                " FROM " +
                "  [AuditStoreDatabase]" +
                " WHERE " +
                "  [AuditStoreDatabase].[AuditStoreId]" +
                "  = " + "@AuditStoreId" +
                " AND " +
                "  [AuditStoreDatabase].[Type]" +
                "  = " + "@Type";
            using (SqlCommand command = CreateCommand(commandText))
            {
                // Both values are bound as int parameters rather than joined into the SQL text.
                command.Parameters.AddRange(new SqlParameter[]
                    {
                        InputParameter("@AuditStoreId", typeof(int), auditStoreId),
                        InputParameter("@Type", typeof(int), type)
                    });

                // ExecuteAndSend runs the command and sends its rows straight to the calling
                // client, so nothing is buffered here.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

    }
}
