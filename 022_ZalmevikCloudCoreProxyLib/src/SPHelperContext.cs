using System;
using System.Security;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Helper context holding credentials and server information
    /// </summary>
    public class SPHelperContext : IDisposable
    {
        /// <summary>
        /// Guards against releasing Password twice when Dispose is called more than once.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Indicate whether the context is read only
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Use alias for Admin login
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// All domain controllers (Netbios name stored here)
        /// </summary>
        public Dictionary<string, List<string>> ServerMap { get; set; }

        /// <summary>
        /// Dispose the instance 
        /// </summary>
        public void Dispose()
        {
            // Takes the managed cleanup path, which disposes Password; UserName and ServerMap are
            // left as they are.
            Dispose(true);
            // No finalizer is declared here, so this matters only for a derived class that adds
            // one.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose method, implements the Dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            if (disposing)
            {
                if (Password != null)
                {
                    Password.Dispose();
                }

                m_disposed = true;
            }
        }
    }
}
