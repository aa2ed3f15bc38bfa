/*
 * Models a site as either an Active Directory site or an IP subnet behind one abstract base, each
 * wrapping a framework object and taking its name from that object's ToString. Site.Load picks the
 * subclass from the SiteType and returns null for any other value. GetType maps the same two
 * values to localized labels and returns an empty string otherwise. ADSite compares and hashes by
 * its wrapped AdSite, while Subnet keeps reference equality.
 */
extern alias gateway;
using Cfw = Zalmevik.Garratia;
using System;

using Zalmevik.Garratia.DirectoryServices;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    public abstract class Site
    {
        public abstract SiteType Type { get; }
        public abstract string Name { get; }

        /// <summary>
        /// The name goes unparsed to the single-string constructor of the chosen subclass, which
        /// leaves parsing to the wrapped type.
        /// </summary>
        public static Site Load(string name, SiteType type)
        {
            Site site = null;
            switch (type)
            {
                case SiteType.ADSite:
                    site = new ADSite(name);
                    break;
                case SiteType.Subnet:
                    site = new Subnet(name);
                    break;
            }
            return site;
        }

        public static string GetType(SiteType type)
        {
            string result = string.Empty;
            switch (type)
            {
                case SiteType.ADSite:
                    result = Properties.Resources.SITE_TYPE_ADSITE;
                    break;
                case SiteType.Subnet:
                    result = Properties.Resources.SITE_TYPE_SUBNET;
                    break;
            }
            return result;
        }
    }

    public class ADSite : Site
    {
        private AdSite m_adSite = null;

        public ADSite(string fullname)
        {
            m_adSite = new AdSite(fullname);
        }

        public ADSite(string siteName, string forest)
        {
            m_adSite = new AdSite(siteName, forest);
        }

        override public string Name { get { return m_adSite.ToString(); } }
        public string SiteName { get { return m_adSite.Name; } }
        public string Forest { get { return m_adSite.Forest; } }
        override public SiteType Type { get { return SiteType.ADSite; } }

        public AdSite AdSite { get { return m_adSite; } }

        /// <summary>
        /// The other object must be an ADSite, so a bare AdSite never compares equal. GetHashCode
        /// uses the same wrapped object, keeping both methods consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj == null) || !(obj is ADSite))
                return false;

            return ((ADSite)obj).AdSite.Equals(m_adSite);
        }

        public override int GetHashCode()
        {
            return m_adSite.GetHashCode();
        }

        public override string ToString()
        {
            return m_adSite.ToString();
        }
    }

    public class Subnet : Site
    {
        /// <summary>
        /// The alias separates the framework subnet type from this class of the same name.
        /// </summary>
        private Cfw.Subnet m_subnet = null;

        public Subnet(System.Net.IPAddress network, int bitsMasked)
        {
            m_subnet = new Cfw.Subnet(network, bitsMasked);
        }

        public Subnet(string subnet)
        {
            m_subnet = new Cfw.Subnet(subnet);
        }

        override public string Name { get { return m_subnet.ToString(); } }
        override public SiteType Type { get { return SiteType.Subnet; } }

        /// <summary>
        /// Passes back the wrapped subnet's integer result unchanged.
        /// </summary>
        public int Contains(System.Net.IPAddress ipaddress)
        {
            return m_subnet.Contains(ipaddress);
        }
    }
}
