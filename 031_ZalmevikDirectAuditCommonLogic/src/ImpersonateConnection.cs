using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// A connection to an SQL server, possibly impersonating a client as required.
    /// </summary>
    public class ImpersonateConnection : IDisposable
    {
        /// <summary>
        /// Create a connection.
        /// </summary>
        /// <param name="info">Connection information</param>
        /// <returns>New connection</returns>
        public static ImpersonateConnection Impersonate(ImpersonateConnectionInfo info)
        {
            return new ImpersonateConnection(info);
        }

        /// <summary>
        /// Construct a connection.
        /// </summary>
        /// <param name="info">Connection information</param>
        private ImpersonateConnection(ImpersonateConnectionInfo info)
        {
            m_info = info;
            try
            {
                // An empty or null username means no impersonation and no SQL authentication. The
                // third argument is true only when the server is not local.
                m_impersonation = !string.IsNullOrEmpty(info.Username) ? Impersonation.Create(info.Username, info.Password, !ServerInstance.IsLocalServer(info.Server), false) : null;
            }
            catch (ImpersonateException)
            {
                // If impersonation fails, the same username and password are used as a SQL login
                // instead. m_impersonation stays null, so Dispose clears no pools.
                m_isSqlAuthentication = true;
            }
        }

        /// <summary>
        /// Get a database connection.
        /// </summary>
        /// <returns>Database connection</returns>
        public SqlConnection GetConnection()
        {
            // A new connection is made on each call, and the caller owns and disposes it.
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// Get a server connection, which is a connection without a database.
        /// </summary>
        /// <returns>Server connection</returns>
        public SqlConnection GetServerConnection()
        {
            return new SqlConnection(ServerConnectionString);
        }

        // Properties

        /// <summary>
        /// The connection string for a database connection.
        /// </summary>
        public string ConnectionString => Database.AddConnectionParameters(Database.GetConnectionString(m_info.Server, m_info.Database, false, m_isSqlAuthentication, m_info.Username, m_info.Password), m_info.AdditionalConnectionParameters);

        /// <summary>
        /// The connection string for a server connection.
        /// </summary>
        public string ServerConnectionString => Database.AddConnectionParameters(Database.GetConnectionString(m_info.Server, null, false, m_isSqlAuthentication, m_info.Username, m_info.Password), m_info.AdditionalConnectionParameters);

        #region Private Members

        ImpersonateConnectionInfo m_info;
        Impersonation m_impersonation;
        bool m_isSqlAuthentication;
        bool m_hasDisposed;

        ~ImpersonateConnection()
        {
            // The finalizer passes false, so it only sets the flag and touches no managed objects.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_hasDisposed)
            {
                if (disposing)
                {
                    if (m_impersonation != null)
                    {
                        // Both pools are cleared while the impersonation is still held, so no
                        // pooled connection from that identity outlives it.
                        using (SqlConnection serverConnection = GetServerConnection())
                            SqlConnection.ClearPool(serverConnection);
                        using (SqlConnection connection = GetConnection())
                            SqlConnection.ClearPool(connection);
                        m_impersonation.Dispose();
                        m_impersonation = null;
                    }
                }
                // The flag is set on both paths, so later calls do nothing.
                m_hasDisposed = true;
            }
        }
        #endregion
    }
}
