/*
 * Enumerates the computer objects under one Active Directory container as discovery records, so
 * callers can pull systems one at a time. Initialize must run first. It validates the bucket,
 * reads the single scope's root DN, its one credential and optional domain controller and
 * last-check-in options, and creates an enumerator over FindAll. FindAll is an iterator, so the
 * LDAP connection is opened on the first Next call and held while records are pulled. Each record
 * pairs a System entity, built from the AD attributes and a DNS lookup, with the credential used.
 * GetLdapSearchFilter turns the bucket's computer type, OS type, check-in age and group filters
 * into one ANDed LDAP filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.Discovery;
using Zalmevik.Server.Interface;
using log4net;

namespace Zalmevik.Server.Discovery
{
    public class AdSearcher : ISystemSearcher
    {
        /// <summary>
        /// Maps the ComputerFields.OSVersionString field name to the AD attribute that FindAll
        /// reads to fill it.
        /// </summary>
        public static readonly IDictionary<string, string> AttributeTranslationTable = new Dictionary<string, string>
        {
            { ComputerFields.OSVersionString.ToString(), ATTR_operatingSystem }
        };

        private const string ATTR_description = "description";
        private const string ATTR_distinguishedName = "distinguishedName";
        private const string ATTR_dNSHostName = "dNSHostName";
        private const string ATTR_name = "name";
        private const string ATTR_objectGuid = "objectGuid";
        private const string ATTR_operatingSystem = "operatingSystem";
        private const string ATTR_primaryGroupToken = "primaryGroupToken";
        private const string ATTR_sAMAccountName = "sAMAccountName";
        private const string ATTR_operatingSystemServicePack = "operatingSystemServicePack";
        private const string ATTR_postalAddress = "postalAddress";
        private const string ATTR_objectSid = "objectSid";


        private DiscoveryBucket m_bucket;
        private Logger m_logger;
        /// <summary>
        /// Set by Initialize and advanced by Next. Because FindAll is lazy, no directory query runs
        /// until the first MoveNext.
        /// </summary>
        private IEnumerator<DataEntity> m_enumerator;

        private string m_server;
        private DataEntity m_credential;
        private string m_searchRootDn;
        /// <summary>
        /// Null when the scope has no options or no LastCheckinDays value. A value of zero or less
        /// selects the domain default in GetLdapSearchFilter.
        /// </summary>
        private int? m_lastCheckinDays;

        #region ISystemSearcher Members

        public AdSearcher()
        {
        }

        public void Initialize(DiscoveryBucket bucket, Logger logger)
        {
            Contract.IsNotNull(bucket, nameof(bucket));
            Contract.IsNotNull(bucket.Scopes, $"{nameof(bucket)}.{nameof(bucket.Scopes)}");
            // A bucket with zero scopes or with several scopes is rejected here, because only
            // Scopes[0] is read below.
            Contract.IsTrue(bucket.Scopes.Count == 1, $"{nameof(bucket)}.{nameof(bucket.Scopes)}.Count", "Bucket must have a single scope");
            Contract.IsNotNull(logger, nameof(logger));

            m_bucket = bucket;
            m_logger = new Logger("AdSearcher", logger);
            DataEntity scope = bucket.Scopes[0];

            DebugFormat("Initialize - bucket = {0}", bucket);

            DataEntity scopeCriteria = scope.Get<DataEntity>("ScopeCriteria");
            m_searchRootDn = scopeCriteria.Get("DistinguishedName");
            Contract.IsNotNull(m_searchRootDn, $"{nameof(bucket)}.{nameof(bucket.Scopes)}[0].DistinguishedName");

            var credentials = scope.Get<List<DataEntity>>(BucketKeys.Credentials.ToString());
            // Exactly one credential is expected. An empty list makes credentials[0] throw an
            // ArgumentOutOfRangeException.
            if (credentials.Count > 1)
            {
                throw new Exception("Multiple credentials for AD discovery isn't supported");
            }

            m_credential = credentials[0];
            DataEntity scopeOptions = scope.Get<DataEntity>(BucketKeys.Options.ToString(), null);
            // When the scope carries no options, both the server and the check-in limit stay null.
            m_server = scopeOptions?.Get(ScopeOption.DomainController);
            m_lastCheckinDays = scopeOptions?.Get<int?>(ScopeOption.LastCheckinDays);
            m_enumerator = FindAll().GetEnumerator();
        }

        /// <summary>
        /// Returns the next discovery record, or null once every matching computer has been
        /// yielded.
        /// </summary>
        public DataEntity Next()
        {
            if (!m_enumerator.MoveNext())
            {
                return null;
            }

            return m_enumerator.Current;
        }

        #endregion

        #region Helpers

        private IEnumerable<DataEntity> FindAll()
        {
            var username = m_credential.Get<string>(CredentialKeys.UserName.ToString());
            var password = m_credential.Get<string>(CredentialKeys.Password.ToString());
            // The context lives until the iterator finishes, so the connection stays open across
            // Next calls.
            using (var adContext = new ADContext(m_server, username, password))
            {
                string filter = GetLdapSearchFilter(adContext);
                DebugFormat("Using ldap search filter {0}", filter);

                var attrs = new[]
                {
                    ATTR_name,
                    ATTR_dNSHostName,
                    ATTR_operatingSystem,
                    ATTR_description,
                    ATTR_distinguishedName,
                    ATTR_sAMAccountName,
                    ATTR_objectGuid,
                    ATTR_operatingSystemServicePack,
                    ATTR_postalAddress,
                    ATTR_objectSid
                };

                // Subtree scope searches the root DN and every container beneath it. Only the
                // listed attributes are requested.
                foreach (var result in adContext.FindAll(m_searchRootDn, filter, ADContext.SearchScope.Subtree, attrs))
                {
                    DebugFormat("Found {0}", new EntityDumper(result));

                    var instance = new DataEntity();

                    try
                    {
                        // Every attribute comes back as an array, and an absent attribute falls
                        // back to an empty array, so FirstOrDefault gives null.
                        string name = result.Get<string[]>(ATTR_name, Array.Empty<string>()).FirstOrDefault();

                        string dnsHostName = result.Get<string[]>(ATTR_dNSHostName, Array.Empty<string>()).FirstOrDefault();
                        // A computer without a dNSHostName cannot be addressed, so it is skipped
                        // through the catch below.
                        if (string.IsNullOrEmpty(dnsHostName))
                        {
                            throw new Exception("AD dnsHostName attribute is not set");
                        }
                        dnsHostName = dnsHostName.ToLowerInvariant();

                        string fqdn;
                        try
                        {
                            // The resolved host name replaces the AD value as the FQDN, and the
                            // resolved addresses are attached to the instance.
                            IPHostEntry hostEntry = Dns.GetHostEntry(dnsHostName);
                            fqdn = hostEntry.HostName.ToLowerInvariant();
                            // Override search result FQDN with DNS lookup results
                            var addressList = hostEntry.AddressList.Select(addr => addr.ToString()).ToList();
                            SystemSearcher.SetAddresses(instance, addressList, m_logger);
                        }
                        catch (Exception ex)
                        {
                            DebugFormat("IPHostEntry for {0} not found: {1}", dnsHostName, ex);
                            // We didn't get an address list, but at least they
                            // have the machine FQDN as promised
                            fqdn = dnsHostName;
                        }

                        // A single-label result such as "web01" throws here, which drops the
                        // computer from the results.
                        if (!fqdn.Contains('.'))
                        {
                            throw new Exception($"Lookup of {dnsHostName} resulted in non-FQDN {fqdn}");
                        }

                        string osVersion = result.Get<string[]>(ATTR_operatingSystem, Array.Empty<string>()).FirstOrDefault();
                        string description = result.Get<string[]>(ATTR_description, Array.Empty<string>()).FirstOrDefault();
                        // A result without distinguishedName throws NullReferenceException here,
                        // and one without objectSid throws in the SecurityIdentifier constructor.
                        // Either way, the catch skips the result.
                        string distinguishedName = result.Get<string[]>(ATTR_distinguishedName, Array.Empty<string>()).FirstOrDefault().ToLowerInvariant();
                        string samAccountName = result.Get<string[]>(ATTR_sAMAccountName, Array.Empty<string>()).FirstOrDefault();
                        byte[] objectGuidBin = result.Get<byte[][]>(ATTR_objectGuid, Array.Empty<byte[]>()).FirstOrDefault();
                        // The Guid constructor expects the 16-byte binary objectGuid. ResourceKey
                        // is set to an empty string when the attribute is absent.
                        Guid objectGuid = objectGuidBin != null ? new Guid(objectGuidBin) : Guid.Empty;
                        string servicePack = result.Get<string[]>(ATTR_operatingSystemServicePack, Array.Empty<string>()).FirstOrDefault();
                        // Keeps only the first postalAddress value starting with "LicenseType",
                        // the same attribute the workstation and server filters test.
                        string postalAddress = result.Get<string[]>(ATTR_postalAddress, Array.Empty<string>())
                            .FirstOrDefault(v => v.StartsWith("LicenseType"));
                        byte[] objectSidBin = result.Get<byte[][]>(ATTR_objectSid, Array.Empty<byte[]>()).FirstOrDefault();
                        var sid = new SecurityIdentifier(objectSidBin, 0);

                        instance.Set(ComputerFields.Name, fqdn);
                        instance.Set(ComputerFields.SystemKey, fqdn);
                        instance.Set(ComputerFields.Description, description);
                        instance.Set(ComputerFields.DnsDescriptionChecksum, distinguishedName);
                        instance.Set(ComputerFields.ResourceKey, objectGuid != Guid.Empty ? objectGuid.ToString() : string.Empty);
                        instance.Set(ComputerFields.OSVersionString, osVersion);
                        instance.Set(ComputerFields.OSDescription, servicePack);
                        instance.Set(ComputerFields.LicenseType, postalAddress);
                        // A null or non-Windows operatingSystem, including computers matched only
                        // by the service-pack test, is classed as Unix with an Ssh connector.
                        bool isRdp = osVersion != null && osVersion.StartsWith("Windows"); // "Windows Vista", "Windows Server 2012" etc.
                        instance.Set(ComputerFields.ConnectorType, isRdp ? "Rdp" : "Ssh");
                        instance.Set(ComputerFields.ComputerClass, isRdp ? "Windows" : "Unix");
                    }
                    catch (Exception ex)
                    {
                        // Any failure while building one instance skips only that computer, and
                        // enumeration continues.
                        DebugFormat("Skipping result: {0}", ex);
                        continue;
                    }


                    DebugFormat("Discovered {0}", instance.Get<string>(ComputerFields.Name) ?? "<none>");

                    // The record is built and yielded outside the try because C# does not allow
                    // yield return inside a try block that has a catch clause.
                    var record = new DataEntity();
                    record.Set(BucketKeys.System.ToString(), instance);
                    record.Set(BucketKeys.WorkingCredential.ToString(), m_credential);

                    yield return record;
                }
            }
        }

        /// <summary>
        /// Example: Server and Windows selected, no check-in limit and no group filters give
        /// "(&amp;(objectCategory=computer)(!(userAccountControl:1.2.840.113556.1.4.803:=2))(|(operatingSystem=Windows
        /// Server*)))".
        /// </summary>
        private string GetLdapSearchFilter(ADContext adContext)
        {
            var componentList = new List<string>();
            componentList.Add("(objectCategory=computer)"); // AKA objectClass=computer
            // The OID is the LDAP bitwise-AND matching rule. This excludes computer accounts whose
            // userAccountControl has the account-disabled bit (2) set.
            componentList.Add("(!(userAccountControl:1.2.840.113556.1.4.803:=2))");


            if (m_lastCheckinDays != null)
            {
                string root = ADContext.GetDomainRootDN(m_searchRootDn);
                // With 30 days, only computers whose lastLogonTimestamp falls within the last 30
                // days match. A value of zero or less uses the default that ResourceSearcher
                // returns for the domain root.
                var days = m_lastCheckinDays.Value > 0 ? m_lastCheckinDays.Value : ResourceSearcher.GetDefaultResourceLastSeenDays(adContext, root);
                // ToFileTime gives 100-nanosecond intervals since 1601 UTC, the integer format in
                // which lastLogonTimestamp is stored.
                long filetime = (DateTime.UtcNow - TimeSpan.FromDays(days)).ToFileTime();
                componentList.Add($"(lastLogonTimestamp>={filetime})");
            }

            var computerType = m_bucket.ComputerType;
            var osType = m_bucket.OSType;

            DebugFormat("computerType = '{0}', osType = '{1}'", computerType, osType);

            var computerFilterList = new List<string>();
            // Both flags set means every Windows computer rather than the union of two narrower
            // clauses. In the Unix case, servers and workstations are told apart by the
            // LicenseType postalAddress value.
            if (computerType.HasFlag(DiscoveryComputerType.Server) && computerType.HasFlag(DiscoveryComputerType.Workstation))
            {
                if (osType.HasFlag(DiscoveryOSType.Windows))
                {
                    computerFilterList.Add("(operatingSystem=Windows *)");
                }
                if (osType.HasFlag(DiscoveryOSType.UnixWithCDC))
                {
                    computerFilterList.Add("(operatingSystemServicePack=ZalmevikDC*)");
                }
            }
            else if (computerType.HasFlag(DiscoveryComputerType.Server))
            {
                if (osType.HasFlag(DiscoveryOSType.Windows))
                {
                    computerFilterList.Add("(operatingSystem=Windows Server*)");
                }
                if (osType.HasFlag(DiscoveryOSType.UnixWithCDC))
                {
                    computerFilterList.Add($"(&(operatingSystemServicePack=ZalmevikDC*)(!(postalAddress=LicenseType:workstation)))");
                }
            }
            else if (computerType.HasFlag(DiscoveryComputerType.Workstation))
            {
                if (osType.HasFlag(DiscoveryOSType.Windows))
                {
                    computerFilterList.Add("(&(operatingSystem=Windows *)(!(operatingSystem=Windows Server*)))");
                }
                if (osType.HasFlag(DiscoveryOSType.UnixWithCDC))
                {
                    computerFilterList.Add($"(&(operatingSystemServicePack=ZalmevikDC*)(postalAddress=LicenseType:workstation))");
                }
            }
            else
            {
                // At least one of Server or Workstation must be set. A bucket with neither aborts
                // the search.
                throw new Exception("Neither servers nor workstations filter selected");
            }

            // If no OS flag matched, no OS clause is added and every enabled computer object
            // passes this part of the filter.
            if (computerFilterList.Count > 0)
            {
                componentList.Add(string.Format("(|{0})", string.Join("", computerFilterList)));
            }

            // Other filters
            if (m_bucket.Filters != null)
            {
                // Clauses from separate filters are ANDed together, while the groups within one
                // filter are ORed.
                foreach (var filter in m_bucket.Filters)
                {
                    var computerGroups = filter.Get<List<string>>("ComputerGroups", null);
                    if (computerGroups == null) continue;

                    // The limit comes from the CPS.Discovery.GroupFilterLimit setting, defaulting
                    // to 1000. The filter gains one clause per group.
                    if (computerGroups.Count > Settings.GetInt("CPS.Discovery.GroupFilterLimit", 1000))
                    {
                        throw new ArgumentException("Too many groups in the filter", nameof(computerGroups));
                    }

                    var groupList = new List<string>();
                    foreach (var group in computerGroups)
                    {
                        // Each group is looked up by its value, and 0 is used when it has no
                        // primaryGroupToken.
                        var groupRid = adContext.GetValue<int>(group, ATTR_primaryGroupToken, 0);
                        // The in-chain matching rule 1.2.840.113556.1.4.1941 matches nested
                        // membership. The primaryGroupId test covers computers whose primary group
                        // is this group, since memberOf does not list the primary group.
                        var ldapGroupFilter = $"(|(memberOf:1.2.840.113556.1.4.1941:={EscapeLdapFilterValue(group)})(primaryGroupId={groupRid}))";
                        groupList.Add(ldapGroupFilter);
                    }

                    if (groupList.Count == 1)
                    {
                        componentList.Add(groupList[0]);
                    }
                    else if (groupList.Count > 1)
                    {
                        componentList.Add($"(|{string.Join("", groupList)})");
                    }
                }
            }

            return "(&" + string.Join("", componentList) + ")";
        }

        /// <summary>
        /// Replaces the filter metacharacters \ * ( ) and NUL with a backslash and two hex digits.
        /// For example, "CN=R&amp;D (EU)" becomes "CN=R&amp;D \28EU\29". Null and empty values are
        /// returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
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

        /// <summary>
        /// Requires Initialize to have run, since m_logger is created there.
        /// </summary>
        private void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(format, args);
        }

        #endregion
    }
}
