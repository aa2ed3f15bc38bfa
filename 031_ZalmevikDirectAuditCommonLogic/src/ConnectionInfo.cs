using System;
using System.Data.SqlClient;
using System.Security;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Wrap the connection information with an object.
    /// We don't intended to implement a full featured connection string builder to replace the standard one.
    /// Instead, this object is used to replace both connectionString and SqlCredential parameter in the code.
    /// </summary>
    public class ConnectionInfo : IDisposable
    {
        public string ConnectionString { get; private set; }
        public string UserId { get; private set; }
        public SecureString SecurePassword { get; private set; }

        public SqlCredential SqlCredential { get; private set; }

        public ConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public ConnectionInfo(string connectionString, SqlCredential sqlCredential)
        {
            ConnectionString = connectionString;
            SqlCredential = sqlCredential;
        }

        /// <summary>
        /// The password is copied and made read-only, so the caller may dispose its own instance,
        /// and SqlCredential accepts only a read-only SecureString. A credential is built only when
        /// both a user id and a password are given.
        /// </summary>
        public ConnectionInfo(string connectionString, string userId, SecureString securePassword)
        {
            ConnectionString = connectionString;
            UserId = userId;
            if(securePassword != null)
            {
                SecurePassword = securePassword.Copy();
                SecurePassword.MakeReadOnly();
                if (!String.IsNullOrEmpty(userId))
                {
                    SqlCredential = new SqlCredential(userId, SecurePassword);
                }
            }
        }

        #region Connection method

        /// <summary>
        /// Create a new SqlConnection.
        /// </summary>
        public SqlConnection GetConnection()
        {
            // The caller owns and must dispose the returned connection. When SqlCredential is set,
            // the connection string must not also carry a user id, a password or integrated
            // security, because SqlConnection rejects that combination.
            var conn = new SqlConnection(ConnectionString);
            if(SqlCredential != null)
            {
                conn.Credential = SqlCredential;
            }
            return conn;
        }

        /// <summary>
        /// Create and open a new SqlConnection.
        /// </summary>
        public SqlConnection OpenConnection()
        {
            var conn = GetConnection();
            conn.Open();
            return conn;
        }

        #endregion

        #region Dispose pattern
        private bool m_disposed = false;

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            // On the finalizer path SecurePassword is left alone, because it may already have been
            // finalized.
            if (disposing)
            {
                if (SecurePassword != null)
                {
                    SecurePassword.Dispose();
                    SecurePassword = null;
                }
            }

            m_disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        ~ConnectionInfo()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
