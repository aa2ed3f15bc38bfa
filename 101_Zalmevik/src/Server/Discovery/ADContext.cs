using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Discovery
{
    /// <summary>
    /// A directory server (a domain or a domain controller) reached over LDAP with the given
    /// credentials (the process identity when they are null), searched for entries the discovery
    /// reads as entities of attribute value arrays.
    /// </summary>
    public class ADContext : IDisposable
    {
        public enum SearchScope
        {
            Base,
            OneLevel,
            Subtree
        }

        private readonly string m_server;
        private readonly string m_username;
        private readonly string m_password;
        private readonly List<DirectoryEntry> m_entries = new List<DirectoryEntry>();

        public ADContext(string server, string username, string password)
        {
            m_server = server;
            m_username = username;
            m_password = password;
        }

        /// <summary>
        /// Each entry under baseDn that matches filter, with the named attributes: a string[] per
        /// text attribute and a byte[][] per binary one (objectGUID, objectSid).
        /// </summary>
        public IEnumerable<DataEntity> FindAll(string baseDn, string filter, SearchScope scope, string[] attributes)
        {
            using (var root = Bind(baseDn))
            using (var searcher = new DirectorySearcher(root, filter, attributes, (System.DirectoryServices.SearchScope)scope) { PageSize = 500 })
            using (var results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    var entity = new DataEntity();
                    foreach (string name in attributes)
                    {
                        var values = result.Properties[name].Cast<object>().ToArray();
                        if (values.Length == 0)
                            continue;
                        if (values[0] is byte[])
                            entity.Set(name, values.Cast<byte[]>().ToArray());
                        else
                            entity.Set(name, values.Select(v => Convert.ToString(v)).ToArray());
                    }
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// The first value of the attribute on the entry dn, defaultValue when it has none.
        /// </summary>
        public T GetValue<T>(string dn, string attribute, T defaultValue = default(T))
        {
            using (var entry = Bind(dn))
            {
                object value = entry.Properties[attribute].Value;
                if (value == null)
                    return defaultValue;
                if (value is T)
                    return (T)value;
                return (T)Convert.ChangeType(value, typeof(T));
            }
        }

        /// <summary>
        /// The DNS name of the forest that holds dn (its root domain, from the server's RootDSE).
        /// </summary>
        public string GetForestName(string dn)
        {
            using (var rootDse = Bind("RootDSE"))
            {
                string forestRoot = (string)rootDse.Properties["rootDomainNamingContext"].Value;
                return GetDomainName(forestRoot ?? dn);
            }
        }

        /// <summary>
        /// "CN=web1,OU=Servers,DC=corp,DC=local" -> "corp.local".
        /// </summary>
        public static string GetDomainName(string dn)
        {
            return string.Join(".", DomainComponents(dn).Select(rdn => rdn.Substring(3)));
        }

        /// <summary>
        /// "CN=web1,OU=Servers,DC=corp,DC=local" -> "DC=corp,DC=local".
        /// </summary>
        public static string GetDomainRootDN(string dn)
        {
            return string.Join(",", DomainComponents(dn));
        }

        private static IEnumerable<string> DomainComponents(string dn)
        {
            return (dn ?? string.Empty).Split(',').Select(rdn => rdn.Trim())
                .Where(rdn => rdn.StartsWith("DC=", StringComparison.OrdinalIgnoreCase));
        }

        private DirectoryEntry Bind(string dn)
        {
            string path = string.IsNullOrEmpty(m_server) ? "LDAP://" + dn : "LDAP://" + m_server + "/" + dn;
            var entry = m_username == null
                ? new DirectoryEntry(path)
                : new DirectoryEntry(path, m_username, m_password, AuthenticationTypes.Secure);
            m_entries.Add(entry);
            return entry;
        }

        public void Dispose()
        {
            foreach (var entry in m_entries)
                entry.Dispose();
            m_entries.Clear();
        }
    }
}
