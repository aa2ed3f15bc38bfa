/*
 * Wraps a domain trust and resolves its endpoints lazily, caching each result in a field. The
 * source side comes from the domain passed in and its forest. The target domain is first looked up
 * in the source forest's domain map; otherwise it is created in a forest that GetTargetForest
 * builds from stored configuration, or from the target name and default credentials. The target
 * SID is read from the trustedDomain object in the source domain's System container, falling back
 * to the target domain's own objectSid. Kerberos trusts resolve no target domain or SID and return
 * null for both.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Represents a trust relationship for a forest in Active Directory Domain Services.
    /// </summary>
    public class ADTrustRelation
    {
        /// <summary>
        /// Forest of the source domain; null when the domain's directory service is not an
        /// ADForest. The forest subclass sets this field directly.
        /// </summary>
        protected ADForest m_sourceForest;
        private ADDomain m_source;
        private ADDomain m_target;
        private System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation m_trust;
        private SecurityIdentifier m_sourceSid;
        private SecurityIdentifier m_targetSid;

        internal ADTrustRelation(System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation trust, ADDomain domain)
        {
            m_source = domain;
            m_sourceForest = (domain.DirectoryService as ADForest);
            m_trust = trust;

        }
        /// <summary>
        /// Gets the target domain name for a trust relationship
        /// </summary>
        public string TargetName { get { return m_trust.TargetName; } }

        /// <summary>
        /// Gets the source domain for a trust relationship
        /// </summary>
        public string SourceName { get { return m_trust.SourceName; } }

        /// <summary>
        /// Gets the source domain for a trust relationship
        /// </summary>
        public ADDomain SourceDomain
        {
            get
            {
                // The constructor normally fills m_source, so this lookup by source name runs only
                // when that domain was null.
                if (m_source == null)
                    m_source = m_sourceForest.Domains[m_trust.SourceName];
                return m_source;
            }
        }

        /// <summary>
        /// Gets the source domain sid for a trust relationship
        /// </summary>
        public SecurityIdentifier SourceSid
        {
            get
            {
                // Reads objectSid from the source domain's directory object once and caches it.
                if (m_sourceSid == null)
                    m_sourceSid = ((SecurityIdentifier)SourceDomain.DirectoryObject.Properties[AttributeType.ObjectSid]);
                return m_sourceSid;
            }
        }

        /// <summary>
        /// Gets the target domain sid for a trust relationship
        /// </summary>
        public SecurityIdentifier TargetSid
        {
            get
            {
                // First tries the trustedDomain object stored in the source domain whose
                // trustPartner equals the target name; only the first match is used.
                if (m_targetSid == null && m_trust.TrustType != System.DirectoryServices.ActiveDirectory.TrustType.Kerberos)
                {
                    SearchFilter filter = SearchFilter.And(
                        SearchFilter.IsClass(ClassType.TrustedDomain),
                        SearchFilter.EqualityMatch(AttributeType.TrustPartner, m_trust.TargetName));
                    using (IDirectoryObjectCollection dos = SourceDomain.SystemContainer.Find(SearchScope.OneLevel, filter, AttributeType.SecurityIdentifier))
                    {
                        using (DirectoryObject trusted = dos.FirstOne())
                        {
                            // A missing object leaves the SID null, so the fallback below runs.
                            if (trusted != null && trusted.IsExists)
                                m_targetSid = (SecurityIdentifier)trusted.Properties[AttributeType.SecurityIdentifier];
                        }
                    }
                }
                // Falls back to the target domain's objectSid, read through TargetDomain. A null
                // result is not cached, so both steps repeat on the next read.
                if (m_targetSid == null && m_trust.TrustType != System.DirectoryServices.ActiveDirectory.TrustType.Kerberos)
                {
                    m_targetSid = ((SecurityIdentifier)TargetDomain.DirectoryObject.Properties[AttributeType.ObjectSid]);
                }
                return m_targetSid;
            }
        }

        /// <summary>
        /// Gets the target domain for a trust relationship
        /// </summary>
        public ADDomain TargetDomain
        {
            get
            {
                string targetName = m_trust.TargetName;
                // A target inside the source forest is taken from that forest's domain map,
                // reusing its ADDomain.
                if (m_target == null && m_trust.TrustType != System.DirectoryServices.ActiveDirectory.TrustType.Kerberos && (m_source.DirectoryService as ADForest).DomainNameMap.ContainsKey(targetName))
                    m_target = m_sourceForest.DomainNameMap[targetName];

                // Otherwise builds a domain object in the target forest; for example,
                // child.corp.local gets the NC name DC=child,DC=corp,DC=local.
                if (m_target == null && m_trust.TrustType != System.DirectoryServices.ActiveDirectory.TrustType.Kerberos)
                {
                    ADForest tf = GetTargetForest(targetName);
                    string ncName = "DC=" + targetName.Replace(".", ",DC=");
                    m_target = ADDomain.CreateInstance(tf, ncName, targetName);
                }
                return m_target;
            }
        }

        protected ADForest GetTargetForest(string domain)
        {
            // Looks up stored configuration by the domain's naming-context DN; if none exists,
            // builds one that uses the domain name as its server.
            ADForest.ConfigurationImpl config = m_sourceForest.Configuration;
            string ncName = "DC=" + domain.Replace(".", ",DC=");
            ADForest.ADConfigurationData data = config[ncName];
            if (data == null)
            {
                data = new ADForest.ADConfigurationData();
                data.Server = domain;
                data.NCName = ncName;
                // Default credentials are copied only when a default username is set; otherwise
                // the new entry has no username or password.
                if (!String.IsNullOrEmpty(config.DefaultConnection.Username))
                {
                    data.Username = config.DefaultConnection.GetDomainCredential();
                    data.Password = config.DefaultConnection.Password;
                }
            }

            // The new configuration shares the source configuration's cache.
            return ADForest.CreateInstance(
                new ADForest.ConfigurationImpl(data, config.Cache));
        }

        /// <summary>
        /// Gets the forest trust relationship type
        /// </summary>
        public System.DirectoryServices.ActiveDirectory.TrustType TrustType
        {
            get { return m_trust.TrustType; }
        }

        /// <summary>
        /// Specifies what domains in a forest trust relationship can be used for 
        /// user authentication.
        /// </summary>
        public System.DirectoryServices.ActiveDirectory.TrustDirection Direction
        {
            get { return m_trust.TrustDirection; }
        }

        /// <summary>
        /// Indicates whether or not the Trust relationship is transitive (eg, whether trust inference is allowed).
        /// </summary>
        public bool IsTransitive
        {
            get { return IsTrustTransitive(m_trust.TrustType); }
        }

        /// <summary>
        /// Only CrossLink, Forest, Kerberos, ParentChild and TreeRoot count as transitive;
        /// External, Unknown and any other value do not.
        /// </summary>
        private static bool IsTrustTransitive(System.DirectoryServices.ActiveDirectory.TrustType trust)
        {
            bool transitive = false;
            switch (trust)
            {
                case System.DirectoryServices.ActiveDirectory.TrustType.CrossLink:
                    transitive = true;
                    break;
                case System.DirectoryServices.ActiveDirectory.TrustType.External:
                    transitive = false;
                    break;
                case System.DirectoryServices.ActiveDirectory.TrustType.Forest:
                    transitive = true;
                    break;
                case System.DirectoryServices.ActiveDirectory.TrustType.Kerberos:
                    transitive = true;
                    break;
                case System.DirectoryServices.ActiveDirectory.TrustType.ParentChild:
                    transitive = true;
                    break;
                case System.DirectoryServices.ActiveDirectory.TrustType.TreeRoot:
                    transitive = true;
                    break;
                case System.DirectoryServices.ActiveDirectory.TrustType.Unknown:
                    transitive = false;
                    break;
                default:
                    transitive = false;
                    break;
            }
            return transitive;
        }
    }
}
