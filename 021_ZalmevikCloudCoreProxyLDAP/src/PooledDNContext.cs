using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel.LintBall;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    /// <summary>
    /// This class is the only one outside code should ever use. It acts a wrapper to LDAPContext
    /// that borrows NonPooledDNContexts as needed from DNContextPool.
    /// </summary>
    internal class PooledDNContext : IDisposable
    {
        /// <summary>
        /// The borrowed connection; every property and call below forwards to it, so none may be
        /// used after Dispose sets it to null.
        /// </summary>
        private NonPooledDNContext m_DNContext;

        public LDAPConfigV2 Config { get { return m_DNContext.Config; } }
        public Guid SearchKey { get { return m_DNContext.SearchKey; } set { m_DNContext.SearchKey = value; } }
        public string ServiceInstanceName { get { return m_DNContext.ServiceInstanceName; } }
        internal int EntitiesProcessed { get { return m_DNContext.EntitiesProcessed; } }
        public LdapConnection Connection { get { return m_DNContext.Connection; } set { m_DNContext.Connection = value; } }
        public string BaseDN { get { return m_DNContext.BaseDN; } }
        public string DirectoryServiceUuid { get { return m_DNContext.DirectoryServiceUuid; } }
        public string MasterServer { get { return m_DNContext.MasterServer; } }
        internal bool Disposed { get { return m_DNContext.Disposed; } }

        private PooledDNContext() { }
        private static ILog s_logger = LogManager.GetLogger("PooledDNContext");

        /// <summary>
        /// Rents a context from the pool keyed by config.DirectoryServiceUuid, reusing a tested
        /// pooled connection or opening a new one.
        /// </summary>
        internal PooledDNContext(LDAPConfigV2 config)
        {
            m_DNContext = DNContextPool.RentContext(config);
        }

        /// <summary>
        /// The credentials are written onto the passed config itself, so the caller's config object
        /// keeps them after this call.
        /// </summary>
        internal PooledDNContext(LDAPConfigV2 config, string username, string password)
        {
            config.UserName = username;
            config.Password = password;

            m_DNContext = DNContextPool.RentContext(config);
        }

        /// <summary>
        /// See NonPooledDNContext.SearchNonPaged for API detauls.
        /// </summary>
        /// <param name="dn">See SearchNonPaged docs.</param>
        /// <param name="ldapFilter">See SearchNonPaged docs.</param>
        /// <param name="scope">See SearchNonPaged docs.</param>
        /// <param name="attributeList">See SearchNonPaged docs.</param>
        /// <returns>See SearchNonPaged docs.</returns>
        public IEnumerable<SearchResultEntry> SearchNonPaged(string dn, string ldapFilter, SearchScope scope, params string[] attributeList)
        {
            return m_DNContext.SearchNonPaged(dn, ldapFilter, scope, attributeList);
        }

        /// <summary>
        /// See NonPooledDNContext.SearchPaged for API detauls.
        /// </summary>
        /// <param name="dn">See SearchPaged docs.</param>
        /// <param name="ldapFilter">See SearchPagedd docs.</param>
        /// <param name="scope">See SearchPaged docs.</param>
        /// <param name="pageSize">See SearchPaged docs.</param>
        /// <param name="attributeList">See SearchPaged docs.</param>
        /// <returns>See SearchPaged docs.</returns>
        public PagedSearchResponse SearchPaged(string dn, string ldapFilter, SearchScope scope, int pageSize, params string[] attributeList)
        {
            return m_DNContext.SearchPaged(dn, ldapFilter, scope, pageSize, attributeList);
        }

        /// <summary>
        /// See NonPooledDNContext.GetNextPage for API details.
        /// </summary>
        /// <returns>See GetNextPage docs.</returns>
        public PagedSearchResponse GetNextPage()
        {
            return m_DNContext.GetNextPage();
        }

        /// <summary>
        /// See NonPooledDNContext.AttemptAuthentication for API details.
        /// </summary>
        /// <param name="DN">See AttemptAuthentication docs.</param>
        /// <param name="password">See AttemptAuthentication docs.</param>
        /// <param name="connectionValid">See AttemptAuthentication docs.</param>
        /// <returns>See AttemptAuthentication docs.</returns>
        public bool AttemptAuthentication(string DN, string password, out bool connectionValid)
        {
            return m_DNContext.AttemptAuthentication(DN, password, out connectionValid);
        }


        #region .NET Cleanup Pattern (IDisposable) implementation.
        private bool disposedValue = false;

        /// <summary>
        /// Only the first disposing call returns the context; later calls do nothing, so the
        /// context is never handed back to the pool twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            s_logger.Debug($"Dispose(bool) called with disposing={disposing}.");
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Always 'close' or return the context back to the pool when it is disposed!
                    s_logger.Debug("Disposing...");
                    // Always released as not broken, so this path returns the connection to the
                    // pool unless the pool is full or unknown.
                    DNContextPool.ReleaseContext(m_DNContext);

                    //	Although setting this to null might appear to imply that the context
                    //	is closed (that is not the case!), this seems to be a sensible thing
                    //	to do in addition to the connection being returned. In addition to
                    //	explicitly doing away with a lingering reference to a shared NonPooledDNContext,
                    //	it allows us to set a breakpoint here and use the Visual Studio Object
                    //	Memory Tracking features to ensure a particular DNContext object is
                    //	in fact being cleaned up as expected vs. being leaked.
                    m_DNContext = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            s_logger.Debug($"Dispose called.");
            Dispose(true);
        }
        #endregion
    }
}
