using System;
using System.Linq;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using Zalmevik.Server.Common.Discovery;
using Zalmevik.Server.Interface;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;
using System.Net;
using System.Net.Sockets;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Server.Discovery
{
    /// <summary>
    /// Search and return resources matching specified search criteria
    /// </summary>
    public class ResourceSearcher
    {
        /// <summary>
        /// Search and return resources matching specified search criteria
        /// </summary>
        /// <param name="server">server to query</param>
        /// <param name="username">username to authenticate with</param>
        /// <param name="password">password to authenticate with</param>
        public ResourceSearcher(string server, string username, string password)
        {
            m_server = server;
            m_username = username;
            m_password = password;
        }

        #region public properties
        /// <summary>
        /// Fully qualifed DN of the OU-s to discover in
        /// </summary>
        public string[] OUs { get; set; }

        /// <summary>
        /// Number of days of how recent machines must have logged on (LastLogonTimestamp).
        /// If zero or less, the domain or server setting will apply. If not specified, no such filter is applied.
        /// </summary>
        public int? LastCheckinDays { get; set; }

        /// <summary>
        /// LDAP filter to apply
        /// </summary>
        public string LdapFilter { get; set; }

        /// <summary>
        /// DNs of the AD groups the resource MUST be member of.
        /// To discover resources in a specific zone, pass zone computers groups DN in this list.
        /// If not specified, all resources in OU that match other criteria will be discovered.
        /// </summary>
        public string[] GroupDNs { get; set; }
        #endregion

        #region public methods
        /// <summary>
        /// Return count of matching entries
        /// </summary>
        public int Count()
        {
            Contract.IsNotNull(OUs, "OUs");

            using (var ad = new ADContext(m_server, m_username, m_password))
            {
                // Passing no attributes keeps the query as small as possible, since only the
                // number of matches is needed.
                return FindAllEntries(ad, new string[0]).Count();
            }
        }

        /// <summary>
        /// Return all matched resources
        /// </summary>
        /// <returns>matched resource, can be empty, will not be null</returns>
        public IEnumerable<DiscoveredResource> FindAll()
        {
            string[] attributes = new string[] {
                ATTR_name, ATTR_dNSHostName, ATTR_operatingSystem, ATTR_description, ATTR_distinguishedName, ATTR_sAMAccountName, ATTR_objectGuid
            };

            Contract.IsNotNull(OUs, "OUs");

            using (var ad = new ADContext(m_server, m_username, m_password))
            {
                // Entries are read lazily and yielded one by one, so the AD context stays open
                // until the caller finishes or disposes the enumeration.
                foreach (var entry in FindAllEntries(ad, attributes))
                {
                    string name = entry.Get<string[]>(ATTR_name, new string[0]).FirstOrDefault();
                    string fqdn = entry.Get<string[]>(ATTR_dNSHostName, new string[0]).FirstOrDefault();
                    string osName = entry.Get<string[]>(ATTR_operatingSystem, new string[0]).FirstOrDefault();
                    string description = entry.Get<string[]>(ATTR_description, new string[0]).FirstOrDefault();
                    string dn = entry.Get<string[]>(ATTR_distinguishedName, new string[0]).FirstOrDefault();
                    string sAMAccountName = entry.Get<string[]>(ATTR_sAMAccountName, new string[0]).FirstOrDefault();
                    // When objectGuid is missing, guidBytes is null and UniqueId ends up null
                    // rather than a string of zeros.
                    byte[] guidBytes = entry.Get<byte[][]>(ATTR_objectGuid, new byte[0][]).FirstOrDefault();
                    Guid guid = guidBytes != null ? new Guid(guidBytes) : Guid.Empty;
                    // This is a blocking DNS lookup for every entry, so a large result set costs
                    // one lookup per computer; a name that cannot be resolved still yields a
                    // resource with empty address and alias lists.
                    var hostInfo = GetIPHostEntry(fqdn);

                    yield return new DiscoveredResource
                    {
                        Name = name,
                        Fqdn = fqdn,
                        Description = description,
                        DistinguishedName = dn,
                        UniqueId = guid != Guid.Empty ? guid.ToString() : null,
                        Forest = ad.GetForestName(dn),
                        Domain = ADContext.GetDomainName(dn),
                        OperatingSystemName = osName,
                        
                        // Not able to resolve hostname may be due to a invalid DNS setting, don't set the address and hostname
                        // Server will try to resolve the hostname again, check the ACL, then update the value in DB
                        IPAddresses = hostInfo.AddressList.Select(addr => addr.ToString()).ToArray(),
                        DnsHostName = hostInfo.HostName,
                        DnsAliases = hostInfo.Aliases.ToArray(),

                        // Remove the trailing '$' in the computer name
                        MachineName = !string.IsNullOrEmpty(sAMAccountName) && sAMAccountName.EndsWith("$") ? sAMAccountName.Substring(0, sAMAccountName.Length - 1) : null,
                    };
                }
            }
        }
        #endregion

        #region private methods
        private IEnumerable<DataEntity> FindAllEntries(ADContext ad, string[] attributes)
        {
            s_logger.DebugFormat("Discover resources - OUs:[{0}] lastSeenDays:[{1}] ldapFilter:[{2}] groups:[{3}]",
                OUs == null ? "<null>" : String.Join(",", OUs), 
                LastCheckinDays, LdapFilter, 
                GroupDNs == null ? "<null>" : String.Join(",", GroupDNs));

            // Only produce one entry for each unique path
            HashSet<string> found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var ou in OUs)
            {
                // compose the filter for each search root because for each search root we may have different filter because of different LastCheckinDays 
                var ldapFilter = GetLdapSearchFilter(ad, ou);

                // Each search root is searched with its whole subtree, so overlapping OUs (a
                // parent and its child) return the same computer more than once; the path set
                // below drops the repeats.
                foreach (var entry in ad.FindAll(ou, ldapFilter, ADContext.SearchScope.Subtree, attributes))
                {
                    string path = entry.Get("adspath");

                    // Paths are compared case-insensitively, so the same object spelled with
                    // different casing counts as one; an entry with no adspath is skipped and
                    // logged as a duplicate with an empty path.
                    if (path != null && found.Add(path))
                    {
                        yield return entry;
                    }
                    else
                    {
                        s_logger.VerboseDebugFormat("Skipping duplicated result: {0}", path);
                    }
                }
            }
        }

        private string GetLdapSearchFilter(ADContext ad, string searchRoot)
        {
            List<string> filters = new List<string>();

            // machine account only
            filters.Add("(objectCategory=computer)");

            // exclude disabled accounts (aka accounts with UF_ACCOUNTDISABLE on)
            filters.Add("(!(userAccountControl:1.2.840.113556.1.4.803:=2))");

            // A null LastCheckinDays adds no logon-time filter at all, while zero or a negative
            // value falls back to the domain or server default.
            if (LastCheckinDays != null)
            {
                // The default is read from the domain root of this search root, which is why each
                // OU gets its own filter.
                string domainDN = ADContext.GetDomainRootDN(searchRoot);
                // if LastCheckinDays parameter is set, use the parameter. Otherwise use setting
                long lastSeenDays = LastCheckinDays.Value > 0
                    ? LastCheckinDays.Value
                    : GetDefaultResourceLastSeenDays(ad, domainDN);

                // recent
                long filetime = (DateTime.UtcNow - TimeSpan.FromDays(lastSeenDays)).ToFileTime();
                // lastLogonTimestamp is stored as a FILETIME (100 ns ticks since 1601 UTC), so the
                // cutoff is converted the same way. For example, 14 days gives "now minus 14 days"
                // as a FILETIME value.
                filters.Add(String.Format("(lastLogonTimestamp>={0})", filetime));
            }

            if (!string.IsNullOrWhiteSpace(LdapFilter))
            {
                filters.Add(LdapFilter);
            }

            if (GroupDNs != null)
            {
                // The group count is capped so the OR of the per-group clauses cannot grow without
                // bound; exceeding the configured limit throws instead of trimming the list.
                int count = Settings.GetInt("CPS.Discovery.GroupFilterLimit", 1000);
                if (GroupDNs.Length > count)
                {
                    throw new ArgumentException("Too many groups in the filter", nameof(GroupDNs));
                }

                List<string> groupFilters = new List<string>();

                foreach (string groupDN in GroupDNs)
                {
                    // The group's RID matches computers whose primary group is this group, because
                    // those are not listed in memberOf. If the token cannot be read, 0 is used.
                    int groupRid = ad.GetValue<int>(groupDN, ATTR_primaryGroupToken, 0);

                    // The 1.2.840.113556.1.4.1941 matching rule follows nested membership, so
                    // computers in subgroups also match. The DN is escaped because it is embedded
                    // in the filter text.
                    string f = String.Format("(|(memberOf:1.2.840.113556.1.4.1941:={0})(primaryGroupId={1}))", 
                        EscapeLdapFilterValue(groupDN), groupRid);

                    groupFilters.Add(f);
                }

                // With one clause the OR wrapper is left off; with an empty GroupDNs array no
                // group clause is added, so every computer matches.
                if (groupFilters.Count == 1)
                {
                    filters.Add(groupFilters[0]);
                }
                else if (groupFilters.Count > 1)
                {
                    filters.Add(String.Format("(|{0})", String.Join("", groupFilters)));
                }
            }

            // All clauses are ANDed together. For example, two clauses give
            // "(&(objectCategory=computer)(!(...)))".
            return "(&" + String.Join("", filters) + ")";
        }

        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    // Backslash has to be escaped here as well; otherwise escapes that already
                    // appear in a DN would be read as filter escapes.
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        private IPHostEntry GetIPHostEntry(string fqdn)
        {
            IPHostEntry hostEntry = new IPHostEntry
            {
                // Initialize all fields to empty in case of exception
                HostName = null,
                AddressList = new IPAddress[0],
                Aliases = new string[0],
            };

            if (!string.IsNullOrEmpty(fqdn))
            {
                try
                {
                    // Query resource addresses and aliases. Don't be surprised if the addresses/aliases are not what you are expecting.
                    // GetHostEntry() method is not compatible with DNS A/CNAME. It will consult HOSTS file on Unix, LMHOSTS on Windows before actual DNS.
                    // This is because the internal Windows Sockets gethostname() flow.
                    hostEntry = Dns.GetHostEntry(fqdn);
                    // Null lists are replaced with empty arrays so the caller can use Select and
                    // ToArray without null checks.
                    hostEntry.AddressList = hostEntry.AddressList ?? new IPAddress[0];
                    hostEntry.Aliases = hostEntry.Aliases ?? new string[0];
                }
                catch (SocketException)
                {
                    // If unable to resolve a hostname into addresses, keep "discovering" the resource with no addresses and no aliases.
                    s_logger.InfoFormat("Cannot resolve resource name: {0}", fqdn);
                }
            }
            return hostEntry;
        }

        private string[] RetrieveResourceIPAddress(string fqdn)
        {
            string[] resIPAddresses = null;

            if (!string.IsNullOrEmpty(fqdn))
            {
                try
                {
                    // Query resource addresses and aliases. Don't be surprised if the addresses/aliases are not what you are expecting.
                    // GetHostEntry() method is not compatible with DNS A/CNAME. It will consult HOSTS file on Unix, LMHOSTS on Windows before actual DNS.
                    // This is because the internal Windows Sockets gethostname() flow.
                    IPHostEntry hostEntry = Dns.GetHostEntry(fqdn);
                    if (hostEntry != null)
                    {
                        resIPAddresses = hostEntry.AddressList.Select(addr => addr.ToString()).ToArray();
                    }
                }
                catch (SocketException)
                {
                    // If unable to resolve a hostname into addresses, keep "discovering" the resource with no addresses and no aliases.
                    s_logger.InfoFormat("Cannot resolve resource name: {0}", fqdn);
                }
            }
            return resIPAddresses;
        }
        #endregion

        #region private members

        /// <summary>
        /// Get the default number of days of how recent machines must have logged on.
        /// The msDS-LogonTimeSyncInterval of the domain root is used;
        /// if it is not set, CPS.Discovery.DefaultResourcesLastSeenDays is used.
        /// </summary>
        /// <param name="ad">AD context to read from</param>
        /// <param name="rootDN">domain root DN</param>
        /// <returns>the default number of days</returns>
        internal static long GetDefaultResourceLastSeenDays(ADContext ad, string rootDN)
        {
            // A missing attribute, zero, or a negative value all fall back to the configured
            // setting, whose default is 14 days.
            long days = ad.GetValue<long>(rootDN, "msDS-LogonTimeSyncInterval", 0L);
            if (days <= 0)
            {
                days = Settings.GetInt("CPS.Discovery.DefaultResourcesLastSeenDays", 14);
            }
            return days;
        }

        private const string ATTR_description = "description";
        private const string ATTR_distinguishedName = "distinguishedName";
        private const string ATTR_dNSHostName = "dNSHostName";
        private const string ATTR_name = "name";
        private const string ATTR_objectGuid = "objectGuid";
        private const string ATTR_operatingSystem = "operatingSystem";
        private const string ATTR_primaryGroupToken = "primaryGroupToken";
        private const string ATTR_sAMAccountName = "sAMAccountName";

        private readonly string m_server;
        private readonly string m_username;
        private readonly string m_password;

        private static readonly ILog s_logger = LogManager.GetLogger("ResourceSearcher");
        #endregion
    }
}
