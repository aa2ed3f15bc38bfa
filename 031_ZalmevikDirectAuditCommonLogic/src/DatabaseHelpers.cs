using System.Data.SqlClient;
using System.Security;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Opens-ready SQL connections for the configuration wizards' connection tests.
    /// </summary>
    public static class DatabaseHelpers
    {
        /// <summary>
        /// A connection to the server (and database, when one is given): with the SQL login and
        /// password when a login is given, else with the caller's Windows identity. The additional
        /// connection parameters are appended as they stand.
        /// </summary>
        public static SqlConnection GetSqlConnection(string server, string database, string loginName, SecureString password,
            string applicationName, bool pooling, bool encrypt, bool trustServerCertificate, int connectTimeout,
            string additionalConnectionParameters)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }
            if (!string.IsNullOrEmpty(applicationName))
            {
                builder.ApplicationName = applicationName;
            }
            builder.Pooling = pooling;
            builder.Encrypt = encrypt;
            builder.TrustServerCertificate = trustServerCertificate;
            builder.ConnectTimeout = connectTimeout;
            bool sqlAuthentication = !string.IsNullOrEmpty(loginName);
            builder.IntegratedSecurity = !sqlAuthentication;

            string connectionString = builder.ConnectionString;
            if (!string.IsNullOrEmpty(additionalConnectionParameters))
            {
                connectionString = connectionString + ";" + additionalConnectionParameters;
            }

            if (!sqlAuthentication)
            {
                return new SqlConnection(connectionString);
            }

            SecureString secret = password == null ? new SecureString() : password.Copy();
            secret.MakeReadOnly();
            return new SqlConnection(connectionString, new SqlCredential(loginName, secret));
        }
    }
}
