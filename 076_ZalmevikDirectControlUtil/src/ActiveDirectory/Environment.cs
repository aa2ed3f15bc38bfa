/*
 * Holds the Active Directory connection state for a client: a topology cache of forests, domains
 * and domain controllers, a list of credentials scoped to a domain or a forest, and a map from
 * domain SIDs to domain names. Create resolves a domain, DC, IP or NetBIOS name to a cached or
 * newly discovered DC through an anonymous RootDSE bind, checks the user's password with an LDAP
 * bind, and stores the result as the default credential. Sessions are then built from that default
 * or from further credentials, and a per-domain lookup prefers a domain-scoped credential over a
 * forest-scoped one. BuildLocalForestMap must run before BuildTrustedForestMap, since the first
 * fills the set of forest trusts that the second walks. One lock guards the shared state and is
 * taken again in nested calls, which is allowed because C# locks are reentrant.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.Util.ActiveDirectory
{
    public class Environment
    {
        /// <summary>
        /// The order of steps matters. The name is matched with mustMatchDc set, so a concrete DC
        /// is found to become the default. The user name is then completed with the connect domain.
        /// The password is tested with throwing enabled, so nothing is cached for a bad login. The
        /// default credential is whatever CacheCredential returns: the forest-scoped entry when the
        /// user's domain shares or trusts the connect forest, otherwise the domain-scoped one.
        /// </summary>
        public static Environment Create(TopologyCache topology,
            string domainDcIpNetbios,
            string username,
            string password)
        {
            Environment e = new Environment();
            // A caller-supplied cache lets several environments reuse topology that has already
            // been discovered; null gives this environment its own empty cache.
            e.m_topology = topology ?? new TopologyCache();

            Domain connectDomain;
            DomainController connectDc;

            e.MatchDomainDc(domainDcIpNetbios, out connectDomain, out connectDc, true);
            e.m_defaultDc = connectDc;
            username = NormalizeUserName(connectDomain, username);

            e.TestCredential(connectDomain, username, password, true);

            e.m_defaultCredential = e.CacheCredential(connectDomain, username, password);

            return e;
        }

        public static Environment Create(string domainDcIpNetbios,
            string username,
            string password)
        {
            return Create(null, domainDcIpNetbios, username, password);
        }

        /// <summary>
        /// The instance has a topology cache but no credentials, no default DC and no default
        /// credential. Every method that calls AssertHasCredential throws InvalidOperationException
        /// on it.
        /// </summary>
        public static Environment CreateNoCredentials(TopologyCache topology)
        {
            Environment e = new Environment();
            e.m_topology = topology ?? new TopologyCache();
            return e;
        }

        public static Environment CreateNoCredentials()
        {
            return CreateNoCredentials(null);
        }

        /// <summary>
        /// Set only by Create; null on an instance from CreateNoCredentials.
        /// </summary>
        public Credential DefaultCredential
        {
            get
            {
                lock (m_lock)
                {
                    return m_defaultCredential;
                }
            }
        }

        public DomainController DefaultDomainController
        {
            get
            {
                lock (m_lock)
                {
                    return m_defaultDc;
                }
            }
        }

        /// <summary>
        /// Reads of the cached forests, domains and DCs through this reference are not covered by
        /// this environment's lock.
        /// </summary>
        public TopologyCache TopologyCache
        {
            get
            {
                lock (m_lock)
                {
                    return m_topology;
                }
            }
        }

        /// <summary>
        /// Uses the DC and credential fixed by Create. The name argument is null because no name
        /// was requested.
        /// </summary>
        public Session CreateSession()
        {
            AssertHasCredential();

            return Session.Create(this, null, m_defaultDc, m_defaultCredential);
        }

        /// <summary>
        /// Adds or updates a credential for the named domain or DC and opens a session with it.
        /// Matching runs without forcing a DC, so a name found in the cache as a domain yields a
        /// null DC, and the session is then created from the name and credential alone. A wrong
        /// password throws here, whereas TryAddCredential returns false for it.
        /// </summary>
        public Session CreateSession(
            string domainDcIpNetbios,
            string username,
            string password)
        {
            AssertHasCredential();

            Domain connectDomain;
            DomainController connectDc;
            Credential cred;
            lock (m_lock)
            {
                MatchDomainDc(domainDcIpNetbios, out connectDomain, out connectDc);
                username = NormalizeUserName(connectDomain, username);
                TestCredential(connectDomain, username, password, true);
                cred = CacheCredential(connectDomain, username, password);
            }

            if (connectDc != null)
            {
                return Session.Create(this, domainDcIpNetbios, connectDc, cred);
            }
            else
            {
                return Session.Create(this, domainDcIpNetbios, cred);
            }
        }

        /// <summary>
        /// Guards every operation that needs at least one stored credential.
        /// </summary>
        private void AssertHasCredential()
        {
            if (m_credentials.Count <= 0)
            {
                throw new InvalidOperationException("No credential is added yet");
            }
        }

        private static string NormalizeUserName(Domain connectedDomain, string rawUserName)
        {
            if (String.IsNullOrEmpty(rawUserName))
            {
                return null;
            }

            // Normalize target domain, and make sure there is no contradiction between the two.
            string normalizedName = rawUserName;

            int posAt = rawUserName.IndexOf('@');
            int posBsl = rawUserName.IndexOf('\\');

            if ((posBsl < 0) && (posAt < 0))
            {
                // User name doesn't have domain part (probably local user), catenate
                // user name with connect domain.
                normalizedName = String.Format("{0}@{1}", rawUserName, connectedDomain.Name);
            }
            else if ((posBsl >= 0) && (posAt >= 0))
            {
                // If both formats are used (something like dom\name@domain), we cannot be happy with it.
                string message = String.Format("Invalid user name: {0}", rawUserName);
                throw new ArgumentException(message);
            }

            return normalizedName;
        }

        internal static DirectoryEntry GetRootDseAnonymous(string domainDcIpNetbios)
        {
            DirectoryEntry entry = new DirectoryEntry("LDAP:");
            string rootDsePath = String.IsNullOrEmpty(domainDcIpNetbios) ? "LDAP://RootDSE" : String.Format("LDAP://{0}/RootDSE", domainDcIpNetbios);

            // OpenDSObject is invoked on the LDAP namespace object with null user and password and
            // anonymous authentication, so the forest, domain and DC that answer can be learned
            // before any credential is known.
            DirectoryEntry rootDse = (DirectoryEntry)DirectoryEntryEx.Invoke(entry, "OpenDSObject",
                rootDsePath, null, null, AuthenticationTypes.Anonymous);

            // Force to get all properties from RootDSE
            DirectoryEntryEx.RefreshCache(rootDse);

            return rootDse;
        }

        /// <summary>
        /// Finds or creates the forest, then the domain, then the DC named by the RootDSE entry,
        /// and registers each new object in the topology cache. This order is required because
        /// Domain.Create needs the forest and DomainController.Create needs the domain.
        /// </summary>
        private DomainController GetCreateDomainController(DirectoryEntry rootDseEntry)
        {
            string forestName = Forest.GetName(rootDseEntry);
            Forest forest;

            if (!m_topology.Forests.TryGetValue(forestName, out forest))
            {
                forest = Forest.Create(this, rootDseEntry);
                m_topology.Forests.Add(forest.Name, forest);
            }

            string domainName = Domain.GetName(rootDseEntry);
            Domain domain;

            if (!m_topology.Domains.TryGetValue(domainName, out domain))
            {
                domain = Domain.Create(this, forest, rootDseEntry);
                m_topology.Domains.Add(domain.Name, domain);
            }

            string dcName = DomainController.GetName(rootDseEntry);
            DomainController dc;

            if (!m_topology.DomainControllers.TryGetValue(dcName, out dc))
            {
                dc = DomainController.Create(this, domain, rootDseEntry);
                m_topology.DomainControllers.Add(dc.Name, dc);
            }

            return dc;
        }

        /// <summary>
        /// Resolves a name to a cached DC or domain. If nothing matches, or if only a domain
        /// matched while mustMatchDc is set, it asks the server through an anonymous RootDSE bind
        /// and caches what it learns. With "corp.example.com" cached as a domain, mustMatchDc false
        /// returns that domain and a null DC, while true returns a DC that serves it.
        /// </summary>
        private void MatchDomainDc(string domainDcIpNetbios,
            out Domain domain, out DomainController dc,
            bool mustMatchDc)
        {
            lock (m_lock)
            {
                // Strip the trailing "." on DNS names. Too many functions assume
                // that absence of "." means that name is netbios name, and it's
                // making more damage than decent explanation could ever be...
                string normalizedDomainDcIpNetbios;
                if (String.IsNullOrEmpty(domainDcIpNetbios))
                {
                    normalizedDomainDcIpNetbios = string.Empty;
                }
                else if (domainDcIpNetbios.IndexOf('.') == domainDcIpNetbios.Length - 1)
                {
                    normalizedDomainDcIpNetbios = domainDcIpNetbios.Substring(0, domainDcIpNetbios.Length - 1);
                }
                else
                {
                    normalizedDomainDcIpNetbios = domainDcIpNetbios;
                }

                bool domainMatched = false;
                bool dcMatched = false;

                // DC names are tried before domain names, so a key present in both dictionaries
                // resolves as a DC.
                if (m_topology.DomainControllers.TryGetValue(normalizedDomainDcIpNetbios, out dc))
                {
                    domain = dc.Domain;
                    domainMatched = dcMatched = true;
                }
                else if (m_topology.Domains.TryGetValue(normalizedDomainDcIpNetbios, out domain))
                {
                    dc = null;
                    domainMatched = true;
                }

                if (!domainMatched || (!dcMatched && mustMatchDc))
                {
                    // The server is contacted with the name as given, not the stripped form, so a
                    // trailing dot still reaches the LDAP path.
                    using (DirectoryEntry dseCon = GetRootDseAnonymous(domainDcIpNetbios))
                    {
                        dc = GetCreateDomainController(dseCon);
                        domain = dc.Domain;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the domain the user belongs to, from a UPN suffix, from a NetBIOS prefix, or from
        /// the current Windows user when the name is empty. The domain name is resolved through
        /// MatchDomainDc, which can contact a server. The method returns null, after a warning,
        /// when no domain part can be found.
        /// </summary>
        private Domain GetUserDomain(string username)
        {
            Domain domain = null;
            string domainNetbios = null;

            if (String.IsNullOrEmpty(username))
            {
                // Get the domain from current user
                string currentUserName = null;
                Credential.GetCurrentUserInfo(ref currentUserName, ref domainNetbios);
                if (String.IsNullOrEmpty(domainNetbios))
                {
                    Trace.Warning("Environment.GetUserDomain: Failed to get domain for current user. GetCurrentUserInfo failed.");
                }
            }
            else
            {
                // Get the domain from the user name.
                int posAt = username.IndexOf('@');
                int posBsl = username.IndexOf('\\');

                if (posAt >= 0)
                {
                    // UPN, take the part after '@'.
                    if (username.Length > posAt + 1)
                    {
                        // A UPN suffix without a dot gets one added: "alice@corp" yields "corp.".
                        // MatchDomainDc strips that dot for its cache lookup but passes "corp." to
                        // the RootDSE bind on a miss, so the name is treated as DNS there.
                        domainNetbios = username.Substring(posAt + 1);
                        //CAS-29022: Add "." for DNS name.
                        if (!String.IsNullOrEmpty(domainNetbios) && domainNetbios.IndexOf('.') == -1)
                        {
                            domainNetbios += ".";
                        }
                    }
                }
                else if (posBsl >= 0)
                {
                    // Valid netbios name can be found before the backslash.
                    domainNetbios = username.Substring(0, posBsl).Trim();
                }

                if (String.IsNullOrEmpty(domainNetbios))
                {
                    Trace.Warning("Environment.GetUserDomain: Failed to get domain from user name '{0}'", username);
                }
            }

            if (!String.IsNullOrEmpty(domainNetbios))
            {
                DomainController dc;
                this.MatchDomainDc(domainNetbios, out domain, out dc);
            }

            return domain;
        }

        /// <summary>
        /// Picks the credential for a domain. A domain-scoped match ends the scan at once. A
        /// forest-scoped match is kept but the scan goes on, so a later domain-scoped entry wins,
        /// and among several forest matches the last one is returned. The result is null when
        /// nothing matches. Names are compared case-insensitively.
        /// </summary>
        private Credential GetCredential(Domain domain)
        {
            Credential resultCred = null;
            foreach (Credential cred in m_credentials)
            {
                if (cred.Scope == CredentialScope.Forest)
                {
                    if (String.Equals(cred.ScopeName, domain.Forest.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        resultCred = cred;
                    }
                }
                else if (cred.Scope == CredentialScope.Domain)
                {
                    if (String.Equals(cred.ScopeName, domain.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        resultCred = cred;
                        break;
                    }
                }
            }

            return resultCred;
        }

        /// <summary>
        /// Returns the first credential whose scope equals the requested scope and whose name
        /// matches the domain (for Domain) or the domain's forest (for Forest). CacheCredential
        /// uses it to update an existing entry in place rather than adding a duplicate.
        /// </summary>
        private Credential GetCredential(Domain domain, CredentialScope scope)
        {
            Credential resultCred = null;
            foreach (Credential cred in m_credentials)
            {
                if (cred.Scope == CredentialScope.Forest)
                {
                    if (cred.Scope == scope)
                    {
                        if (String.Equals(cred.ScopeName, domain.Forest.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            resultCred = cred;
                            break;
                        }
                    }
                }
                else if (cred.Scope == CredentialScope.Domain)
                {
                    if (cred.Scope == scope)
                    {
                        if (String.Equals(cred.ScopeName, domain.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            resultCred = cred;
                            break;
                        }
                    }
                }
            }
            return resultCred;
        }

        /// <summary>
        /// Checks the password with a secure LDAP bind to the connect domain and reads objectSid
        /// there, which forces the bind to happen. It returns true on success. A logon failure
        /// returns false only when throwInvalidCredentialException is false; every other COM error
        /// is always rethrown.
        /// </summary>
        private bool TestCredential(Domain connectDomain, string username, string password,
            bool throwInvalidCredentialException)
        {
            bool credValid = true;

            try
            {
                // CAS-36386: Use the DNS name of the DC for searching
                var domainDns = connectDomain.Name;
                // A single-label name such as "corp" becomes "corp." so the path builder treats it
                // as a DNS name.
                if (!String.IsNullOrEmpty(domainDns) && domainDns.IndexOf('.') == -1)
                {
                    domainDns += ".";
                }
                string searchPath = new DirectoryServices.DsNameTranslate(connectDomain.Dn).GetLdapPath(domainDns);

                using (DirectoryEntry entry = new DirectoryEntryEx(searchPath, username, password, AuthenticationTypes.Secure))
                {
                    DirectoryEntryEx.RefreshCache(entry, "objectSid");

                    byte[] sidBytes = DirectoryEntryEx.GetProperties(entry, "objectSid").Value as byte[];
                    if (sidBytes != null)
                    {
                        SecurityIdentifier userSid = new SecurityIdentifier(sidBytes, 0);
                        // As a side effect, a successful check records the SID it read in the
                        // SID-to-domain map, replacing any earlier name for that SID.
                        m_sid2Domain[userSid] = connectDomain.Name;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                if (throwInvalidCredentialException ||
                    (comEx.ErrorCode != unchecked((int)0x8007052E)))    // ERROR_LOGON_FAILURE
                {
                    throw;
                }
                credValid = false;
            }

            return credValid;
        }

        /// <summary>
        /// Stores a credential for the connect domain, and also for its forest when the user is
        /// taken to belong to that forest. The user counts as belonging when the user's domain is
        /// in the same forest, when a forest-type trust links the two, or when the trust cannot be
        /// found. If the user's domain cannot be determined, only the domain-scoped entry is
        /// stored. The method returns the forest-scoped entry when one was stored, else the
        /// domain-scoped one.
        /// </summary>
        private Credential CacheCredential(Domain connectDomain, string username, string password)
        {
            bool isUserForestSame = false;
            Domain userDomain = null;
            try
            {
                // A COM failure while finding the user's domain is logged and treated as "domain
                // unknown" instead of failing the whole call.
                userDomain = GetUserDomain(username);
            }
            catch (System.Runtime.InteropServices.COMException error)
            {
                var message = String.Format("Environment.CacheCredential: Failed to get user domain for {0}", username);
                Trace.Warning(message, error);
            }
            if (userDomain != null)
            {
                // Forest names are compared case-insensitively, like the keys of the topology
                // cache.
                if (String.Equals(connectDomain.Forest.Name, userDomain.Forest.Name, StringComparison.OrdinalIgnoreCase))
                {
                    isUserForestSame = true;
                }
                else
                {
                    try
                    {
                        DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, connectDomain.Name,
                                                                        username, password);
                        System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);
                        TrustRelationshipInformation trustInfo = domain.GetTrustRelationship(userDomain.Name);
                        // Only a forest-type trust counts. Other trust types, and the operation,
                        // server-down and access errors below, leave the credential domain-scoped
                        // only.
                        isUserForestSame = (trustInfo.TrustType == TrustType.Forest);
                    }
                    catch (ActiveDirectoryObjectNotFoundException)
                    {
                        // This exception is thrown when the domain trust info can't be found. 
                        // This can happen when the user doesn't have the right to obtain this information, 
                        // which is the common case in security-conscious environments. Actually, this exception 
                        // can be ignored here and we are ok if it is thrown, so move forward.
                        isUserForestSame = true;
                    }
                    catch (ActiveDirectoryOperationException)
                    {
                        // This exception is ignored then move forward
                    }
                    catch (ActiveDirectoryServerDownException)
                    {
                        // This exception is ignored then move forward
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        // access denied issue, but we can ignore
                    }
                }
            }

            // The domain-scoped entry is always written, either created or updated with the new
            // user name and password.
            Credential cred = GetCredential(connectDomain, CredentialScope.Domain);
            if (cred == null)
            {
                cred = Credential.Create(CredentialScope.Domain, connectDomain.Name,
                    username, password);
                m_credentials.Add(cred);
            }
            else
            {
                cred.Update(username, password);
            }

            if (isUserForestSame)
            {
                cred = GetCredential(connectDomain, CredentialScope.Forest);
                if (cred == null)
                {
                    cred = Credential.Create(CredentialScope.Forest, connectDomain.Forest.Name,
                        username, password);
                    m_credentials.Add(cred);
                }
                else
                {
                    cred.Update(username, password);
                }
            }

            return cred;
        }

        /// <summary>
        /// Entry point for other classes. It never forces a DC lookup, so a name cached as a domain
        /// returns a null DC.
        /// </summary>
        internal void MatchDomainDc(string domainDcIpNetbios, out Domain domain, out DomainController dc)
        {
            lock (m_lock)
            {
                this.MatchDomainDc(domainDcIpNetbios, out domain, out dc, false);
            }
        }

        /// <summary>
        /// Resolves the name to a domain and returns the best stored credential for it, which may
        /// be null when no credential covers that domain or its forest.
        /// </summary>
        internal Credential GetCredential(string domainDcIpNetbios)
        {
            lock (m_lock)
            {
                AssertHasCredential();

                Domain domain;
                DomainController dc;
                this.MatchDomainDc(domainDcIpNetbios, out domain, out dc);

                return this.GetCredential(domain);
            }
        }

        /// <summary>
        /// Like CreateSession with a name, but a rejected password returns false and stores
        /// nothing. Other directory errors still throw.
        /// </summary>
        internal bool TryAddCredential(string domainDcIpNetbios, string username, string password)
        {
            lock (m_lock)
            {
                AssertHasCredential();

                Domain domain;
                DomainController dc;
                this.MatchDomainDc(domainDcIpNetbios, out domain, out dc);
                username = NormalizeUserName(domain, username);
                bool credValid = this.TestCredential(domain, username, password, false);
                if (credValid)
                {
                    this.CacheCredential(domain, username, password);
                }
                return credValid;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while other threads add credentials.
        /// </summary>
        internal IEnumerable<Credential> GetCredentials()
        {
            lock (m_lock)
            {
                return new List<Credential>(m_credentials);
            }
        }

        /// <summary>
        /// Guards the credentials, the defaults, the topology lookups, the SID map, the pending
        /// trusts and the loaded flag.
        /// </summary>
        private readonly object m_lock = new object();
        private Environment() : base()
        {
            m_credentials = new List<Credential>();
            m_sid2Domain = new Dictionary<SecurityIdentifier, string>();
            // The wrapper is built once over the live map, so it reflects every later change
            // without being rebuilt.
            m_readonlySid2Domain = new ReadOnlyDictionary<SecurityIdentifier, string>(m_sid2Domain);
            m_pendingForestTrusts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        private TopologyCache m_topology = null;

        private readonly Dictionary<SecurityIdentifier, string> m_sid2Domain;
        private readonly ReadOnlyDictionary<SecurityIdentifier, string> m_readonlySid2Domain;
        /// <summary>
        /// Names of forest-transitive trusts found by BuildLocalForestMap that
        /// BuildTrustedForestMap has not yet mapped. Names are compared case-insensitively.
        /// </summary>
        private readonly HashSet<string> m_pendingForestTrusts;
        /// <summary>
        /// Becomes true only after a forest-wide search succeeds. A run that fell back to the local
        /// domain can therefore be repeated.
        /// </summary>
        private bool m_isLocalForestSidFullyLoaded;

        internal bool IsLocalForestSidFullyLoaded
        {
            get
            {
                lock (m_lock)
                {
                    return m_isLocalForestSidFullyLoaded;
                }
            }
        }

        /// <summary>
        /// Only taking the reference is locked. Reads through the wrapper see the live map as
        /// TestCredential and the Build methods change it.
        /// </summary>
        internal IDictionary<SecurityIdentifier, string> Sid2Domain
        {
            get
            {
                lock (m_lock)
                {
                    return m_readonlySid2Domain;
                }
            }
        }

        /// <summary>
        /// Maps the SIDs of the local forest's domains and of its trusted domains to their names.
        /// It first searches the whole forest. If that throws NoGcException or
        /// ApplicationException, it searches only the default DC's domain, and errors from that
        /// search propagate. Forest-transitive trusts are queued for BuildTrustedForestMap.
        /// </summary>
        internal void BuildLocalForestMap(Session session)
        {
            lock (m_lock)
            {
                AssertHasCredential();

                if (IsLocalForestSidFullyLoaded)
                {
                    return;
                }

                Trace.Information("Build SID map from local forest '{0}'...",
                    session.DefaultDomainController.Forest.Name);
                DirectorySearcherEx searcher = new DirectorySearcherEx(session, session.DefaultDomainController.Forest);
                searcher.SearchFilter = SearchFilter.Or(SearchFilter.EqualityMatch("objectCategory", "domainDNS"),
                    SearchFilter.EqualityMatch("objectCategory", "trustedDomain"));
                searcher.PropertiesToLoad.AddRange(new string[] { "name", "objectSid", "securityIdentifier", "trustAttributes" });
                SearchResultCollection results = null;
                try
                {
                    results = searcher.FindAll();
                    // The flag is set only when the forest search returns, so a later call after a
                    // fallback tries the forest again.
                    m_isLocalForestSidFullyLoaded = true;
                }
                catch (NoGcException)
                {
                    // If there is no GC then search the local domain
                    Trace.Information("GC is unavailable for forest {0}", session.DefaultDomainController.Forest.Name);
                }
                catch (ApplicationException e)
                {
                    // Handles unauthorized access to GC when cross-forest trust exists,
                    // otherwise many things fail later
                    Trace.Warning("GC search failed for forest {0}: {1}", session.DefaultDomainController.Forest.Name, e.Message);
                }

                // The local-domain search uses the same filter and attributes as the forest
                // search.
                if (results == null)
                {
                    DirectorySearcherEx localsearcher =
                        new DirectorySearcherEx(session, session.DefaultDomainController.Domain);
                    localsearcher.SearchFilter = SearchFilter.Or(SearchFilter.EqualityMatch("objectCategory", "domainDNS"),
                        SearchFilter.EqualityMatch("objectCategory", "trustedDomain"));
                    localsearcher.PropertiesToLoad.AddRange(new string[] { "name", "objectSid", "securityIdentifier", "trustAttributes" });
                    results = localsearcher.FindAll();
                }

                using (results)
                {
                    // Trust names listed in the registry are matched case-insensitively and
                    // excluded from the map.
                    var ignoredTrusts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    var ignoredTrustsFromRegistry = Registry.IgnoredForeignTrusts;
                    if (ignoredTrustsFromRegistry != null)
                    {
                        foreach (string name in ignoredTrustsFromRegistry)
                            ignoredTrusts.Add(name);
                    }

                    foreach (SearchResult result in results)
                    {
                        string name = null;
                        SecurityIdentifier sid = null;
                        var sidProps = DirectoryEntryEx.GetProperties(result, "objectSid");
                        var trustedSidProps = DirectoryEntryEx.GetProperties(result, "securityIdentifier");
                        // domainDNS objects carry objectSid, and their name is taken from the
                        // path. trustedDomain objects carry securityIdentifier and a name
                        // attribute, and are skipped when the name is missing.
                        if (sidProps != null && sidProps.Count > 0)
                        {
                            name = DirectoryServices.GetDomainNameFromDN(result.Path);
                            sid = new SecurityIdentifier((byte[])sidProps[0], 0);
                        }
                        else if (trustedSidProps != null && trustedSidProps.Count > 0)
                        {
                            var entryNames = DirectoryEntryEx.GetProperties(result, "name");
                            if (entryNames == null || entryNames.Count <= 0)
                            {
                                continue;
                            }
                            name = entryNames[0].ToString();
                            sid = new SecurityIdentifier((byte[])trustedSidProps[0], 0);

                            // Check if the forest-transitive bit (0x8) of trustAttributes is set. If so, this sid belongs to a trusted forest.
                            var trustAttrs = DirectoryEntryEx.GetProperties(result, "trustAttributes");
                            if (trustAttrs != null && trustAttrs.Count > 0)
                            {
                                int attr = (int)trustAttrs[0];
                                // Bit 0x8 decides: a value of 12 (binary 1100) has it and queues
                                // the trust, while 4 does not.
                                if ((attr & 8) != 0)
                                {
                                    // The trust is queued before the ignore check, so an ignored
                                    // forest trust is still walked later by BuildTrustedForestMap.
                                    m_pendingForestTrusts.Add(name);
                                }
                            }
                            if (ignoredTrusts.Contains(name))
                            {
                                name = null;
                                sid = null;
                            }
                        }
                        if (name != null && sid != null)
                        {
                            // A SID seen again overwrites the earlier name.
                            m_sid2Domain[sid] = name;
                            Trace.Information("Domain: {0}, SID: {1}", name, sid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the domain SIDs of every forest queued by BuildLocalForestMap. Each forest that is
        /// searched without error is removed from the queue. A forest that fails with NoGcException
        /// or a COM error is logged and stays queued for a later call, and any other exception ends
        /// the loop.
        /// </summary>
        internal void BuildTrustedForestMap(Session session)
        {
            lock (m_lock)
            {
                AssertHasCredential();

                // The loop works on a copy because it removes entries from the set, and a HashSet
                // cannot be changed while it is being enumerated.
                List<string> forestNames = new List<string>(m_pendingForestTrusts);
                foreach (string forestName in forestNames)
                {
                    Trace.Information("Build SID map for foreign forest '{0}'...", forestName);
                    try
                    {
                        Forest forest = session.GetForest(forestName);
                        var searcher = new DirectorySearcherEx(session, forest);
                        searcher.SearchFilter = SearchFilter.EqualityMatch("objectCategory", "domainDNS");
                        searcher.PropertiesToLoad.AddRange(new string[] { "objectSid" });

                        using (SearchResultCollection results = searcher.FindAll())
                        {
                            foreach (SearchResult result in results)
                            {
                                var sidProps = DirectoryEntryEx.GetProperties(result, "objectSid");
                                if (sidProps != null && sidProps.Count > 0)
                                {
                                    string domainName = DirectoryServices.GetDomainNameFromDN(result.Path);
                                    SecurityIdentifier sid = new SecurityIdentifier((byte[])sidProps[0], 0);

                                    Trace.Information("Domain: {0}, SID: {1}", domainName, sid);
                                    m_sid2Domain[sid] = domainName;
                                }
                            }
                        }

                        m_pendingForestTrusts.Remove(forestName);
                    }
                    catch (NoGcException ex)
                    {
                        //The exception is ignored, and then move on
                        string message = String.Format("Failed to get domains from forest {0}", forestName);
                        Trace.Warning(message, ex);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        //The exception is ignored, and then move on
                        string message = String.Format("Failed to get domains from forest {0}", forestName);
                        Trace.Warning(message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Only CacheCredential adds to this list, and it adds at most one entry per scope and name
        /// pair, updating existing entries in place.
        /// </summary>
        private readonly List<Credential> m_credentials;
        private Credential m_defaultCredential;
        private DomainController m_defaultDc;

        /// <summary>
        /// Read-only view over another dictionary. Reads and enumeration pass through to the
        /// wrapped map, and every mutating member throws InvalidOperationException.
        /// </summary>
        private class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
        {
            readonly IDictionary<TKey, TValue> m_dict;
            public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
            {
                m_dict = dictionary;
            }

            public ICollection<TKey> Keys { get { return m_dict.Keys; } }
            public ICollection<TValue> Values { get { return m_dict.Values; } }
            public TValue this[TKey key]
            {
                get
                {
                    return m_dict[key];
                }
                set
                {
                    throw new InvalidOperationException("This dictionary is read-only");
                }
            }
            public bool ContainsKey(TKey key) { return m_dict.ContainsKey(key); }
            public bool TryGetValue(TKey key, out TValue value) { return m_dict.TryGetValue(key, out value); }
            public void Add(TKey key, TValue value) { throw new InvalidOperationException("This dictionary is read-only"); }
            public bool Remove(TKey key) { throw new InvalidOperationException("This dictionary is read-only"); }
            public int Count { get { return m_dict.Count; } }
            public bool IsReadOnly { get { return true; } }
            public bool Contains(KeyValuePair<TKey, TValue> item) { return m_dict.Contains(item); }
            public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { m_dict.CopyTo(array, arrayIndex); }
            void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { throw new InvalidOperationException("This dictionary is read-only"); }
            bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { throw new InvalidOperationException("This dictionary is read-only"); }
            void ICollection<KeyValuePair<TKey, TValue>>.Clear() { throw new InvalidOperationException("This dictionary is read-only"); }

            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return m_dict.GetEnumerator(); }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
