using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Zalmevik.Garratia.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// An Active Directory forest reached through one server (none: the machine's own domain).
    /// Its domains are the domain naming contexts, less the ignored domains and, when any are
    /// set, only the allowed ones.
    /// </summary>
    [Serializable]
    public class ADForest : DirectoryService
    {
        /// <summary>
        /// Where and as whom to connect to one naming context.
        /// </summary>
        [Serializable]
        public class ADConfigurationData
        {
            public string Server { get; set; }
            public string NCName { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }

            /// <summary>
            /// The user name as DOMAIN\user; a name that already holds a domain is kept.
            /// </summary>
            public string GetDomainCredential()
            {
                if (string.IsNullOrEmpty(Username) || Username.Contains("\\") || Username.Contains("@") || string.IsNullOrEmpty(NCName))
                {
                    return Username;
                }
                return DistinguishedName.Get(NCName).Domain + "\\" + Username;
            }
        }

        /// <summary>
        /// The connection the forest was made with, and the connections known for other naming
        /// contexts (shared between forests made from one another).
        /// </summary>
        [Serializable]
        public class ConfigurationImpl
        {
            private readonly ADConfigurationData m_default;
            private readonly Dictionary<string, ADConfigurationData> m_cache;

            public ConfigurationImpl(ADConfigurationData defaultConnection, Dictionary<string, ADConfigurationData> cache)
            {
                m_default = defaultConnection;
                m_cache = cache ?? new Dictionary<string, ADConfigurationData>(StringComparer.OrdinalIgnoreCase);
                if (!string.IsNullOrEmpty(defaultConnection.NCName))
                {
                    m_cache[defaultConnection.NCName] = defaultConnection;
                }
            }

            public ADConfigurationData DefaultConnection
            {
                get { return m_default; }
            }

            public Dictionary<string, ADConfigurationData> Cache
            {
                get { return m_cache; }
            }

            public ADConfigurationData this[string ncName]
            {
                get
                {
                    ADConfigurationData data;
                    return m_cache.TryGetValue(ncName, out data) ? data : null;
                }
            }
        }

        /// <summary>
        /// The forest's domains, also looked up by DNS or NetBIOS name.
        /// </summary>
        public class ADDomainCollection : ReadOnlyCollection<ADDomain>
        {
            internal ADDomainCollection(IList<ADDomain> domains)
                : base(domains)
            {
            }

            public ADDomain this[string name]
            {
                get
                {
                    foreach (ADDomain domain in this)
                    {
                        if (string.Equals(domain.DnsName, name, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(domain.NetBiosName, name, StringComparison.OrdinalIgnoreCase))
                        {
                            return domain;
                        }
                    }
                    throw new KeyNotFoundException(SafeFormat.Format("Domain '{0}' is not in the forest", name));
                }
            }
        }

        /// <summary>
        /// DNS names of domains left out of every forest.
        /// </summary>
        public static string[] IgnoredDomains { get; set; }

        /// <summary>
        /// When not empty, the only DNS names of domains a forest shows.
        /// </summary>
        public static string[] AllowedDomains { get; set; }

        public static int LdapPageSize
        {
            get { return DirectoryObject.LdapPageSize; }
            set { DirectoryObject.LdapPageSize = value; }
        }

        private readonly ConfigurationImpl m_configuration;
        [NonSerialized]
        private ADDomainCollection m_domains;

        protected ADForest(ConfigurationImpl configuration)
            : base(configuration.DefaultConnection.Server, configuration.DefaultConnection.GetDomainCredential(), configuration.DefaultConnection.Password)
        {
            m_configuration = configuration;
        }

        protected ADForest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_configuration = (ConfigurationImpl)info.GetValue("ADForest::m_configuration", typeof(ConfigurationImpl));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ADForest::m_configuration", m_configuration, typeof(ConfigurationImpl));
        }

        /// <summary>
        /// The forest of the machine's own domain, with the caller's credentials.
        /// </summary>
        public static ADForest CreateInstance()
        {
            return CreateInstance((string)null);
        }

        /// <summary>
        /// The forest of the given server or domain name, with the caller's credentials.
        /// </summary>
        public static ADForest CreateInstance(string server)
        {
            ADConfigurationData data = new ADConfigurationData();
            data.Server = server;
            return CreateInstance(new ConfigurationImpl(data, null));
        }

        public static ADForest CreateInstance(ConfigurationImpl configuration)
        {
            return new ADForest(configuration);
        }

        /// <summary>
        /// True when this machine belongs to a domain.
        /// </summary>
        public static bool IsJoined()
        {
            try
            {
                using (System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain())
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                return false;
            }
        }

        public ConfigurationImpl Configuration
        {
            get { return m_configuration; }
        }

        /// <summary>
        /// The new credentials also become the forest's default connection, so forests made from
        /// its Configuration use them.
        /// </summary>
        public override void Connect(string userName, string password)
        {
            m_configuration.DefaultConnection.Username = userName;
            m_configuration.DefaultConnection.Password = password;
            m_domains = null;
            base.Connect(m_configuration.DefaultConnection.GetDomainCredential(), password);
        }

        private static bool IsShown(string dnsName)
        {
            if (IgnoredDomains != null && Array.Exists(IgnoredDomains, d => string.Equals(d, dnsName, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            return AllowedDomains == null || AllowedDomains.Length == 0 ||
                Array.Exists(AllowedDomains, d => string.Equals(d, dnsName, StringComparison.OrdinalIgnoreCase));
        }

        public ADDomainCollection Domains
        {
            get
            {
                if (m_domains == null)
                {
                    List<ADDomain> domains = new List<ADDomain>();
                    foreach (NamingContext nc in NamingContexts)
                    {
                        ADDomain domain = nc as ADDomain;
                        if (domain != null && IsShown(domain.DnsName))
                        {
                            domains.Add(domain);
                        }
                    }
                    m_domains = new ADDomainCollection(domains);
                }
                return m_domains;
            }
        }

        /// <summary>
        /// The domains by DNS name and by NetBIOS name.
        /// </summary>
        internal IDictionary<string, ADDomain> DomainNameMap
        {
            get
            {
                Dictionary<string, ADDomain> map = new Dictionary<string, ADDomain>(StringComparer.OrdinalIgnoreCase);
                foreach (ADDomain domain in Domains)
                {
                    map[domain.DnsName] = domain;
                    if (!string.IsNullOrEmpty(domain.NetBiosName))
                    {
                        map[domain.NetBiosName] = domain;
                    }
                }
                return map;
            }
        }

        /// <summary>
        /// The domain of the server this forest is bound to.
        /// </summary>
        public ADDomain ConnectedDomain
        {
            get { return ((DomainController)BoundServer).Domain; }
        }

        public ADDomain RootDomain
        {
            get
            {
                string rootNC = (string)RootDse.Properties[AttributeType.RootDomainNamingContext];
                foreach (NamingContext nc in NamingContexts)
                {
                    if (nc is ADDomain && string.Equals(nc.NCName, rootNC, StringComparison.OrdinalIgnoreCase))
                    {
                        return (ADDomain)nc;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// DNS name of the forest (its root domain).
        /// </summary>
        public string Name
        {
            get { return RootDomain.DnsName; }
        }

        private System.DirectoryServices.ActiveDirectory.DirectoryContext ForestContext
        {
            get
            {
                return UserName == null
                    ? new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest, Name)
                    : new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest, Name, UserName, Password);
            }
        }

        /// <summary>
        /// The trusts of this forest with other forests.
        /// </summary>
        public ICollection<ADForestTrustRelation> TrustRelations
        {
            get
            {
                List<ADForestTrustRelation> trusts = new List<ADForestTrustRelation>();
                using (System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetForest(ForestContext))
                {
                    foreach (System.DirectoryServices.ActiveDirectory.ForestTrustRelationshipInformation trust in forest.GetAllTrustRelationships())
                    {
                        trusts.Add(new ADForestTrustRelation(trust, this));
                    }
                }
                return trusts;
            }
        }

        private string m_defaultGlobalCatalog;

        /// <summary>
        /// The domain controller this forest connection is bound to.
        /// </summary>
        public Server DomainController
        {
            get { return BoundServer; }
        }

        /// <summary>
        /// A global catalog server of the forest: the one set, else one chosen by the locator.
        /// </summary>
        public string DefaultGlobalCatalog
        {
            set
            {
                m_defaultGlobalCatalog = value;
            }
            get
            {
                if (!string.IsNullOrEmpty(m_defaultGlobalCatalog))
                    return m_defaultGlobalCatalog;
                using (System.DirectoryServices.ActiveDirectory.GlobalCatalog gc = System.DirectoryServices.ActiveDirectory.GlobalCatalog.FindOne(ForestContext))
                {
                    return gc.Name;
                }
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            m_domains = null;
            base.Dispose(isDisposing);
        }
    }
}
