/*
 * Holds the address of one management database and checks facts about it through gateway stored
 * procedures. The address is the server, the database, a machine name taken from the server
 * string, a connection string and an optional domain controller. One public constructor gets its
 * connection string from Database.GetConnectionString; the other builds a SQL-login string itself.
 * IsDatabaseUser and DatabaseId each run one stored procedure on first read and cache the result
 * in a nullable field, and ADForest creates and connects a forest the same way. Validate checks
 * database type, then version, then user membership, and every log line strips the password from
 * the connection string first.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

using Database = Zalmevik.DirectAudit.Common.Logic.Api.DB.Database;
using Installation = Zalmevik.DirectAudit.Common.Logic.Api.DB.Installation;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;

namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    public class Connection
    {
        /// <summary>
        /// Created and connected by the ADForest getter on first read, unless a caller assigns one
        /// first.
        /// </summary>
        private ADForest m_forest = null;
        private string m_server = null;
        private string m_database = null;
        private string m_machine = null;
        private string m_connectionString = null;
        /// <summary>
        /// Null means not yet queried; only a successful IsUser call fills it, and it is then
        /// reused for the object's lifetime.
        /// </summary>
        private bool? m_isUser = null;
        /// <summary>
        /// Same lazy rule as m_isUser, filled only by a successful ManagementDatabaseIdGet call.
        /// </summary>
        private int? m_databaseId = null;
        private string m_domainController = null;
        /// <summary>
        /// True only when the SQL-login constructor ran; it is exposed through isSQLAuthentication
        /// together with the stored user and password.
        /// </summary>
        private bool m_sqlAuthentication = false;
        private string m_user = null;
        private string m_password = null;

        /// <summary>
        /// Private, so outside code has to go through a constructor that at least sets a server.
        /// </summary>
        private Connection() { }

        /// <summary>
        /// Passes a null domain controller, which ADForest later hands to ADForest.CreateInstance
        /// unchanged.
        /// </summary>
        public Connection(string server, string database) : this(server, database, null) { }

        public Connection(string server, string database, string domainController)
        {
            // Only the server is checked here; database may be null or empty and goes as is to
            // Database.GetConnectionString.
            if (string.IsNullOrEmpty(server))
                throw new ArgumentNullException("server");

            m_domainController = domainController;

            m_server = server;
            m_database = database;
            // The machine name is derived from the server string rather than passed in, so both
            // always describe the same host.
            m_machine = ServerInstance.GetMachine(server);
            m_connectionString = Database.GetConnectionString(server, database, true);
        }

        public Connection(string server, string database, string domainController,
            string user, string password)
        {
            // All four values must be non-empty, and an empty string also raises
            // ArgumentNullException naming that parameter.
            if (string.IsNullOrEmpty(server))
                throw new ArgumentNullException("server");
            if (string.IsNullOrEmpty(database))
                throw new ArgumentNullException("database");
            if (string.IsNullOrEmpty(user))
                throw new ArgumentNullException("user");
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException("password");

            m_domainController = domainController;

            m_server = server;
            m_database = database;
            m_machine = ServerInstance.GetMachine(server);
            m_sqlAuthentication = true;
            m_user = user;
            m_password = password;
            // The builder escapes values containing separators or quotes. ServerName and
            // DatabaseName read the fields assigned just above, so those assignments must stay
            // before this block.
            SqlConnectionStringBuilder stringBuilder = new SqlConnectionStringBuilder();
            stringBuilder.DataSource = this.ServerName;
            stringBuilder.InitialCatalog = this.DatabaseName;
            stringBuilder.Pooling = true;
            stringBuilder.MaxPoolSize = 300;
            // Traffic is encrypted, and TrustServerCertificate set to true makes the client accept
            // the server certificate without validating its chain.
            stringBuilder.Encrypt = true;
            stringBuilder.TrustServerCertificate = true;
            stringBuilder.UserID = user;
            stringBuilder.Password = password;
            // With integrated security off, the UserID and Password above authenticate the session
            // instead of the Windows identity.
            stringBuilder.IntegratedSecurity = false;
            m_connectionString = stringBuilder.ConnectionString;
        }

        public ADForest ADForest
        {
            get
            {
                // The setter stores any value without calling Connect, and assigning null makes
                // the next read create and connect a fresh forest.
                if (m_forest == null)
                {
                    m_forest = ADForest.CreateInstance(m_domainController);
                    m_forest.Connect();
                }
                return m_forest;
            }
            set
            {
                m_forest = value;
            }
        }

        public string DomainController { get { return m_domainController; } }
        public string ServerName { get { return m_server; } }
        public string DatabaseName { get { return m_database; } }
        public string MachineName { get { return m_machine; } }
        public string ConnectionString { get { return m_connectionString; } }

        /// <summary>
        /// Parses the string and drops the Password key so log lines never carry the SQL login
        /// password. A string without a password comes back only re-normalized by the builder.
        /// </summary>
        private static string GetLoggableConnectionString(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            builder.Remove("Password");
            return builder.ConnectionString;
        }

        public bool IsDatabaseUser
        {
            get
            {
                // The procedure runs again on every read until a value is cached, so a failure is
                // retried on the next read.
                if (!m_isUser.HasValue)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.IsUser: {0}", GetLoggableConnectionString(ConnectionString));
                        IsUser.Output results =
                            StoredProcedure<IsUser,
                                   IsUser.Input,
                                   IsUser.Output,
                                   IsUser.Variables>.ExecuteNonQuery(
                                ConnectionString, new IsUser.Input());
                        Log.Verbose("GatewayDatabase.IsUser result: {0}", results.Result);

                        m_isUser = results.Result;
                    }
                    catch (SqlException ex)
                    {
                        Log.Error("Failed to check if current user is a user of current database. (connection={0}) Reason: {1}",
                                   GetLoggableConnectionString(ConnectionString), ex.Message);
                        // m_isUser is still null after this handler, so unless the handler throws,
                        // reading .Value below raises InvalidOperationException.
                        ExceptionHandler.HandleSqlException(ex);
                    }
                }
                return m_isUser.Value;
            }
        }

        public int DatabaseId
        {
            get
            {
                // Same lazy, retry-until-cached pattern as IsDatabaseUser.
                if (!m_databaseId.HasValue)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.ManagementDatabaseIdGet: {0}",
                                    GetLoggableConnectionString(ConnectionString));
                        // The id is looked up by this object's own server and database names, sent
                        // as procedure inputs over the same connection.
                        ManagementDatabaseIdGet.Output results =
                            StoredProcedure<ManagementDatabaseIdGet,
                                            ManagementDatabaseIdGet.Input,
                                            ManagementDatabaseIdGet.Output,
                                            ManagementDatabaseIdGet.Variables>.ExecuteNonQuery(
                                ConnectionString,
                                new ManagementDatabaseIdGet.Input(this.ServerName, this.DatabaseName));
                        Log.Verbose("GatewayDatabase.ManagementDatabaseIdGet result: {0}", results.Id);
                        m_databaseId = results.Id;
                    }
                    catch (SqlException ex)
                    {
                        Log.Error("Failed to get the system id of current database. (connection={0}) Reason: {1}",
                                   GetLoggableConnectionString(ConnectionString), ex.Message);
                        // As with IsDatabaseUser, a handler that returns leaves m_databaseId null,
                        // and .Value then throws InvalidOperationException.
                        ExceptionHandler.HandleSqlException(ex);
                    }
                }
                return m_databaseId.Value;
            }
        }

        public bool isSQLAuthentication { get { return m_sqlAuthentication; } }
        public string SqlUserName { get { return m_user; } }
        public string SqlUserPassword { get { return m_password; } }

        /// <summary>
        /// Checks run in a fixed order: type, then version, then membership. Only SqlException is
        /// caught, so the DirectAuditException thrown inside either try block reaches the caller
        /// directly.
        /// </summary>
        private void Validate(string connectionString)
        {
            try
            {
                Log.Verbose("GatewayDatabase.DatabaseTypeGet: {0}", GetLoggableConnectionString(connectionString));
                DatabaseTypeGet.Output results =
                    StoredProcedure<DatabaseTypeGet,
                           DatabaseTypeGet.Input,
                           DatabaseTypeGet.Output,
                           DatabaseTypeGet.Variables>.ExecuteNonQuery(
                        connectionString, new DatabaseTypeGet.Input());
                Log.Verbose("GatewayDatabase.DatabaseTypeGet result: {0}", results.Type);

                // The integer returned by the procedure is compared with the ManagementDatabase
                // member of DatabaseType.
                if (results.Type != (int)DatabaseType.ManagementDatabase)
                    throw new DirectAuditException(Properties.Resources.ERROR_INVALID_MNGT_DATABASE);
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to check database type. (connection={0}) Reason: {1}",
                           GetLoggableConnectionString(connectionString), ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            try
            {
                Log.Verbose("GatewayDatabase.VersionGet: {0}", GetLoggableConnectionString(connectionString));
                VersionGet.Output results =
                    StoredProcedure<VersionGet,
                           VersionGet.Input,
                           VersionGet.Output,
                           VersionGet.Variables>.ExecuteNonQuery(
                        connectionString, new VersionGet.Input());
                Log.Verbose("GatewayDatabase.VersionGet result: {0}", results.Version);
                // Only case is ignored, so "1.10" or "1.1.0" fail this check.
                if (!results.Version.Equals("1.1", StringComparison.OrdinalIgnoreCase))
                    throw new DirectAuditException(Properties.Resources.ERROR_INVALID_MNGT_DATABASE_VERSION);
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to check database version. (connection={0}) Reason: {1}",
                           GetLoggableConnectionString(connectionString), ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            // IsDatabaseUser queries ConnectionString, not the connectionString parameter; through
            // the public Validate() both are the same string.
            if (!IsDatabaseUser)
                throw new DirectAuditException(Properties.Resources.ERROR_INVALID_USER);
        }
        
        public void Validate()
        {
            Validate(ConnectionString);
        }

        /// <summary>
        /// Hands this connection to the Installation constructor, which decides what to read
        /// through it.
        /// </summary>
        public Installation LoadInstall()
        {
            return new Installation(this);
        }

        /// <summary>
        /// Reading DatabaseId and IsDatabaseUser here runs their stored procedures if not cached
        /// yet, so tracing can hit the database and fail the same way.
        /// </summary>
        public void Trace()
        {
            Log.Verbose("Connection string: {0}", GetLoggableConnectionString(ConnectionString));
            Log.Verbose("Database ID: {0}", DatabaseId);
            Log.Verbose("Database name: {0}", DatabaseName);
            Log.Verbose("Domain controller: {0}", DomainController);
            Log.Verbose("Is database user: {0}", IsDatabaseUser);
        }
    }
}
