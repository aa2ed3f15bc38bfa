/*
 * Wraps a pooled context with a sliding expiry deadline, ten minutes from creation or from the
 * last Touch, so a pruner can compare Expire with the current UTC time. Disposing the wrapper
 * disposes the wrapped context at most once.
 */
using System;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    internal class ExpireableDNContext : IDisposable
    {
        public static readonly TimeSpan ContextTTL = TimeSpan.FromMinutes(10);
        public PooledDNContext Ctx;
        // context's expire time, used for pruning
        public DateTime Expire;
        private bool m_disposed = false;

        public ExpireableDNContext(PooledDNContext ctx)
        {
            Ctx = ctx;
            Expire = DateTime.UtcNow + ContextTTL;
        }
        /// <summary>
        /// Resets the deadline to ten minutes from now rather than adding to the old one. A context
        /// touched two minutes before expiry then has ten minutes left, not twelve.
        /// </summary>
        public void Touch()
        {
            Expire = DateTime.UtcNow + ContextTTL;
        }
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing && !m_disposed)
            {
                Ctx.Dispose();
            }
            m_disposed = true;
        }
        #endregion
    }
}
