using Zalmevik.Cloud.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;

using log4net;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    /// <summary>
    /// Holds one bound LDAP connection and at most one paged search at a time; a new SearchPaged
    /// call replaces the stored request and cookie of the previous one.
    /// </summary>
    internal class NonPooledDNContext : IDisposable
    {
        private Guid m_searchKey = Guid.NewGuid();
        private log4net.ILog Logger { get; set; }

        /// <summary>
        /// Have we disposed the context?
        /// </summary>
        internal bool Disposed
        {
            get
            {
                return m_disposed;
            }
        }

        /// <summary>
        /// A GUID which identifies this search.
        /// </summary>
        public Guid SearchKey
        {
            get
            {
                return m_searchKey;
            }
            set
            {
                m_searchKey = value;
            }
        }

        /// <summary>
        /// The config used to create this context
        /// </summary>
        public LDAPConfigV2 Config { get; private set; }

        /// <summary>
        /// LDAP connection handle
        /// </summary>
        public LdapConnection Connection
        {
            get
            {
                return m_connection;
            }
            set
            {
                // Assigning null disposes the current connection unless the context is already
                // disposed; assigning a non-null value only replaces the reference.
                if (value == null)
                {
                    if (!m_disposed)
                    {
                        m_connection.Dispose();
                    }
                }
                m_connection = value;
            }
        }

        /// <summary>
        /// How many entities have we processed so far using this context?
        /// </summary>
        internal int EntitiesProcessed { get; private set; }

        /// <summary>
        /// The BaseDN for this context and context pool
        /// </summary>
        public string BaseDN { get; private set; }

        /// <summary>
        /// The name of the service instance this context is sibling to.
        /// </summary>
        public string ServiceInstanceName { get; private set; }

        ///<summary>
        /// The UUID of the endpoint this context is sibling to.
        ///</summary>
        public string DirectoryServiceUuid { get; private set; }

        /// <summary>
        /// This is a sequence number Borne by an instance. It's not same as the RegistrationUuid or DirectoryServiceUuid.
        /// </summary>
        public int ConnectionNumber { get; private set; }

        private LdapDirectoryIdentifier m_dirId;
        private NetworkCredential m_cred;
        private bool m_disposed = false;
        private PageResultRequestControl m_pageResultRequestControl;
        private SearchRequest m_searchRequest;
        private LdapConnection m_connection;

        /// <summary>
        /// For each new connection, this is then incremented. Allows for a user to ensure they are connected to the right connection when debugging.
        /// </summary>
        private static int lastConnNumber;

        /// <summary>
        /// Initialize an instance of this class.
        /// This class guarantees it will toss exceptions on failures, meaning it does it's own error handling.
        /// Do not attempt to replace this constructor with something which handles exceptions.
        /// </summary>
        /// <param name="config">The config.</param>
        internal NonPooledDNContext(LDAPConfigV2 config)
            : this(config, config.UserName, config.Password)
        {
        }

        /// <summary>
        /// Initialize an instance of this class.
        /// This class guarantees it will toss exceptions on failures, meaning it does it's own error handling.
        /// Do not attempt to replace this constructor with something which handles exceptions.
        /// </summary>
        /// <param name="config">The config.</param>
        internal NonPooledDNContext(LDAPConfigV2 config, string userName, string password)
        {
            Logger = LogManager.GetLogger(string.Format("DNContext-{0}", config.BaseDN));
            Logger.DebugFormat("Creating NonPooledDNContext to host {0}:{1}. AuthMechanism:{2}, ProtocolVersion:3", config.HostName, config.Port, config.AuthMechanism);
            Config = config;
            BaseDN = config.BaseDN;
            ServiceInstanceName = config.ServiceInstanceName;
            DirectoryServiceUuid = config.DirectoryServiceUuid;
            // Numbers start at 1 for the first context created in the process and come from a
            // single static counter shared by all instances.
            ConnectionNumber = NonPooledDNContext.lastConnNumber = NonPooledDNContext.lastConnNumber + 1;

            //construct the LdapDirectoryIdentifier and the NetworkCredential
            try
            {
                m_dirId = new LdapDirectoryIdentifier(config.HostName, config.Port);
                m_cred = new NetworkCredential(userName, password);
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Exception creating NonPooledDNContext:\r\n{0}", ex.ToString());
                throw;
            }

            if (m_connection != null)
            {
                try
                {
                    m_connection.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // this shouldn't happen
                }
            }
            // AuthType.Basic sends the user name and password as given, so the switch below turns
            // on SSL before the bind; only SimpleSSL gets past it.
            m_connection = new LdapConnection(m_dirId, m_cred, AuthType.Basic);

            var hmm = Config.AuthMechanism;
            switch (hmm)
            {
                case LDAPAuthenticationMechanism.SimpleSSL:
                    m_connection.SessionOptions.SecureSocketLayer = true;
                    break;
                default:
                    Logger.DebugFormat("AuthMechanism:{0} is not supported", Config.AuthMechanism);
                    throw new ApplicationException(string.Format("AuthenticationMechanism: {0} is unsupported", Config.AuthMechanism));
            }

            if (!Config.VerifyServerCertificate)
            {
                // if we don't verify the certificate of the server, then just
                // return true - that means the certificate is valid
                m_connection.SessionOptions.VerifyServerCertificate += (v, @as) => true;
            }

            m_connection.AutoBind = true;
            // Ten minutes, the same TTL the paged search cache uses for idle contexts.
            m_connection.Timeout = ExpireableDNContext.ContextTTL; // Needed to prevent search TimeoutExceptions scanning very large LDAP directories
            m_connection.SessionOptions.ProtocolVersion = 3; // LDAPv3
            m_connection.SessionOptions.AutoReconnect = true; // Need this so connections can be re-established after they have been idle for a period of time
            m_connection.SessionOptions.LocatorFlag = (LocatorFlags.OnlyLdapNeeded); // We only use this to retrieve records from LDAP, no need for DNS resolution and service lookup
            m_connection.SessionOptions.TcpKeepAlive = true; // Required to prevent connections to be closed-memory about idleness timeouts
            m_connection.SessionOptions.ReferralChasing = ReferralChasingOptions.All; // By default referral chasing is set to 'None'.
            // With chasing on, a referral is followed at most two hops.
            m_connection.SessionOptions.ReferralHopLimit = 2;
            try
            {
                // Binding here means a constructed context is always already bound; any bind error
                // is rethrown as an LDAPException wrapping the original.
                m_connection.Bind();
            }
            catch (Exception ex)
            {
                throw new LDAPException(ex);
            }
            Logger.Debug("Created");
        }

        public string MasterServer
        {
            // The first server of the identifier, i.e. the config.HostName passed to the
            // constructor.
            get { return m_dirId.Servers.First(); }
        }

        #region methods

        /// <summary>
        /// Attempt to bind the current connection with new credentials.  If it
        /// fails, restore the connection to its basic credential state
        /// </summary>
        /// <param name="DN">The user's DN (full company path)</param>
        /// <param name="password">The user's password</param>
        /// <param name="connectionValid">
        /// True/False if connection is valid.  Connections
        /// may be considered invalid and discarded if a network volatility is observed on re-bind.s
        /// </param>
        /// <returns>Boolean whether the identity was authenticated against LDAP</returns>
        public bool AttemptAuthentication(string DN, string password, out bool connectionValid)
        {
            // The result and connectionValid are independent: a failed user bind can leave a valid
            // connection, and a successful one can still leave it invalid.
            bool b = false;
            connectionValid = false;

            try
            {
                NetworkCredential cr = new NetworkCredential(DN, password);
                // An empty or null password is never sent, because a simple bind with a DN and no
                // password can succeed as an unauthenticated bind; it is counted as a failure
                // instead.
                if (!string.IsNullOrEmpty(password))
                {
                    m_connection.Bind(cr);
                    b = true;
                }
            }
            catch (Exception)
            {
                // Every bind error, including network errors, is reported as "not authenticated"
                // rather than thrown.
                b = false;
            }
            try
            {
                // Always re-bind with the context's own credentials so the connection does not
                // keep the user's identity for later searches.
                m_connection.Bind(m_cred);
                connectionValid = true;
            }
            catch (Exception ex)
            {
                connectionValid = false;
                Logger.Debug(string.Format("Connection to {0} could not be re-bound to original credentials, connection to be discarded.", Config.DirectoryServiceUuid), ex);
            }
            return b;
        }

        /// <summary>
        /// Retrieve all matched entries using non-paged search.
        /// </summary>
        /// <param name="dn">DN to retrieve, must be within the baseDN of the context or search requests might fail</param>
        /// <param name="ldapFilter">The filter.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="attributeList">attribute selection</param>
        /// <returns></returns>
        public IEnumerable<SearchResultEntry> SearchNonPaged(string dn, string ldapFilter, SearchScope scope, params string[] attributeList)
        {
            ThrowIfDisposed();
            // A new array is built only when the identifier has to be added; otherwise the
            // caller's array is used as is.
            attributeList = AddEntryUuidToAttributeList(attributeList);

            try
            {
                var request = new SearchRequest(dn, ldapFilter, scope, attributeList);
                // Aliases are dereferenced both while locating the base and during the search.
                request.Aliases = System.DirectoryServices.Protocols.DereferenceAlias.Always;
                var response = Connection.SendRequest(request) as SearchResponse;
                return response.Entries.OfType<SearchResultEntry>();
            }
            catch (Exception ex)
            {
                // A missing base DN returns null rather than an empty sequence, so callers must
                // check for null; other errors are wrapped in LDAPException unless already one.
                if (ex is System.DirectoryServices.Protocols.DirectoryOperationException && 
                    (ex as System.DirectoryServices.Protocols.DirectoryOperationException).Response.ResultCode == System.DirectoryServices.Protocols.ResultCode.NoSuchObject)
                {
                    return null;
                }
                throw ex is LDAPException ? ex : new LDAPException(ex);
            }
        }

        /// <summary>
        /// Retrieve LDAP entries using paging search
        /// </summary>
        /// <param name="dn">The dn.</param>
        /// <param name="ldapFilter">The filter.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="attributeList">The attribute list.</param>
        public PagedSearchResponse SearchPaged(string dn, string ldapFilter, SearchScope scope, int pageSize, params string[] attributeList)
        {
            ThrowIfDisposed();

            attributeList = AddEntryUuidToAttributeList(attributeList);

            // Kept in fields so GetNextPage can resend the same request object; the paging control
            // is its only control, which is why GetNextPage reads it at Controls[0].
            m_searchRequest = new SearchRequest(dn, ldapFilter, scope, attributeList);
            m_searchRequest.Aliases = System.DirectoryServices.Protocols.DereferenceAlias.Always;
            m_pageResultRequestControl = new PageResultRequestControl(pageSize);
            m_searchRequest.Controls.Add(m_pageResultRequestControl);
            SearchResponse searchResponse = (SearchResponse)Connection.SendRequest(m_searchRequest);
            // The response cookie is copied into the request control so the next send of the same
            // request continues after this page.
            foreach (System.DirectoryServices.Protocols.DirectoryControl c in searchResponse.Controls)
            {
                if (c is PageResultResponseControl)
                {
                    // The cookie is empty when we get back the last page of a search, at which point
                    // we'll stop the paging search
                    m_pageResultRequestControl.Cookie = (c as PageResultResponseControl).Cookie;
                    break;
                }
            }
            IEnumerable<SearchResultEntry> response = searchResponse.Entries.OfType<SearchResultEntry>();
            // Restarts at this page's count; GetNextPage adds to it. For example, pageSize 500 and
            // three full pages give 1500.
            EntitiesProcessed = (response == null) ? 0 : response.Count();
            return new PagedSearchResponse
            {
                Response = response,
                Final = m_pageResultRequestControl.Cookie.Length == 0
            };
        }

        /// <summary>
        /// Gets the next page of search results.
        /// </summary>
        public PagedSearchResponse GetNextPage()
        {
            // Must only be called after SearchPaged on this context; before that m_searchRequest
            // is null.
            ThrowIfDisposed();

            IEnumerable<SearchResultEntry> response = new List<SearchResultEntry>();
            // Once the cookie is empty no request is sent and an empty page with Final true is
            // returned.
            if (((PageResultRequestControl)m_searchRequest.Controls[0]).Cookie.Length != 0)
            {
                // Get the next page
                SearchResponse searchResponse = (SearchResponse)Connection.SendRequest(m_searchRequest);
                foreach (System.DirectoryServices.Protocols.DirectoryControl c in searchResponse.Controls)
                {
                    if (c is PageResultResponseControl)
                    {
                        // The cookie is empty when we get back the last page of a search, at which point
                        // we'll stop the paging search
                        m_pageResultRequestControl.Cookie = (c as PageResultResponseControl).Cookie;
                        break;
                    }
                }
                response = searchResponse.Entries.OfType<SearchResultEntry>();
            }

            EntitiesProcessed += (response == null) ? 0 : response.Count();
            return new PagedSearchResponse
            {
                Response = response,
                Final = m_pageResultRequestControl.Cookie.Length == 0
            };
        }

        // throw if the context is disposed
        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("Connection");
            }
        }

        // 1. If client asks for all attributes, include operational attributes
        // 2. Every search request will have an attribute list.  Ensure it has the Config.UniqueIdentifier in it else it
        //    won't return the unique identifier, and we wont be able to build the LoginName
        private string[] AddEntryUuidToAttributeList(string[] attributeList)
        {
            // For example, with UniqueIdentifier "X": null or empty gives {"*", "X"}; {"cn"} gives
            // {"cn", "X"}; {"cn", "x"} is returned unchanged because the match ignores case.
            if (attributeList == null || !attributeList.Any())
            {
                attributeList = new[] { "*", Config.UniqueIdentifier };
            }
            else if (!attributeList.Contains(Config.UniqueIdentifier, StringComparer.InvariantCultureIgnoreCase))
            {
                var temp = attributeList.ToList();
                temp.Add(Config.UniqueIdentifier);
                attributeList = temp.ToArray();
            }
            return attributeList;
        }

        #endregion methods

        #region IDisposable

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// dispose managed state
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close must run before the flag is set: it only disposes the connection while
                // m_disposed is still false.
                Close();
                m_disposed = true;
            }
        }

        /// <summary>
        /// Close the connection
        /// </summary>
        public void Close()
        {
            // After a Dispose m_connection is null, so further Close or Dispose calls do nothing.
            if (m_connection != null && !m_disposed)
            {
                m_connection.Dispose();
            }
            m_connection = null;
        }
        #endregion
    }
}
