using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// A domain naming context: its DNS and NetBIOS names, its SID, a domain controller to
    /// reach it and its well-known containers.
    /// </summary>
    [Serializable]
    public partial class ADDomain : NamingContext
    {
        // crossRef systemFlags bit of a domain partition (FLAG_CR_NTDS_DOMAIN).
        private const int FLAG_CR_NTDS_DOMAIN = 0x2;

        private string m_netBiosName;
        private string m_defaultDomainController;

        protected ADDomain(DirectoryService ds, string ncName, string dnsName, string trustParentDN, string netBiosName, string domainController)
            : base(ds, ncName, dnsName, trustParentDN)
        {
            m_netBiosName = netBiosName;
            m_defaultDomainController = domainController;
        }

        protected ADDomain(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_netBiosName = info.GetString("ADDomain::m_netBiosName");
            m_defaultDomainController = info.GetString("ADDomain::m_defaultDomainController");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ADDomain::m_netBiosName", m_netBiosName);
            info.AddValue("ADDomain::m_defaultDomainController", m_defaultDomainController);
        }

        /// <summary>
        /// True when the crossRef object describes a domain partition.
        /// </summary>
        public static bool IsDomain(DirectoryObject crossRef)
        {
            object flags = crossRef.Properties[AttributeType.SystemFlags].Value;
            return flags != null && (Convert.ToInt32(flags) & FLAG_CR_NTDS_DOMAIN) != 0;
        }

        internal static ADDomain CreateInstance(DirectoryService ds, DirectoryObject crossRef)
        {
            return new ADDomain(ds,
                (string)crossRef.Properties[AttributeType.NCName],
                (string)crossRef.Properties[AttributeType.DnsRoot],
                (string)crossRef.Properties[AttributeType.TrustParent],
                (string)crossRef.Properties[AttributeType.NetBiosName],
                null);
        }

        public static ADDomain CreateInstance(DirectoryService ds, string ncName, string dnsName)
        {
            return new ADDomain(ds, ncName, dnsName, null, null, null);
        }

        public static ADDomain CreateInstance(DirectoryService ds, string ncName, string dnsName, string domainController)
        {
            return new ADDomain(ds, ncName, dnsName, null, null, domainController);
        }

        /// <summary>
        /// DNS name of the domain.
        /// </summary>
        public string DnsName
        {
            get { return DnsRoot; }
        }

        public string Name
        {
            get { return DnsRoot; }
        }

        /// <summary>
        /// NetBIOS name; when the crossRef did not give it, the first DNS label in capitals.
        /// </summary>
        public string NetBiosName
        {
            get
            {
                if (string.IsNullOrEmpty(m_netBiosName) && !string.IsNullOrEmpty(DnsRoot))
                {
                    m_netBiosName = DnsRoot.Split('.')[0].ToUpperInvariant();
                }
                return m_netBiosName;
            }
        }

        public SecurityIdentifier DomainSid
        {
            get
            {
                DirectoryObject root = DirectoryObject;
                byte[] sid = root == null ? null : (byte[])root.Properties[AttributeType.ObjectSid].Value;
                return sid == null ? null : new SecurityIdentifier(sid, 0);
            }
        }

        /// <summary>
        /// The domain's functional level (msDS-Behavior-Version of its root); -1 where the root
        /// does not say.
        /// </summary>
        public DomainFunctionality Functionality
        {
            get
            {
                DirectoryObject root = DirectoryObject;
                object version = root == null ? null : root.Properties[AttributeType.MSDSBehaviorVersion].Value;
                return version == null ? (DomainFunctionality)(-1) : (DomainFunctionality)Convert.ToInt32(version);
            }
        }

        /// <summary>
        /// A domain controller of this domain: the one given, else the domain's DNS name (the
        /// locator picks a controller).
        /// </summary>
        public string DefaultDomainController
        {
            get { return string.IsNullOrEmpty(m_defaultDomainController) ? DnsRoot : m_defaultDomainController; }
        }

        /// <summary>
        /// DNS host names of the domain's controllers (computer accounts marked as server trust
        /// accounts); the given controller comes first.
        /// </summary>
        public ICollection<string> DomainControllers
        {
            get
            {
                List<string> dcs = new List<string>();
                if (!string.IsNullOrEmpty(m_defaultDomainController))
                {
                    dcs.Add(m_defaultDomainController);
                }
                DirectoryObject root = DirectoryObject;
                if (root != null)
                {
                    // UF_SERVER_TRUST_ACCOUNT
                    foreach (DirectoryObject dc in root.Find(SearchScope.Subtree,
                        SearchFilter.And(SearchFilter.IsClass(ClassType.Computer), SearchFilter.BitwiseAnd(AttributeType.UserAccountControl, 0x2000)),
                        AttributeType.DnsHostName))
                    {
                        string host = (string)dc.Properties[AttributeType.DnsHostName];
                        if (!string.IsNullOrEmpty(host) && !dcs.Exists(d => string.Equals(d, host, StringComparison.OrdinalIgnoreCase)))
                        {
                            dcs.Add(host);
                        }
                    }
                }
                return dcs;
            }
        }

        /// <summary>
        /// CN=System under the domain root.
        /// </summary>
        public DirectoryObject SystemContainer
        {
            get { return DirectoryService.GetDirectoryObject(DistinguishedName.Get("CN=System," + NCName)); }
        }

        /// <summary>
        /// The trusts this domain has, from the domain controller.
        /// </summary>
        public ICollection<ADTrustRelation> TrustRelations
        {
            get
            {
                List<ADTrustRelation> trusts = new List<ADTrustRelation>();
                System.DirectoryServices.ActiveDirectory.DirectoryContext context = DirectoryService.UserName == null
                    ? new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, DnsRoot)
                    : new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, DnsRoot, DirectoryService.UserName, DirectoryService.Password);
                using (System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context))
                {
                    foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation trust in domain.GetAllTrustRelationships())
                    {
                        trusts.Add(new ADTrustRelation(trust, this));
                    }
                }
                return trusts;
            }
        }
    }
}
