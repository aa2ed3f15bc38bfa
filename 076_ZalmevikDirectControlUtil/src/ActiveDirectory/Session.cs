/*
 * Resolves Active Directory targets (domain names, DC names, IPs or NetBIOS names) to domains,
 * domain controllers, global catalogs and bound directory entries, and searches objects by SID.
 * Resolved DomainController objects go into a case-insensitive cache keyed both by the target
 * string the caller used and by the domain's name, so later calls for either string skip the
 * lookup. When offline caching is enabled, failed targets are recorded and later calls for them
 * rethrow the recorded error without contacting the network. Public members serialize on a single
 * lock object, which CloneNewDefault shares with the clone, along with both caches.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Zalmevik.DirectControl.Util.AD;

namespace Zalmevik.DirectControl.Util.ActiveDirectory
{
    public class Session
    {
        /// <summary>
        /// Owning environment; it supplies target matching, the SID-to-domain map and the
        /// credentials.
        /// </summary>
        private Environment m_env;
        /// <summary>
        /// DC chosen at creation; SetPreferredDomainController can replace it, and SearchBySid
        /// falls back to it.
        /// </summary>
        private DomainController m_defaultDc;
        private Credential m_defaultCredential;

        /// <summary>
        /// Internal constructor; every path fills the caches and lock through object initializers
        /// (Create or CloneNewDefault), so a bare instance has null dictionaries.
        /// </summary>
        internal Session() { }
        /// <summary>
        /// Resolves the default DC through the normal lookup, so the cache is filled as a side
        /// effect. Offline caching is still off at this point, so a failure here is never recorded.
        /// </summary>
        internal static Session Create(Environment env, string domainDcIpNetbios, Credential credential)
        {
            Session session = new Session() { 
                m_env = env, 
                m_defaultCredential = credential, 
                m_dcCache = new Dictionary<string, DomainController>(StringComparer.OrdinalIgnoreCase), 
                m_offlineTargets = new Dictionary<string, OfflineInfo>(StringComparer.OrdinalIgnoreCase),
                m_lock = new object() };

            // Must run after the initializer has created m_dcCache and m_lock, because
            // GetDomainController locks and writes to them.
            DomainController dc = session.GetDomainController(domainDcIpNetbios);
            session.m_defaultDc = dc;

            return session;
        }
        /// <summary>
        /// Uses a DC the caller already has and only seeds the cache with it, without any network
        /// lookup.
        /// </summary>
        internal static Session Create(Environment env, string domainDcIpNetbios, DomainController dc, Credential credential)
        {
            Session session = new Session() {
                m_env = env,
                m_defaultDc = dc,
                m_defaultCredential = credential,
                m_dcCache = new Dictionary<string, DomainController>(StringComparer.OrdinalIgnoreCase),
                m_offlineTargets = new Dictionary<string, OfflineInfo>(StringComparer.OrdinalIgnoreCase),
                m_lock = new object() };

            // An empty or null target adds no target key, so only the domain-name key below is
            // cached.
            if (!String.IsNullOrEmpty(domainDcIpNetbios) && !session.m_dcCache.ContainsKey(domainDcIpNetbios))
            {
                session.m_dcCache.Add(domainDcIpNetbios, dc);
            }
            // Guarded because the target may already be the domain name, which was just added with
            // the same key.
            if (!session.m_dcCache.ContainsKey(dc.Domain.Name))
            {
                session.m_dcCache.Add(dc.Domain.Name, dc);
            }

            return session;
        }

        /// <summary>
        /// Asks DsGetDcName for a directory-service DC of the domain and returns its DNS name. The
        /// offline check runs first, so a domain already recorded as unreachable fails at once with
        /// the stored message.
        /// </summary>
        private string GetDcDnsNameCheckOffline(Domain domain)
        {
            CheckOfflineApp(domain.Name);

            string dcDnsName;
            DirectoryServices.DOMAIN_CONTROLLER_INFO dcInfo;
            IntPtr pDcInfo = IntPtr.Zero;
            try
            {
                int err = DirectoryServices.DsGetDcName(null, domain.Name, IntPtr.Zero, null,
                    DirectoryServices.DSGETDCNAME_FLAGS.DS_DIRECTORY_SERVICE_REQUIRED | DirectoryServices.DSGETDCNAME_FLAGS.DS_RETURN_DNS_NAME,
                    out pDcInfo );
                if (err == 0)
                {
                    dcInfo = (Zalmevik.DirectControl.Util.AD.DirectoryServices.DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(pDcInfo, typeof(Zalmevik.DirectControl.Util.AD.DirectoryServices.DOMAIN_CONTROLLER_INFO));
                    // The name comes back with a leading double backslash, e.g. a prefix of two
                    // backslashes before the host; trimming them leaves a plain DNS host name.
                    dcDnsName = dcInfo.DomainControllerName.TrimStart(new Char[] { '\\' });
                }
                else
                {
                    String errString;
                    ApplicationException e;
                    switch (err)
                    {
                    case DirectoryServices.ErrorCodes.ERROR_INVALID_DOMAINNAME:
                        errString = "Invalid domain name.";
                        e = new ApplicationException(String.Format("Failed to get the DC DNS name for domain {0}. {1}", domain.Name, errString));
                        break;

                    case DirectoryServices.ErrorCodes.ERROR_NOT_ENOUGH_MEMORY:
                        errString = "Not enough memory.";
                        e = new ApplicationException(String.Format("Failed to get the DC DNS name for domain {0}. {1}", domain.Name, errString));
                        break;

                    case DirectoryServices.ErrorCodes.ERROR_NO_SUCH_DOMAIN:
                        errString = "Domain either does not exist or could not be contacted.";
                        e = new ApplicationException(String.Format("Failed to get the DC DNS name for domain {0}. {1}", domain.Name, errString));
                        // Only this error records the domain as offline; the other errors are
                        // thrown without being remembered.
                        CheckAddOfflineTargetApp(domain.Name, e); 
                        break;

                    default:
                        errString = String.Format("Error {0}", err);
                        e = new ApplicationException(String.Format("Failed to get the DC DNS name for domain {0}. {1}", domain.Name, errString));
                        break;
                    }
                    Trace.Warning(String.Format("Failed to get DC by DsGetDcName, domain: {0}, reason: {1}", domain.Name, errString));
                    // The exception is thrown after the warning trace, so each failure is logged
                    // once here before it leaves the method.
                    throw e;
                }
            }
            finally
            {
                // Runs on success and on failure, so the native buffer is released even when an
                // exception is thrown.
                if (pDcInfo != IntPtr.Zero)
                {
                    DirectoryServices.NetApiBufferFree(pDcInfo);
                }
            }

            Trace.Verbose("Resolve DC for domain '{0}' [DC: '{1}']", domain.Name, dcDnsName);

            return dcDnsName;
        }

        /// <summary>
        /// Same lookup as GetDcDnsNameCheckOffline but requiring a global catalog and keyed on the
        /// forest name. It has no offline check and records nothing, since it is static and does
        /// not touch the session caches.
        /// </summary>
        private static string GetGcDnsName(Forest forest)
        {
            string gcDnsName;
            DirectoryServices.DOMAIN_CONTROLLER_INFO gcInfo;
            IntPtr pGcInfo = IntPtr.Zero;
            try
            {
                int err = DirectoryServices.DsGetDcName(null, forest.Name, IntPtr.Zero, null,
                    DirectoryServices.DSGETDCNAME_FLAGS.DS_DIRECTORY_SERVICE_REQUIRED |
                    DirectoryServices.DSGETDCNAME_FLAGS.DS_GC_SERVER_REQUIRED |
                    DirectoryServices.DSGETDCNAME_FLAGS.DS_RETURN_DNS_NAME,
                    out pGcInfo);
                if (err == 0)
                {
                    gcInfo = (Zalmevik.DirectControl.Util.AD.DirectoryServices.DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(pGcInfo, typeof(Zalmevik.DirectControl.Util.AD.DirectoryServices.DOMAIN_CONTROLLER_INFO));
                    gcDnsName = gcInfo.DomainControllerName.TrimStart(new Char[] { '\\' });
                }
                else
                {
                    String errString;
                    switch (err)
                    {
                    case DirectoryServices.ErrorCodes.ERROR_INVALID_DOMAINNAME:
                        errString = "Invalid domain name.";
                        break;

                    case DirectoryServices.ErrorCodes.ERROR_NOT_ENOUGH_MEMORY:
                        errString = "Not enough memory.";
                        break;

                    case DirectoryServices.ErrorCodes.ERROR_NO_SUCH_DOMAIN:
                        errString = "No GC is available or the domain does not exist.";
                        break;

                    default:
                        errString = String.Format("Error {0}", err);
                        break;
                    }
                    Trace.Warning(String.Format("Failed to get GC by DsGetDcName, forest: {0}, reason: {1}", forest.Name, errString));
                    if (err == DirectoryServices.ErrorCodes.ERROR_NO_SUCH_DOMAIN)
                    {
                        // A distinct exception type lets callers tell 'no GC reachable' from other
                        // failures; SearchBySid catches it to fall back to a domain search.
                        throw new NoGcException(forest.Name);
                    }
                    throw new ApplicationException(String.Format("Failed to get the GC DNS name for forest {0}. {1}", forest.Name, errString));
                }
            }
            finally
            {
                if (pGcInfo != IntPtr.Zero)
                {
                    DirectoryServices.NetApiBufferFree(pGcInfo);
                }
            }

            Trace.Verbose("Resolve GC for forest '{0}' [GC: '{1}']", forest.Name, gcDnsName);

            return gcDnsName;
        }

        // Check if the data was retrieved in offline mode. If it is from offline cache, throw exception
        internal void CheckOfflineCom(string domainDcIpNetbios)
        {
            // When offline caching is off this is a no-op, even if entries were recorded while it
            // was on.
            if (m_isEnableOfflineCache)
            {
                OfflineInfo info;
                // A null target is stored and looked up under the empty-string key, matching
                // CheckAddOfflineTargetCom.
                if (m_offlineTargets.TryGetValue(domainDcIpNetbios ?? String.Empty, out info) && !String.IsNullOrEmpty(info.ComMessage))
                {
                    // The recorded HRESULT is passed along, so callers see the same COM error code
                    // as the original failure.
                    throw new COMException(info.ComMessage, info.ComErrorCode);
                }
            }
        }
        /// <summary>
        /// Counterpart of CheckOfflineCom for failures recorded by CheckAddOfflineTargetApp; the
        /// two message kinds are checked independently.
        /// </summary>
        private void CheckOfflineApp(string domainDcIpNetbios)
        {
            if (m_isEnableOfflineCache)
            {
                OfflineInfo info;
                if (m_offlineTargets.TryGetValue(domainDcIpNetbios ?? String.Empty, out info) && !String.IsNullOrEmpty(info.AppMessage))
                {
                    throw new ApplicationException(info.AppMessage);
                }
            }
        }
        // Add the offline targets, used to check the offline status without ping the targets every time.
        internal void CheckAddOfflineTargetCom(string domainDcIpNetbios, COMException e)
        {
            // Nothing is recorded while offline caching is off, so turning it on later starts with
            // only what failed afterwards.
            if (m_isEnableOfflineCache)
            {
                // Server is not operational, unavailable, or the domain could not be contacted
                if (e.ErrorCode == -2147016646 ||
                    e.ErrorCode == -2147016689 ||
                    e.ErrorCode == -2147023541)
                {
                    // Any other COM error code is rethrown by the caller but not recorded, so
                    // those targets are retried on every call.
                    OfflineInfo info;
                    if (!m_offlineTargets.TryGetValue(domainDcIpNetbios ?? String.Empty, out info))
                    {
                        info = new OfflineInfo();
                        m_offlineTargets.Add(domainDcIpNetbios ?? String.Empty, info);
                    }
                    // An existing entry is overwritten, so the latest matching error is the one
                    // replayed.
                    info.ComErrorCode = e.ErrorCode;
                    info.ComMessage = e.Message;
                }
            }
        }
        /// <summary>
        /// Unlike the COM variant, this records whatever exception it receives without filtering by
        /// cause; the filtering is done by the caller's switch.
        /// </summary>
        private void CheckAddOfflineTargetApp(string domainDcIpNetbios, ApplicationException e)
        {
            if (m_isEnableOfflineCache)
            {
                OfflineInfo info;
                if (!m_offlineTargets.TryGetValue(domainDcIpNetbios ?? String.Empty, out info))
                {
                    info = new OfflineInfo();
                    m_offlineTargets.Add(domainDcIpNetbios ?? String.Empty, info);
                }
                info.AppMessage = e.Message;
            }
        }

        /// <summary>
        /// Every Environment match goes through here so that unreachable targets are both
        /// short-circuited and recorded. The out dc may be null when the target names a domain
        /// rather than a specific controller, which callers handle.
        /// </summary>
        private void MatchDomainDcCheckOffline(string domainDcIpNetbios, out Domain domain, out DomainController dc)
        {
            // Check for offline flag
            CheckOfflineCom(domainDcIpNetbios);

            try
            {
                Environment.MatchDomainDc(domainDcIpNetbios, out domain, out dc);
            }
            catch (COMException comError)
            {
                CheckAddOfflineTargetCom(domainDcIpNetbios, comError);
                // Rethrown unchanged after recording, so callers still receive the original COM
                // error.
                throw;
            }
        }

        /// <summary>
        /// Binds to a DN on the given server using the target's own credential, or the session
        /// default when the environment has none. The cache refresh forces the bind now, so
        /// connection failures surface inside the try and can be recorded.
        /// </summary>
        private DirectoryEntry GetDirectoryEntryCheckOffline(string domainDcIpNetbios, string dn, params string[] propertiesToLoad)
        {
            // Check for offline flag
            CheckOfflineCom(domainDcIpNetbios);

            DirectoryEntry de;
            try
            {
                // The fallback reads DefaultCredential, which locks m_lock again; the lock is
                // re-entrant, so this is fine when called under the lock.
                Credential cred = GetCredential(domainDcIpNetbios) ?? DefaultCredential;
                string ldapPath = DirectoryServices.GetLdapPathFromDN(domainDcIpNetbios, dn);
                // ServerBind addresses the exact host in the path rather than letting the
                // directory pick a server.
                de = new DirectoryEntryEx(ldapPath, cred.UserName, cred.Password,
                    AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);

                // Load the properties
                if (propertiesToLoad == null)
                {
                    DirectoryEntryEx.RefreshCache(de);
                }
                else
                {
                    DirectoryEntryEx.RefreshCache(de, propertiesToLoad);
                }
            }
            catch (COMException comError)
            {
                CheckAddOfflineTargetCom(domainDcIpNetbios, comError);
                throw;
            }

            return de;
        }

        public Environment Environment
        {
            get { return m_env; }
        }

        /// <summary>
        /// Shared with sessions made by CloneNewDefault, so all of them serialize on the same
        /// monitor.
        /// </summary>
        private object m_lock;
        /// <summary>
        /// Keys are caller target strings and domain names, compared case-insensitively; one DC can
        /// appear under several keys.
        /// </summary>
        private Dictionary<string, DomainController> m_dcCache;
        /// <summary>
        /// Set once the local forest's SID map has been built, so GetDomain(sid) builds it at most
        /// once per session. Not reset by ClearDcCache.
        /// </summary>
        private bool m_isLocalForestSidLoaded = false;
        private bool m_isForeignForestSidLoaded = false;
        public bool IsEnableOfflineCache
        {
            get 
            {
                lock (m_lock)
                {
                    return m_isEnableOfflineCache; 
                }
            }
            set 
            {
                lock (m_lock)
                {
                    m_isEnableOfflineCache = value;
                }
            }
        }
        private bool m_isEnableOfflineCache = false;
        /// <summary>
        /// Per-target record of a failure; COM and application messages are stored separately, and
        /// an empty message means that kind was not recorded.
        /// </summary>
        private class OfflineInfo
        {
            public int ComErrorCode;
            public string ComMessage;
            public string AppMessage;
        }
        private Dictionary<string, OfflineInfo> m_offlineTargets;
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
        /// Served from the cache when the target is known; otherwise matches the target and caches
        /// the DC only when the match returned one. A domain-only match still yields the forest.
        /// </summary>
        public Forest GetForest(string domainDcIpNetbios)
        {
            lock (m_lock)
            {
                Forest forest;
                DomainController dc;
                Domain domain;
                if (m_dcCache.TryGetValue(domainDcIpNetbios ?? String.Empty, out dc))
                {
                    forest = dc.Forest;
                }
                else
                {
                    MatchDomainDcCheckOffline(domainDcIpNetbios, out domain, out dc);
                    forest = domain.Forest;
                    if (dc != null)
                    {
                        // Add cannot collide here because the lookup above just missed this key
                        // under the same lock.
                        m_dcCache.Add(domainDcIpNetbios ?? String.Empty, dc);
                        if (!m_dcCache.ContainsKey(domain.Name))
                        {
                            m_dcCache.Add(domain.Name, dc);
                        }
                    }
                }
                return forest;
            }
        }

        /// <summary>
        /// Same caching pattern as GetForest, but returns the domain instead of the forest.
        /// </summary>
        public Domain GetDomain(string domainDcIpNetbios)
        {
            lock (m_lock)
            {
                Domain domain;
                DomainController dc;
                if (m_dcCache.TryGetValue(domainDcIpNetbios ?? String.Empty, out dc))
                {
                    domain = dc.Domain;
                }
                else
                {
                    MatchDomainDcCheckOffline(domainDcIpNetbios, out domain, out dc);
                    if (dc != null)
                    {
                        m_dcCache.Add(domainDcIpNetbios ?? String.Empty, dc);
                        if (!m_dcCache.ContainsKey(domain.Name))
                        {
                            m_dcCache.Add(domain.Name, dc);
                        }
                    }
                }

                return domain;
            }
        }
        /// <summary>
        /// Maps a SID to its domain through the environment's SID map, building that map lazily and
        /// only when needed. It returns null for SIDs without an account domain and for domains
        /// that appear in neither map.
        /// </summary>
        public Domain GetDomain(SecurityIdentifier sid)
        {
            // Built-in and well-known SIDs have no account domain, so they stop here with null.
            SecurityIdentifier sidDomainSid = sid.AccountDomainSid;
            if (sidDomainSid == null)
            {
                return null;
            }

            string domainDcDnsName;
            Environment.Sid2Domain.TryGetValue(sidDomainSid, out domainDcDnsName);
            // The local forest map is built first; the trusted-forest map is built only if the SID
            // is still unknown, so trusts are not enumerated when the local forest answers.
            if (String.IsNullOrEmpty(domainDcDnsName) && !m_isLocalForestSidLoaded)
            {
                Environment.BuildLocalForestMap(this);
                m_isLocalForestSidLoaded = true;
                Environment.Sid2Domain.TryGetValue(sidDomainSid, out domainDcDnsName);
            }
            if (String.IsNullOrEmpty(domainDcDnsName) && !m_isForeignForestSidLoaded)
            {
                Environment.BuildTrustedForestMap(this);
                m_isForeignForestSidLoaded = true;
                Environment.Sid2Domain.TryGetValue(sidDomainSid, out domainDcDnsName);
            }

            Domain domain = null;
            if (!String.IsNullOrEmpty(domainDcDnsName))
            {
                // A single-label name such as CORP becomes 'CORP.', marking it as a DNS name with
                // a root before it is resolved.
                if (!String.IsNullOrEmpty(domainDcDnsName) && domainDcDnsName.IndexOf('.') == -1)
                {
                    domainDcDnsName += ".";
                }

                // Not under m_lock itself; the lock is taken inside GetDomain(string).
                domain = GetDomain(domainDcDnsName);
            }

            return domain;
        }
        /// <summary>
        /// Returns a concrete DC for the target, trying in order: cache, the environment match, the
        /// cached DC for the matched domain, and finally DsGetDcName. The result is cached under
        /// the target and, if absent, under the domain name.
        /// </summary>
        public DomainController GetDomainController(string domainDcIpNetbios)
        {
            lock (m_lock)
            {
                Trace.Verbose("Session.GetDomainController, target: '{0}'...", domainDcIpNetbios ?? String.Empty);

                DomainController dc;
                if (!m_dcCache.TryGetValue(domainDcIpNetbios ?? String.Empty, out dc))
                {
                    Domain domain;
                    MatchDomainDcCheckOffline(domainDcIpNetbios, out domain, out dc);
                    // Example: a NetBIOS target CORP matches only a domain, so dc is null. If the
                    // domain name is cached its DC is reused; otherwise DsGetDcName supplies a
                    // host name, which is matched again to get a DC object.
                    if (dc == null && !m_dcCache.TryGetValue(domain.Name, out dc))
                    {
                        // We don't have a DC in the cache for this target, find it with DsGetDcName
                        string dcDnsName = GetDcDnsNameCheckOffline(domain);
                        MatchDomainDcCheckOffline(dcDnsName, out domain, out dc);
                    }

                    // Add cannot collide because the first lookup missed this key while the lock
                    // is held.
                    m_dcCache.Add(domainDcIpNetbios ?? String.Empty, dc);
                    if (!m_dcCache.ContainsKey(domain.Name))
                    {
                        m_dcCache.Add(domain.Name, dc);
                    }
                }

                Trace.Verbose("Session.GetDomainController, target: '{0}', DC: '{1}'", domainDcIpNetbios ?? String.Empty, dc.Name);
                return dc;
            }
        }

        /// <summary>
        /// A cached DC is reused only if it is also a global catalog; otherwise the target is
        /// matched again. If no GC results, the forest's GC is located through DsGetDcName.
        /// </summary>
        public DomainController GetGlobalCatalog(string domainDcIpNetbios)
        {
            lock (m_lock)
            {
                DomainController dc;
                DomainController gc;
                Domain domain;
                if (m_dcCache.TryGetValue(domainDcIpNetbios ?? String.Empty, out dc) && dc.IsGlobalCatalog)
                {
                    gc = dc;
                }
                else
                {
                    MatchDomainDcCheckOffline(domainDcIpNetbios, out domain, out dc);
                    if (dc != null)
                    {
                        // Guarded, unlike the other lookups, because this branch also runs when
                        // the key is cached but its DC is not a GC.
                        if (!m_dcCache.ContainsKey(domainDcIpNetbios ?? String.Empty))
                        {
                            m_dcCache.Add(domainDcIpNetbios ?? String.Empty, dc);
                        }
                        if (!m_dcCache.ContainsKey(domain.Name))
                        {
                            m_dcCache.Add(domain.Name, dc);
                        }
                    }

                    if (dc != null && dc.IsGlobalCatalog)
                    {
                        gc = dc;
                    }
                    else
                    {
                        // The GC found this way is returned but not added to the cache.
                        string gcDnsName = GetGcDnsName(domain.Forest);
                        MatchDomainDcCheckOffline(gcDnsName, out domain, out dc); // dc actually is gc
                        gc = dc;
                    }
                }

                return gc;
            }
        }

        /// <summary>
        /// Derives the domain from the DN, resolves a DC for it, and binds on that DC by name.
        /// Nested calls re-enter m_lock, which Monitor allows.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(string dn, string[] propertiesToLoad)
        {
            lock (m_lock)
            {
                string domainName = DirectoryServices.GetDomainNameFromDN(dn);
                // Single-label domains get a trailing dot, the same normalization used by
                // GetDomain(sid).
                if (!String.IsNullOrEmpty(domainName) && domainName.IndexOf('.') == -1)
                {
                    domainName += ".";
                }

                DomainController dc = GetDomainController(domainName);
                DirectoryEntry de = GetDirectoryEntry(dc.Name, dn, propertiesToLoad);
                return de;
            }
        }
        /// <summary>
        /// Binds on an explicit server target, so the offline check and credential lookup apply to
        /// that target rather than to the DN's domain.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(string domainDcIpNetbios, string dn, string[] propertiesToLoad)
        {
            lock (m_lock)
            {
                DirectoryEntry de = GetDirectoryEntryCheckOffline(domainDcIpNetbios, dn, propertiesToLoad);
                return de;
            }
        }

        /// <summary>
        /// Only COMException is turned into false; ApplicationException from DC discovery or the
        /// offline check still propagates. On false, de stays null.
        /// </summary>
        public bool TryGetDirectoryEntry(string dn, string[] propertiesToLoad, out DirectoryEntry de)
        {
            lock (m_lock)
            {
                de = null;
                try
                {
                    de = GetDirectoryEntry(dn, propertiesToLoad);
                    return true;
                }
                catch (COMException comError)
                {
                    String err = String.Format("Failed to get object {0}", dn);
                    Trace.Warning(err, comError);
                    return false;
                }
            }
        }

        /// <summary>
        /// Same contract as the DN-only overload, bound to the given target.
        /// </summary>
        public bool TryGetDirectoryEntry(string domainDcIpNetbios, string dn, string[] propertiesToLoad, out DirectoryEntry de)
        {
            lock (m_lock)
            {
                de = null;
                try
                {
                    de = GetDirectoryEntry(domainDcIpNetbios, dn, propertiesToLoad);
                    return true;
                }
                catch (COMException comError)
                {
                    String err = String.Format("Failed to get object {0}", dn);
                    Trace.Warning(err, comError);
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds an object whose objectSid equals the SID, searching the SID's domain. If nothing
        /// is found it searches sIDHistory across the default forest, or the default domain when no
        /// GC is reachable. Returns null when every search misses.
        /// </summary>
        public SearchResult SearchBySid(SecurityIdentifier sid, params string[] propertiesToLoad)
        {
            lock (m_lock)
            {
                SearchResult de = null;
                // The binary form is what the equality filter compares against objectSid and
                // sIDHistory.
                byte[] objectSidBytes = new byte[sid.BinaryLength];
                sid.GetBinaryForm(objectSidBytes, 0);
                // Built-in SIDs (no account domain) are searched in the default DC's domain; a SID
                // from an unknown domain yields null here and skips the objectSid search.
                Domain sidDomain = GetDomain(sid) ?? ((sid.AccountDomainSid == null && m_defaultDc != null) ? m_defaultDc.Domain : null);
                if (sidDomain != null)
                {
                    using (DirectorySearcherEx search = new DirectorySearcherEx(this, sidDomain))
                    {
                        search.SearchScope = SearchScope.Subtree;
                        search.SearchFilter = SearchFilter.EqualityMatch("objectSid", objectSidBytes);
                        if (propertiesToLoad != null)
                        {
                            search.PropertiesToLoad.AddRange(propertiesToLoad);
                        }

                        de = search.FindOne();
                    }
                }

                if (de == null)
                {
                    // It's possible the sid has been migrated and is kept in sIDHistory
                    try
                    {
                        // Uses the default DC's forest, not the SID's, since a migrated SID's
                        // history sits on the object in the destination forest.
                        using (DirectorySearcherEx search = new DirectorySearcherEx(this, DefaultDomainController.Forest))
                        {
                            search.SearchScope = SearchScope.Subtree;
                            search.SearchFilter = SearchFilter.EqualityMatch("sIDHistory", objectSidBytes);
                            if (propertiesToLoad != null)
                            {
                                search.PropertiesToLoad.AddRange(propertiesToLoad);
                            }

                            de = search.FindOne();
                        }
                    }
                    catch (NoGcException)
                    {
                        // Try again against the default DC
                        if (sidDomain == null || !sidDomain.Name.Equals(DefaultDomainController.Domain.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            using (DirectorySearcherEx search = new DirectorySearcherEx(this, DefaultDomainController.Domain))
                            {
                                search.SearchScope = SearchScope.Subtree;
                                search.SearchFilter = SearchFilter.EqualityMatch("sIDHistory", objectSidBytes);
                                if (propertiesToLoad != null)
                                {
                                    search.PropertiesToLoad.AddRange(propertiesToLoad);
                                }

                                de = search.FindOne();
                            }
                        }
                    }
                }
                return de;
            }
        }

        /// <summary>
        /// Pass-through to the environment under the session lock.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Credential> GetCredentials()
        {
            lock (m_lock)
            {
                return m_env.GetCredentials();
            }
        }

        public Credential GetCredential(string domainDcIpNetbios)
        {
            lock (m_lock)
            {
                return m_env.GetCredential(domainDcIpNetbios);
            }
        }

        public bool TryAddCredential(string domainDcIpNetbios, string username, string password)
        {
            lock (m_lock)
            {
                return m_env.TryAddCredential(domainDcIpNetbios, username, password);
            }
        }

        /// <summary>
        /// Takes no lock and affects every session sharing this dictionary through CloneNewDefault;
        /// the default DC and offline records are kept.
        /// </summary>
        public void ClearDcCache()
        {
            m_dcCache.Clear();
        }

        /// <summary>
        /// Existing keys are overwritten by the source's values; OfflineInfo objects are shared by
        /// reference, so later updates show in both sessions. No lock is taken on either session.
        /// </summary>
        public void CopyCacheFrom(Session sourceSession)
        {
            foreach (var kv in sourceSession.m_dcCache)
            {
                m_dcCache[kv.Key] = kv.Value;
            }

            foreach (var kv in sourceSession.m_offlineTargets)
            {
                m_offlineTargets[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// Returns a new list with only the entries keyed by their DC's own domain name, i.e. one
        /// per domain; entries keyed by other target strings are left out.
        /// </summary>
        public IEnumerable<KeyValuePair<Domain, DomainController>> GetPreferredDomainControllers()
        {
            lock (m_lock)
            {
                List<KeyValuePair<Domain, DomainController>> preferred = new List<KeyValuePair<Domain, DomainController>>();

                foreach (var kv in m_dcCache)
                {
                    if (kv.Key.Equals(kv.Value.Domain.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        preferred.Add(new KeyValuePair<Domain, DomainController>(kv.Value.Domain, kv.Value));
                    }
                }

                return preferred;
            }
        }

        /// <summary>
        /// Pins a DC for a domain after checking that it belongs to that domain. Indexer assignment
        /// replaces any earlier choice under both the domain name and dcName.
        /// </summary>
        public void SetPreferredDomainController(string domainName, string dcName)
        {
            lock (m_lock)
            {
                Domain target;
                DomainController ignore;
                MatchDomainDcCheckOffline(domainName, out target, out ignore);

                Domain dcDomain;
                DomainController dc;
                MatchDomainDcCheckOffline(dcName, out dcDomain, out dc);
                if (!target.Name.Equals(dcDomain.Name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("The domain controller comes from another domain.");
                }
                // If dcName matched only a domain, the usual lookup supplies a DC, which may be
                // the one already cached.
                dc = dc ?? GetDomainController(dcDomain.Name);

                m_dcCache[target.Name] = dc;
                m_dcCache[dcName] = dc;
                // The session default follows the pin only when the pinned domain is the default
                // DC's domain.
                if (m_defaultDc.Domain.Name.Equals(target.Name, StringComparison.OrdinalIgnoreCase))
                {
                    m_defaultDc = dc;
                }
            }
        }

        /// <summary>
        /// The new session shares this session's environment, DC cache, offline records and lock
        /// object, so cache changes are visible to both. The offline-cache flag is not copied and
        /// starts false.
        /// </summary>
        public Session CloneNewDefault(string domainDcIpNetbios)
        {
            Session session = new Session() { m_env = m_env, m_dcCache = m_dcCache, m_offlineTargets = m_offlineTargets, m_lock = m_lock };

            // Resolved through the shared cache, so a DC already known to this session is reused.
            session.m_defaultDc = session.GetDomainController(domainDcIpNetbios);
            // Prefers a credential registered for the new default DC's name, else inherits this
            // session's default.
            session.m_defaultCredential = GetCredential(session.m_defaultDc.Name) ?? m_defaultCredential;

            return session;
        }
    }
}
