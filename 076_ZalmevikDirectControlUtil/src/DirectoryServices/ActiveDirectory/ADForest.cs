/*
 * Represents an Active Directory forest reached through one domain controller and reads nearly
 * everything from that controller's RootDSE on demand. Connect creates the object and reads the
 * controller's DNS host name straight away, and later LDAP paths are built against that host.
 * Containers, the root domain, the default global catalog and the collections are created on first
 * access and cached in fields. The nested collection classes run their directory searches only
 * when first enumerated or counted. Find queries the whole forest through the global catalog that
 * DefaultGlobalCatalog picks, and Dispose releases the cached objects once.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.DirectoryServices.ActiveDirectory
{
    public class ADForest : DirectoryService
    {
        #region Constructor
        /// <summary>
        /// DNS host name of the bound domain controller, read from RootDSE by DomainController;
        /// while it is null, RootDse binds through the server name passed to Connect.
        /// </summary>
        string m_dc = null;
        Schema m_schema = null;
        DirectoryObject m_rootDse = null;
        DirectoryObject m_schemaContainer = null;
        DirectoryObject m_configurationContainer = null;
        /// <summary>
        /// Site object holding the bound controller; both global-catalog lookups search from it or
        /// from its parent.
        /// </summary>
        DirectoryObject m_currentSite = null;
        ADDomain m_rootDomain = null;
        ICollection<NamingContext> m_namingContexts = null;
        ICollection<ADForest> m_trustedForests = null;
        ICollection<ADDomain> m_domains = null;
        ICollection<string> m_globalCatalogs = null;
        string m_globalCatalog = null;
        /// <summary>
        /// Unknown (-1) marks a level not yet read or not recognised, so Functionality queries
        /// RootDSE again on each access until it sees "0", "1" or "2".
        /// </summary>
        FunctionalityLevel m_functionalityLevel = FunctionalityLevel.Unknown;

        /// <summary>
        /// Private so that instances come only from Connect, which also binds.
        /// </summary>
        private ADForest(string server)
            : base(server)
        {
        }
        #endregion
        #region Dispose

        bool m_hasDisposed = false;

        /// <summary>
        /// The m_hasDisposed guard turns a second Dispose into a no-op, so cached children and the
        /// base class are released only on the first call. When isDisposing is false, only the base
        /// class is released.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (!m_hasDisposed)
            {
                if (isDisposing)
                {
                    if ((m_configurationContainer != null) && (m_configurationContainer != null))
                        m_configurationContainer.Dispose();
                    if ((m_currentSite != null) && (m_currentSite != null))
                        m_currentSite.Dispose();
                    if ((m_domains != null) && (m_domains is IDisposable))
                        ((IDisposable)m_domains).Dispose();
                    if ((m_globalCatalogs != null) && (m_globalCatalogs is IDisposable))
                        ((IDisposable)m_globalCatalogs).Dispose();
                    if ((m_namingContexts != null) && (m_namingContexts is IDisposable))
                        ((IDisposable)m_namingContexts).Dispose();
                    if ((m_rootDomain != null) && (m_rootDomain != null))
                        m_rootDomain.Dispose();
                    if ((m_rootDse != null) && (m_rootDse != null))
                        m_rootDse.Dispose();
                    if ((m_schema != null) && (m_schema is IDisposable))
                        ((IDisposable)m_schema).Dispose();
                    if ((m_schemaContainer != null) && (m_schemaContainer != null))
                        m_schemaContainer.Dispose();
                    if ((m_trustedForests != null) && (m_trustedForests is IDisposable))
                        ((IDisposable)m_trustedForests).Dispose();
                }
                base.Dispose(isDisposing);
            }
            m_hasDisposed = true;
        }
        #endregion

        static string GetADsPath(string server, string objectName)
        {
            string fmt = "LDAP://{1}";
            if ((server != null) && (server.Length > 0))
                fmt = "LDAP://{0}/{1}";

            return string.Format(
                CultureInfo.InvariantCulture,
                fmt, server, objectName);
        }
        /// <summary>
        /// Targets the forest's domain controller, so calling this may first open RootDSE to learn
        /// that controller's host name.
        /// </summary>
        private string GetADsPath(string objectName)
        {
            return GetADsPath(this.DomainController, objectName);
        }

        /// <summary>
        /// Reads dNSHostName from RootDSE on first access and caches it; because m_dc is still null
        /// at that point, the RootDSE consulted is the one bound through the Connect server name.
        /// </summary>
        string DomainController
        {
            get
            {
                if (m_dc == null)
                    m_dc = (string)RootDse.Properties[SchemaAttribute.AttributeType.DnsHostName];
                return m_dc;
            }
        }
        /// <summary>
        /// Created once and shared by every RootDSE read in this class; Dispose releases it.
        /// </summary>
        DirectoryObject RootDse
        {
            get
            {
                if (m_rootDse == null)
                {
                    // On the first call m_dc is null, so the Connect server name is used; the
                    // RootDSE object is cached and not rebuilt, even after m_dc is set.
                    string path = GetADsPath((m_dc == null) ? Server : m_dc, "RootDSE");
                    m_rootDse = DirectoryObject.CreateInstance(this, path);
                }
                return m_rootDse;
            }
        }
        DirectoryObject SchemaContainer
        {
            get
            {
                if (m_schemaContainer == null)
                {
                    // The schema naming context DN comes from RootDSE and is bound on the domain
                    // controller rather than on the Connect server name.
                    string name = (string)RootDse.Properties[SchemaAttribute.AttributeType.SchemaNamingContext];
                    string path = GetADsPath(name);
                    m_schemaContainer = DirectoryObject.CreateInstance(this, path);
                }
                return m_schemaContainer;
            }
        }
        DirectoryObject ConfigurationContainer
        {
            get
            {
                if (m_configurationContainer == null)
                {
                    // Same pattern as SchemaContainer, using configurationNamingContext;
                    // RootDomain and the naming-context and domain collections all search below
                    // this container.
                    string name = (string)RootDse.Properties[SchemaAttribute.AttributeType.ConfigurationNamingContext];
                    string path = GetADsPath(name);
                    m_configurationContainer = DirectoryObject.CreateInstance(this, path);
                }
                return m_configurationContainer;
            }
        }
        DirectoryObject CurrentSite
        {
            get
            {
                if (m_currentSite == null)
                {
                    // dsServiceName names this controller's NTDS Settings object; the three
                    // ParentDN steps remove, in turn, the NTDS Settings, server and Servers parts,
                    // leaving the site object that holds the controller.
                    DistinguishedName dn = DistinguishedName.CreateInstance(
                        (string)RootDse.Properties[SchemaAttribute.AttributeType.DsServiceName]);
                    // "CN=NTDS Settings,CN=<server-name>,CN=Servers,CN=<site-name>,CN=Sites,CN=Configuration"
                    dn = dn.ParentDN.ParentDN.ParentDN;
                    m_currentSite = DirectoryObject.CreateInstance(this, GetADsPath(dn.ToString()));
                }
                return m_currentSite;
            }
        }
        /// <summary>
        /// Searches the whole subtree below searchRoot for nTDSDSA objects whose options attribute
        /// has bit 1 set, the flag that marks a directory server as a global catalog. The hits are
        /// NTDS Settings objects, so callers read dNSHostName from each hit's Parent, the server
        /// object.
        /// </summary>
        ICollection<DirectoryObject> FindGlobalCatalogs(DirectoryObject searchRoot)
        {
            SearchFilter filter = SearchFilter.And(
                SearchFilter.IsSchemaClass(SchemaClass.ClassType.NtdsDsa),
                SearchFilter.BitwiseAnd(SchemaAttribute.AttributeType.Options, 1u));
            return searchRoot.Find(SearchScope.Subtree, filter);
        }

        DirectoryObject GetRootObjectFromCrossRef(DirectoryObject crossRef)
        {
            string dns = (string)crossRef.Properties[SchemaAttribute.AttributeType.DnsRoot];
            string name = (string)crossRef.Properties[SchemaAttribute.AttributeType.NcName];
            string path = GetADsPath(dns, name);
            return DirectoryObject.CreateInstance(this, path);
        }

        /// <summary>
        /// Touching DomainController makes Connect open RootDSE and cache the controller's host
        /// name at once, instead of on first property access.
        /// </summary>
        void Bind()
        {
            string dc = DomainController;
        }

        /// <summary>
        /// Creates the forest for serverName and binds it before returning; the returned object
        /// holds cached directory objects, so the caller disposes it.
        /// </summary>
        public static ADForest Connect(string serverName)
        {
            ADForest forest = new ADForest(serverName);
            forest.Bind();
            return forest;
        }

        public FunctionalityLevel Functionality
        {
            get
            {
                // Every public instance member here starts with CheckDisposed, except the
                // DefaultGlobalCatalog setter and Find, which reaches the check through the
                // DefaultGlobalCatalog getter.
                CheckDisposed();
                if (m_functionalityLevel == FunctionalityLevel.Unknown)
                {
                    // forestFunctionality is read as a string: "2" maps to Windows2003Mode, while
                    // a null or any other value leaves the field Unknown and returns Unknown.
                    string functionalityLevelString = (string)RootDse.Properties[SchemaAttribute.AttributeType.ForestFunctionality];
                    switch (functionalityLevelString)
                    {
                        case "0":
                            m_functionalityLevel = FunctionalityLevel.Windows2000MixedMode;
                            break;
                        case "1":
                            m_functionalityLevel = FunctionalityLevel.Windows2003InterimMode;
                            break;
                        case "2":
                            m_functionalityLevel = FunctionalityLevel.Windows2003Mode;
                            break;
                        default:
                            break;
                    }
                }
                return m_functionalityLevel;
            }
        }

        /// <summary>
        /// Creating the collection runs no search; the crossRef search happens on first enumeration
        /// or Count.
        /// </summary>
        public ICollection<ADDomain> Domains
        {
            get
            {
                CheckDisposed();
                if (m_domains == null)
                {
                    m_domains = new ADDomainCollection(this);
                }
                return m_domains;
            }
        }

        public ADDomain RootDomain
        {
            get
            {
                CheckDisposed();
                if (m_rootDomain == null)
                {
                    // Finds the crossRef in the configuration container whose nCName equals
                    // rootDomainNamingContext and takes the first hit. With no hit, m_rootDomain
                    // stays null, null is returned and the search repeats on the next access.
                    string name = (string)RootDse.Properties[SchemaAttribute.AttributeType.RootDomainNamingContext];
                    SearchFilter filter = SearchFilter.And(
                        SearchFilter.IsSchemaClass(SchemaClass.ClassType.CrossRef),
                        SearchFilter.EqualityMatch(SchemaAttribute.AttributeType.NcName, name)
                        );
                    foreach (DirectoryObject found in ConfigurationContainer.Find(SearchScope.Subtree, filter,
                        SchemaAttribute.AttributeType.DnsRoot,
                        SchemaAttribute.AttributeType.NcName))
                    {
                        DirectoryObject dirObj = GetRootObjectFromCrossRef(found);
                        m_rootDomain = ADDomain.CreateInstance(this, dirObj);
                        break;
                    }
                }

                return m_rootDomain;
            }
        }

        /// <summary>
        /// Like Domains, the collection is created once and searches for trusts only when first
        /// used.
        /// </summary>
        public ICollection<ADForest> TrustedForests
        {
            get
            {
                CheckDisposed();
                if (m_trustedForests == null)
                    m_trustedForests = new TrustedForestCollection(this);
                return m_trustedForests;
            }
        }

        public string DefaultGlobalCatalog
        {
            get
            {
                CheckDisposed();
                // Chooses a global catalog once: the bound controller itself if RootDSE says it is
                // GC-ready, otherwise the first GC with a host name in this controller's site,
                // otherwise the first in any site. The result is cached; if none is found, null is
                // returned and the whole lookup runs again next time.
                if (m_globalCatalog == null)
                {
                    SchemaAttribute.AttributeType attribute = SchemaAttribute.AttributeType.IsGlobalCatalogReady;
                    string value = (string)RootDse.Properties[attribute];
                    bool isGC = false;
                    // bool.Parse ignores case, so "TRUE" parses; a missing value
                    // (ArgumentNullException) or other text (FormatException) is logged and
                    // treated as not a global catalog.
                    try
                    {
                        isGC = bool.Parse(value);
                    }
                    catch (ArgumentNullException ex)
                    {
                        Trace.Warning(string.Format(CultureInfo.CurrentCulture, "Failed checking whether the DC '{0}' is GC.", m_dc), ex);
                    }
                    catch (FormatException ex)
                    {
                        Trace.Warning(string.Format(CultureInfo.CurrentCulture, "Failed checking whether the DC '{0}' is GC.", m_dc), ex);
                    }
                    if (isGC)
                    {
                        m_globalCatalog = DomainController;
                    }
                    else
                    {
                        attribute = SchemaAttribute.AttributeType.DnsHostName;
                        if (m_globalCatalog == null)
                        {
                            foreach (DirectoryObject found in FindGlobalCatalogs(CurrentSite))
                            {
                                // found is an NTDS Settings object; its Parent is the server
                                // object carrying dNSHostName, and the loop stops at the first
                                // non-null name.
                                m_globalCatalog = (string)found.Parent.Properties[attribute];
                                if (m_globalCatalog != null)
                                    break;
                            }
                        }
                        if (m_globalCatalog == null)
                        {
                            // CurrentSite.Parent is the Sites container, so this second search
                            // covers every site in the forest.
                            foreach (DirectoryObject found in FindGlobalCatalogs(CurrentSite.Parent))
                            {
                                m_globalCatalog = (string)found.Parent.Properties[attribute];
                                if (m_globalCatalog != null)
                                    break;
                            }
                        }
                    }
                }
                return m_globalCatalog;
            }
            // Setting a name skips automatic selection; an empty string is accepted here but makes
            // Find throw, since Find requires a non-empty name.
            set
            {
                // The guard tests the incoming value.
                if (value == null)
                    throw new ArgumentNullException("DefaultGlobalCatalog");
                m_globalCatalog = value;
            }
        }

        /// <summary>
        /// Lists global catalogs from every site, searching below CurrentSite.Parent on first use.
        /// </summary>
        public ICollection<string> GlobalCatalogs
        {
            get
            {
                CheckDisposed();
                if (m_globalCatalogs == null)
                {
                    m_globalCatalogs = new GlobalCatalogServerCollection(this);
                }
                return m_globalCatalogs;
            }
        }
        /// <summary>
        /// Returns the controller's DNS host name, reading RootDSE on first use.
        /// </summary>
        public override string ServerHostName
        {
            get
            {
                CheckDisposed();
                return DomainController;
            }
        }

        #region DirectoryService
        /// <summary>
        /// Keys come from RootDSE namingContexts; each value is resolved by a crossRef search when
        /// requested.
        /// </summary>
        public override ICollection<NamingContext> NamingContexts
        {
            get
            {
                CheckDisposed();
                if(m_namingContexts == null)
                {
                    m_namingContexts = new NamingContextCollection(this);
                }
                return m_namingContexts;
            }
        }

        public override Schema Schema
        {
            get
            {
                CheckDisposed();
                if (m_schema == null)
                {
                    // Built once from dictionaries bound to this forest: ADClasses supplies
                    // classes and ADAttributes supplies attributes.
                    m_schema = Schema.CreateInstance(new ADClasses(this), new ADAttributes(this));
                }
                return m_schema;
            }
        }

        /// <summary>
        /// Builds the LDAP path on the domain controller and returns null instead of an object when
        /// IsExists reports it absent; a returned object belongs to the caller.
        /// </summary>
        public override DirectoryObject GetDirectoryObject(DistinguishedName dn)
        {
            CheckDisposed();
            string path = GetADsPath(dn.ToString());
            DirectoryObject dirObj = DirectoryObject.CreateInstance(this, path);
            if (dirObj.IsExists == false)
                return null;
            return dirObj;
        }

        public override DirectoryObject GetDirectoryObject(Guid guid)
        {
            CheckDisposed();
            // Format "D" gives 32 hex digits in hyphenated groups, and "<GUID=...>" is the Active
            // Directory binding syntax that finds an object by objectGUID wherever it sits.
            string guidString = guid.ToString("D", CultureInfo.InvariantCulture);
            string guidPath = string.Format(CultureInfo.InvariantCulture, "<GUID={0}>", guidString);
            DirectoryObject dirObj = DirectoryObject.CreateInstance(this, GetADsPath(guidPath));
            if (dirObj.IsExists == false)
                return null;
            return dirObj;
        }

        public override DirectoryObject GetDirectoryObject(CanonicalName canonicalName)
        {
            CheckDisposed();
            DistinguishedName dn = null;
            // A TranslationException is logged and becomes a null result; other exceptions
            // propagate to the caller.
            try
            {
                dn = canonicalName.GetDistinguishedName(this);
            }
            catch (CanonicalName.TranslationException ex)
            {
                Trace.Warning("Failed to translate the canonical name to DN: "
                    + canonicalName.ToString(), ex);
            }
            // Once the name is translated, lookup and the null-on-missing rule are those of the
            // DistinguishedName overload.
            if (dn != null)
                return GetDirectoryObject(dn);
            return null;
        }

        public override DirectoryObject GetDirectoryObject(Sid sid)
        {
            CheckDisposed();
            string sidString = sid.ToString();
            // Uses the "<SID=...>" binding syntax with the SID's string form, so the object is
            // found by objectSid; a missing object gives null.
            string sidPath = string.Format(CultureInfo.InvariantCulture, "<SID={0}>", sidString);
            DirectoryObject dirObj = DirectoryObject.CreateInstance(this, GetADsPath(sidPath));
            if (dirObj.IsExists == false)
                return null;
            return dirObj;
        }

        public override ICollection<DirectoryObject> Find(SearchFilter filter, params SchemaAttribute.AttributeType[] propertiesToLoad)
        {
            SearchResultCollection results = null;
            if ((DefaultGlobalCatalog == null) || (DefaultGlobalCatalog.Length <= 0))
                throw new Exception("NO GC");

            // Null credentials with Secure bind as the caller's own Windows account;
            // ReadonlyServer permits a read-only controller and Sealing encrypts the traffic.
            using (DirectoryEntry entry = new DirectoryEntry(
                string.Format("GC://{0}/", DefaultGlobalCatalog), null, null,
                AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Sealing))
            using (DirectorySearcher searcher = new DirectorySearcher(entry))
            {
                searcher.Filter = filter.ToString();
                // Each attribute enum is mapped to its LDAP name through HardcodedSchemaAttribute,
                // so only the listed attributes are requested; with none listed, DirectorySearcher
                // returns all attributes.
                foreach (SchemaAttribute.AttributeType attribute in propertiesToLoad)
                {
                    string propertyName = SchemaAttribute.HardcodedSchemaAttribute.Get(attribute).Name;
                    searcher.PropertiesToLoad.Add(propertyName);
                }
                results = searcher.FindAll();
            }
            return new FoundDirectoryObjects(this, results);
        }
        #endregion
        #region NamingContext colleciton
        /// <summary>
        /// Lazy collection of the forest's naming contexts, keyed by the DNs listed in RootDSE
        /// namingContexts.
        /// </summary>
        class NamingContextCollection : LateBindingCollection<string, NamingContext>
        {
            ADForest m_forest = null;
            string[] m_keys;

            public NamingContextCollection(ADForest forest)
            {
                m_forest = forest;
            }

            string[] Keys
            {
                get
                {
                    if (m_keys == null)
                    {
                        // The multi-valued namingContexts attribute arrives as object[]; each
                        // element is cast to string and the array is cached, so Count and
                        // enumeration read RootDSE only once.
                        m_keys = Array.ConvertAll<Object, string>(
                            (object[])m_forest.RootDse.Properties[SchemaAttribute.AttributeType.NamingContexts],
                            delegate(Object obj){
                                return (string)obj;
                            });
                    }
                    return m_keys;
                }
            }
            protected override IEnumerator GetKeysEnumerator()
            {
                return Keys.GetEnumerator();
            }

            /// <summary>
            /// Looks up the crossRef whose nCName is the key and uses the first hit. A crossRef
            /// that ADDomain.IsDomain accepts yields an ADDomain; any other yields a plain
            /// NamingContext. With no hit, value stays null, yet true is still returned.
            /// </summary>
            protected override bool GetReturnValue(string key, out NamingContext value)
            {
                SearchFilter filter = SearchFilter.And(
                        SearchFilter.IsSchemaClass(SchemaClass.ClassType.CrossRef),
                        SearchFilter.EqualityMatch(SchemaAttribute.AttributeType.NcName, key)
                        );
                ICollection<DirectoryObject> found = m_forest.ConfigurationContainer.Find(
                    SearchScope.Subtree, filter,
                    SchemaAttribute.AttributeType.DnsRoot,
                    SchemaAttribute.AttributeType.NcName,
                    SchemaAttribute.AttributeType.SystemFlags
                    );
                value = null;
                foreach (DirectoryObject crossRef in found)
                {
                    DirectoryObject o = m_forest.GetRootObjectFromCrossRef(crossRef);
                    value = (ADDomain.IsDomain(crossRef)) ?
                        (NamingContext)ADDomain.CreateInstance(m_forest, o) :
                        (NamingContext)NamingContext.CreateInstance(m_forest, o);
                    break;
                }
                return true;
            }

            /// <summary>
            /// Count reads the same cached key array that enumeration walks.
            /// </summary>
            public override int Count
            {
                get { return this.Keys.Length; }
            }
        }
        #endregion
        #region Domain collection
        /// <summary>
        /// Lazy collection of the forest's domains, keyed by crossRef objects whose systemFlags
        /// have bit 2 set, the flag that marks a crossRef as a domain naming context.
        /// </summary>
        class ADDomainCollection : LateBindingCollection<DirectoryObject, ADDomain>
        {
            ADForest m_forest = null;
            ICollection<DirectoryObject> m_crossRefs = null;

            public ADDomainCollection(ADForest forest)
            {
                m_forest = forest;
            }

            ICollection<DirectoryObject> Keys
            {
                get
                {
                    if (m_crossRefs == null)
                    {
                        SearchFilter filter = SearchFilter.And(
                            SearchFilter.IsSchemaClass(SchemaClass.ClassType.CrossRef),
                            SearchFilter.BitwiseAnd(SchemaAttribute.AttributeType.SystemFlags, 2u)
                            );
                        // Loads dnsRoot and nCName because GetReturnValue builds each domain's
                        // path from them; the result is cached for Count and later enumerations.
                        m_crossRefs = m_forest.ConfigurationContainer.Find(
                            SearchScope.Subtree, filter,
                            SchemaAttribute.AttributeType.DnsRoot,
                            SchemaAttribute.AttributeType.NcName);
                    }
                    return m_crossRefs;
                }
            }
            protected override IEnumerator GetKeysEnumerator()
            {
                return Keys.GetEnumerator();
            }

            /// <summary>
            /// Each call builds a new ADDomain rooted at the crossRef's naming-context head.
            /// </summary>
            protected override bool GetReturnValue(DirectoryObject key, out ADDomain value)
            {
                DirectoryObject obj = m_forest.GetRootObjectFromCrossRef(key);
                value = ADDomain.CreateInstance(m_forest, obj);
                return true;
            }

            public override int Count
            {
                get { return Keys.Count; }
            }
        }
        #endregion
        #region Forest Trust collection
        /// <summary>
        /// Lazy collection of forests trusted by this one, keyed by trustedDomain objects under the
        /// root domain whose trustAttributes carry the forest-transitive bit.
        /// </summary>
        class TrustedForestCollection : LateBindingCollection<DirectoryObject, ADForest>
        {
            ADForest m_forest = null;
            ICollection<DirectoryObject> m_trustedDomains = null;

            public TrustedForestCollection(ADForest forest)
            {
                m_forest = forest;
            }

            ICollection<DirectoryObject> Keys
            {
                get
                {
                    if (m_trustedDomains == null)
                    {
                        SearchFilter filter = SearchFilter.And(
                            SearchFilter.IsSchemaClass(SchemaClass.ClassType.TrustedDomain),
                            SearchFilter.BitwiseAnd(SchemaAttribute.AttributeType.TrustAttributes,
                                (uint)SchemaAttribute.TrustAttributes.Forest_Transitive)
                            );
                        // The search starts from the root domain's naming-context head and loads
                        // only trustPartner, the name that GetReturnValue connects to.
                        m_trustedDomains = m_forest.RootDomain.Root.Find(
                            SearchScope.Subtree, filter,
                            SchemaAttribute.AttributeType.TrustPartner);
                    }
                    return m_trustedDomains;
                }
            }
            protected override IEnumerator GetKeysEnumerator()
            {
                return Keys.GetEnumerator();
            }

            protected override bool GetReturnValue(DirectoryObject key, out ADForest value)
            {
                // Each value is a new ADForest connected through Connect to the trust partner
                // name, which opens that forest's RootDSE; it is a separate object from this
                // forest.
                string forestName = (string)key.Properties[SchemaAttribute.AttributeType.TrustPartner];
                value = ADForest.Connect(forestName);
                return true;
            }

            public override int Count
            {
                get { return Keys.Count; }
            }
        }
        #endregion
        #region GC collection
        /// <summary>
        /// Lazy collection of global catalog host names, keyed by NTDS Settings objects found below
        /// the Sites container.
        /// </summary>
        class GlobalCatalogServerCollection : LateBindingCollection<DirectoryObject, string>
        {
            ADForest m_forest = null;
            ICollection<DirectoryObject> m_gcs = null;
            public GlobalCatalogServerCollection(ADForest forest)
            {
                m_forest = forest;
            }
            ICollection<DirectoryObject> Keys
            {
                get
                {
                    if (m_gcs == null)
                    {
                         m_gcs = m_forest.FindGlobalCatalogs(m_forest.CurrentSite.Parent);
                    }
                    return m_gcs;
                }
            }
            protected override IEnumerator GetKeysEnumerator()
            {
                return Keys.GetEnumerator();
            }

            protected override bool GetReturnValue(DirectoryObject key, out string value)
            {
                // The host name comes from the parent server object and is null when that object
                // has no dNSHostName.
                value = (string)key.Parent.Properties[SchemaAttribute.AttributeType.DnsHostName];
                return true;
            }

            public override int Count
            {
                get { return Keys.Count; }
            }
        }
        #endregion
        #region ADClasses
        /// <summary>
        /// Read-only dictionary of schema classes for the forest's Schema. Enumeration tries every
        /// ClassType value and yields a pair only for those that GetSchmeaClass resolves to a
        /// non-null class.
        /// </summary>
        class ADClasses : IDictionary<SchemaClass.ClassType, SchemaClass>
        {
            ADForest m_forest = null;
            System.Collections.Generic.Dictionary<SchemaClass.ClassType, SchemaClass> m_cachedSchemaClasses
                = new System.Collections.Generic.Dictionary<SchemaClass.ClassType, SchemaClass>();

            public ADClasses(ADForest forest)
            {
                m_forest = forest;
            }

            /// <summary>
            /// Returns the class held in m_cachedSchemaClasses for the type, or null when the type
            /// is not cached.
            /// </summary>
            SchemaClass GetSchmeaClass(SchemaClass.ClassType classType)
            {
                SchemaClass schemaClass;
                if (m_cachedSchemaClasses.TryGetValue(classType, out schemaClass))
                {
                    SearchFilter filter = SearchFilter.And();
                    int found = m_forest.SchemaContainer.Find(SearchScope.OneLevel, filter).Count;
                }
                return schemaClass;
            }

            #region IDictionary<SchemaClass.ClassType,SchemaClass> メンバ
            public void Add(SchemaClass.ClassType key, SchemaClass value)
            {
                throw new NotImplementedException(Zalmevik.DirectControl.Util.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
            }

            public bool ContainsKey(SchemaClass.ClassType key)
            {
                SchemaClass value;
                return (TryGetValue(key, out value));
            }

            public ICollection<SchemaClass.ClassType> Keys
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public bool Remove(SchemaClass.ClassType key)
            {
                throw new NotImplementedException(Zalmevik.DirectControl.Util.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
            }

            public bool TryGetValue(SchemaClass.ClassType key, out SchemaClass value)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public ICollection<SchemaClass> Values
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public SchemaClass this[SchemaClass.ClassType key]
            {
                get
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                set
                {
                    throw new NotImplementedException(Zalmevik.DirectControl.Util.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
                }
            }
            #endregion
            #region ICollection<KeyValuePair<ClassType,SchemaClass>> メンバ
            public void Add(KeyValuePair<SchemaClass.ClassType, SchemaClass> item)
            {
                throw new NotImplementedException(Zalmevik.DirectControl.Util.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
            }

            public void Clear()
            {
                throw new NotImplementedException(Zalmevik.DirectControl.Util.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
            }

            public bool Contains(KeyValuePair<SchemaClass.ClassType, SchemaClass> item)
            {
                return (this[item.Key] == item.Value);
            }

            /// <summary>
            /// Writes pairs in enumeration order from arrayIndex onward; an array too short for
            /// them throws IndexOutOfRangeException partway through, leaving the earlier slots
            /// written.
            /// </summary>
            public void CopyTo(KeyValuePair<SchemaClass.ClassType, SchemaClass>[] array, int arrayIndex)
            {
                foreach (KeyValuePair<SchemaClass.ClassType, SchemaClass> value in this)
                    array[arrayIndex++] = value;
            }

            public int Count
            {
                get { return Keys.Count; }
            }

            /// <summary>
            /// The mutating members throw instead of changing anything.
            /// </summary>
            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(KeyValuePair<SchemaClass.ClassType, SchemaClass> item)
            {
                throw new NotImplementedException(Zalmevik.DirectControl.Util.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
            }
            #endregion
            #region IEnumerable<KeyValuePair<ClassType,SchemaClass>> メンバ

            public IEnumerator<KeyValuePair<SchemaClass.ClassType, SchemaClass>> GetEnumerator()
            {
                return new Enumerator(this);
            }

            #endregion
            #region IEnumerable メンバ

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
            /// <summary>
            /// Walks the ClassType enum values in the order Enum.GetValues returns them and asks
            /// the owning ADClasses for each class.
            /// </summary>
            private class Enumerator : IEnumerator<KeyValuePair<SchemaClass.ClassType, SchemaClass>>
            {
                ADClasses m_classes = null;
                IEnumerator m_enumerator = null;
                KeyValuePair<SchemaClass.ClassType, SchemaClass> m_current;
                bool m_hasDisposed = false;

                public Enumerator(ADClasses classes)
                {
                    m_classes = classes;
                    SchemaClass.ClassType[] list = ((SchemaClass.ClassType[])Enum.GetValues(typeof(SchemaClass.ClassType)));
                    m_enumerator = list.GetEnumerator();
                }

                /// <summary>
                /// After disposal, Current, MoveNext and Reset throw ObjectDisposedException; the
                /// inner array enumerator is disposed only when it implements IDisposable.
                /// </summary>
                protected virtual void Dispose(bool isDisposing)
                {
                    if (!m_hasDisposed)
                    {
                        if (isDisposing)
                        {
                            if ((m_enumerator != null) && (m_enumerator is IDisposable))
                                ((IDisposable)m_enumerator).Dispose();
                        }
                    }
                    m_hasDisposed = true;
                }

                ~Enumerator()
                {
                    Dispose(false);
                }

                public void Dispose()
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }

                protected void CheckDisposed()
                {
                    if (m_hasDisposed)
                        throw new ObjectDisposedException(this.ToString());
                }

                #region IEnumerator<KeyValuePair<ClassType,SchemaClass>> メンバ

                public KeyValuePair<SchemaClass.ClassType, SchemaClass> Current
                {
                    get
                    {
                        CheckDisposed();
                        return m_current;
                    }
                }

                #endregion

                #region IEnumerator メンバ

                object System.Collections.IEnumerator.Current
                {
                    get { return this.Current; }
                }

                /// <summary>
                /// Skips enum values whose class is null. With types A, B and C where only B
                /// resolves, the first call sets Current to B and returns true, and the second
                /// returns false. After false, Current still holds the last pair.
                /// </summary>
                public bool MoveNext()
                {
                    CheckDisposed();
                    bool result;
                    do{
                        result = m_enumerator.MoveNext();
                        if (result == false)
                            break;

                        SchemaClass.ClassType key = (SchemaClass.ClassType)m_enumerator.Current;
                        SchemaClass value = m_classes.GetSchmeaClass(key);
                        result = (value != null);
                        if(result)
                            m_current = new KeyValuePair<SchemaClass.ClassType,SchemaClass>(key, value);
                    }while(result == false);
                    return result;
                }

                /// <summary>
                /// Rewinds to before the first enum value without clearing Current.
                /// </summary>
                public void Reset()
                {
                    CheckDisposed();
                    m_enumerator.Reset();
                }

                #endregion
            }
        }
        #endregion
        #region ADAttribute
        class ADAttributes : IDictionary<SchemaAttribute.AttributeType, SchemaAttribute>
        {
            ADForest m_forest = null;

            public ADAttributes(ADForest forest)
            {
                m_forest = forest;
            }

            #region IDictionary<AttributeType,SchemaAttribute> メンバ
            public void Add(SchemaAttribute.AttributeType key, SchemaAttribute value)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public bool ContainsKey(SchemaAttribute.AttributeType key)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public ICollection<SchemaAttribute.AttributeType> Keys
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public bool Remove(SchemaAttribute.AttributeType key)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public bool TryGetValue(SchemaAttribute.AttributeType key, out SchemaAttribute value)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public ICollection<SchemaAttribute> Values
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public SchemaAttribute this[SchemaAttribute.AttributeType key]
            {
                get
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                set
                {
                    throw new Exception("The method or operation is not implemented.");
                }
            }
            #endregion
            #region ICollection<KeyValuePair<AttributeType,SchemaAttribute>> メンバ
            public void Add(KeyValuePair<SchemaAttribute.AttributeType, SchemaAttribute> item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Clear()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public bool Contains(KeyValuePair<SchemaAttribute.AttributeType, SchemaAttribute> item)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void CopyTo(KeyValuePair<SchemaAttribute.AttributeType, SchemaAttribute>[] array, int arrayIndex)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public int Count
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public bool IsReadOnly
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public bool Remove(KeyValuePair<SchemaAttribute.AttributeType, SchemaAttribute> item)
            {
                throw new Exception("The method or operation is not implemented.");
            }
            #endregion
            #region IEnumerable<KeyValuePair<AttributeType,SchemaAttribute>> メンバ

            public IEnumerator<KeyValuePair<SchemaAttribute.AttributeType, SchemaAttribute>> GetEnumerator()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            #endregion
            #region IEnumerable メンバ

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            #endregion
        }
        #endregion
        #region FunctionalityLevel
        /// <summary>
        /// Values 0 to 2 match the forestFunctionality strings that Functionality recognises;
        /// Unknown is -1, outside those values, and marks an unread or unrecognised level.
        /// </summary>
        public enum FunctionalityLevel
        {
            Windows2000MixedMode = 0,
            Windows2003InterimMode = 1,
            Windows2003Mode = 2,
            Unknown = -1,
        }
        #endregion
    }
}
