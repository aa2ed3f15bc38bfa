/*
 * Wraps a forest trust and lazily resolves its target forest and the trusted domains it lists. The
 * trusted-domain list is turned once, under a lock, into two maps: one keyed by DNS name ignoring
 * case, one keyed by domain SID. Both point at the same ADDomain objects, created in the target
 * forest. Domains exposes the name map through a view that reads it only on lookup or enumeration.
 * For Kerberos trusts no target forest is resolved and both maps stay empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;


namespace Zalmevik.Garratia.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Represents a trust relationship for a forest in Active Directory Domain Services.
    /// </summary>
    public sealed class ADForestTrustRelation : ADTrustRelation
    {
        /// <summary>
        /// Cached target forest; it stays null for Kerberos trusts.
        /// </summary>
        ADForest m_target;
        private System.DirectoryServices.ActiveDirectory.ForestTrustRelationshipInformation m_trust;
        /// <summary>
        /// InitMap writes both maps, and readers use them without a lock once they are set;
        /// volatile lets the outer null checks see the published dictionaries.
        /// </summary>
        private volatile Dictionary<string, ADDomain> m_mapName;
        private volatile Dictionary<System.Security.Principal.SecurityIdentifier, ADDomain> m_mapSid;

        /// <summary>
        /// Passes the forest's connected domain to the base, then replaces the source forest that
        /// the base derived from that domain with the given forest.
        /// </summary>
        internal ADForestTrustRelation(System.DirectoryServices.ActiveDirectory.ForestTrustRelationshipInformation trust, ADForest forest) : base(trust, forest.ConnectedDomain)
        {
            m_trust = trust;
            m_sourceForest = forest;
        }


        private ADDomain SourceDomain
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the administrative forest for the forest trust or one-way trust.
        /// </summary>
        public ADForest SourceForest
        {
            get
            {
                return m_sourceForest;
            }
        }

        private ADDomain TargetDomain
        {
            get { return null; }
        }


        /// <summary>
        /// Gets the target forest for the forest trust or one-way trust.
        /// </summary>
        public ADForest TargetForest
        {
            get
            {
                // Built on first read through the base GetTargetForest, using the trust's target
                // name as the domain.
                if (m_target == null && m_trust.TrustType != System.DirectoryServices.ActiveDirectory.TrustType.Kerberos)
                    m_target = GetTargetForest(m_trust.TargetName);
                return m_target;
            }
        }

        internal IDictionary<string, ADDomain> DomainNameMap
        {
            get
            {
                if (m_mapName == null)
                {
                    // The null check is repeated inside the lock, so only one thread builds the maps.
                    lock (this)
                    {
                        if (m_mapName == null)
                            InitMap();
                    }
                }
                return m_mapName;
            }
        }

        internal IDictionary<System.Security.Principal.SecurityIdentifier, ADDomain> DomainSidMap
        {
            get
            {
                // Either getter fills both maps, because InitMap builds them together; both
                // getters lock on this instance.
                if (m_mapSid == null)
                {
                    lock (this)
                    {
                        if (m_mapSid == null)
                            InitMap();
                    }
                }
                return m_mapSid;
            }
        }

        /// <summary>
        /// Fills both maps in locals and assigns the fields only at the end, so a reader never sees
        /// a map that a running build is still filling.
        /// </summary>
        private void InitMap()
        {
            Dictionary<string, ADDomain> nameMap = new Dictionary<string, ADDomain>(
                StringComparer.OrdinalIgnoreCase);
            Dictionary<SecurityIdentifier, ADDomain> sidMap = new Dictionary<SecurityIdentifier, ADDomain>();
            // Kerberos trusts skip the loop and get two empty maps.
            if (m_trust.TrustType != System.DirectoryServices.ActiveDirectory.TrustType.Kerberos)
            {
                try
                {
                    foreach (System.DirectoryServices.ActiveDirectory.ForestTrustDomainInformation d in m_trust.TrustedDomainInformation)
                    {
                        // Turns the DNS name into a naming-context DN; for example,
                        // corp.example.com becomes DC=corp,DC=example,DC=com.
                        string ncName = "DC=" + d.DnsName.Replace(".", ",DC=");
                        ADDomain domain = ADDomain.CreateInstance(TargetForest, ncName, d.DnsName);
                        Log.Verbose("Trusted domain name: {0} status: {1}", String.IsNullOrEmpty(d.DnsName) ? null : d.DnsName, d.Status);
                        // Add throws on a repeated name or SID; that failure, like any other,
                        // drops into the catch.
                        nameMap.Add(d.DnsName, domain);
                        sidMap.Add(new SecurityIdentifier(d.DomainSid), domain);

                    }
                }

                catch (Exception ex)
                {
                    // The loop stops at the first failure, but the maps built so far are still
                    // stored below. InitMap is then not run again, and the later domains stay
                    // missing. The name map can hold one entry more than the SID map.
                    Log.Error("Failed to initialize Domain Sid map and Domain Name map for one of the trust relationships. Source domain : {0} Target domain : {1}. {2}", m_trust.SourceName, m_trust.TargetName, ex.Message);
                }
            }

            m_mapSid = sidMap;
            m_mapName = nameMap;
        }

        /// <summary>
        /// Returns a new view on each call; the maps are built only when one of its overrides first
        /// reads DomainNameMap.
        /// </summary>
        public IDictionary<string, ADDomain> Domains { get { return new ADForestTrustDomainMap(this); } }

        private class ADForestTrustDomainMap : LateBindingDictionary<string, ADDomain>
        {
            private ADForestTrustRelation m_trust;

            public ADForestTrustDomainMap(ADForestTrustRelation trust)
            {
                m_trust = trust;
            }

            protected override IEnumerator GetKeysEnumerator()
            {
                return m_trust.DomainNameMap.Keys.GetEnumerator();
            }

            protected override bool IsValidKey(string key)
            {
                return m_trust.DomainNameMap.ContainsKey(key);
            }

            protected override ADDomain GetValue(string key)
            {
                return m_trust.DomainNameMap[key];
            }
        }
    };
}
