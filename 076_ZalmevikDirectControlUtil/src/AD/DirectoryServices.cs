using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;
using ADContext = System.DirectoryServices.ActiveDirectory.DirectoryContext;
using ADContextType = System.DirectoryServices.ActiveDirectory.DirectoryContextType;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// Helpers for LDAP paths, distinguished names and binding to domain controllers and global
    /// catalogs.
    /// </summary>
    public static class DirectoryServices
    {
        private const string LDAP = "LDAP://";
        private const string GC = "GC://";

        /// <summary>
        /// The server part of an ADsPath ("LDAP://server/DN" gives "server"), or null when the path
        /// names no server.
        /// </summary>
        public static string GetServer(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }
            int start = path.IndexOf("://", StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += 3;
            int end = path.IndexOf('/', start);
            if (end < 0)
            {
                // "LDAP://x": x is a server only when it is not a DN.
                string rest = path.Substring(start);
                return rest.IndexOf('=') >= 0 ? null : rest;
            }
            return path.Substring(start, end - start);
        }

        public static string GetServer(DirectoryEntry entry)
        {
            return GetServer(entry.Path);
        }

        /// <summary>
        /// The DN part of an ADsPath.
        /// </summary>
        public static string GetDNFromLdapPath(string path)
        {
            int start = path.IndexOf("://", StringComparison.Ordinal);
            if (start < 0)
            {
                return path;
            }
            string rest = path.Substring(start + 3);
            int slash = rest.IndexOf('/');
            if (slash >= 0 && rest.Substring(0, slash).IndexOf('=') < 0)
            {
                rest = rest.Substring(slash + 1);
            }
            return rest;
        }

        /// <summary>
        /// The DNS domain name of a DN: the DC= components joined with dots.
        /// </summary>
        public static string GetDomainNameFromDN(string dn)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in GetDNFromLdapPath(dn).Split(','))
            {
                string rdn = part.Trim();
                if (rdn.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('.');
                    }
                    sb.Append(rdn.Substring(3));
                }
            }
            return sb.ToString();
        }

        public static string GetDomainNameFromLdapPath(string path)
        {
            return GetDomainNameFromDN(GetDNFromLdapPath(path));
        }

        /// <summary>
        /// The canonical name of the object an ADsPath names: its DNS domain, then the other RDN
        /// values from the top down, joined with '/' (LDAP://dc1/CN=Z,OU=Zones,DC=a,DC=b gives
        /// a.b/Zones/Z).
        /// </summary>
        public static string GetCanonicalNameFromLdapPath(string path)
        {
            var names = new System.Collections.Generic.List<string>();
            foreach (string part in GetDNFromLdapPath(path).Split(','))
            {
                string rdn = part.Trim();
                int equals = rdn.IndexOf('=');
                if (equals > 0 && !rdn.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    names.Insert(0, rdn.Substring(equals + 1));
                }
            }
            names.Insert(0, GetDomainNameFromLdapPath(path));
            return string.Join("/", names.ToArray());
        }

        /// <summary>
        /// The DNS domain of a canonical name: the part before the first '/'.
        /// </summary>
        public static string GetDomainNameFromCanonicalName(string canonicalName)
        {
            int slash = canonicalName.IndexOf('/');
            return slash < 0 ? canonicalName : canonicalName.Substring(0, slash);
        }

        public static string GetLdapPathFromDN(string server, string dn)
        {
            return String.IsNullOrEmpty(server) ? LDAP + dn : LDAP + server + "/" + dn;
        }

        public static DirectoryEntry GetDirectoryEntry(string path, string username, string password)
        {
            return new DirectoryEntryEx(path, username, password);
        }

        /// <summary>
        /// The default naming context of the given domain controller.
        /// </summary>
        public static DirectoryEntry GetDCDirectoryEntry(string server, string username, string password)
        {
            string header = String.IsNullOrEmpty(server) ? LDAP : LDAP + server + "/";
            using (DirectoryEntry rootDse = new DirectoryEntryEx(header + "RootDSE", username, password))
            {
                string nc = (string)DirectoryEntryEx.GetProperties(rootDse, "defaultNamingContext").Value;
                return new DirectoryEntryEx(header + nc, username, password);
            }
        }

        /// <summary>
        /// The whole global catalog reached through the given server.
        /// </summary>
        public static DirectoryEntry GetGCDirectoryEntry(string server, string username, string password)
        {
            return new DirectoryEntry(String.IsNullOrEmpty(server) ? GC : GC + server, username, password,
                AuthenticationTypes.Secure);
        }

        public static DirectoryEntry GetGCDirectoryEntry(Gc gc)
        {
            return gc.GetEntry();
        }

        /// <summary>
        /// Name of a global catalog of the forest the server belongs to, or null when none is
        /// found.
        /// </summary>
        public static string GetGCServer(string server, string username, string password, AuthenticationTypes authenticationTypes)
        {
            try
            {
                ADContext context = String.IsNullOrEmpty(server)
                    ? new ADContext(ADContextType.Forest)
                    : new ADContext(ADContextType.DirectoryServer, server, username, password);
                using (System.DirectoryServices.ActiveDirectory.Forest forest = System.DirectoryServices.ActiveDirectory.Forest.GetForest(context))
                {
                    return forest.FindGlobalCatalog().Name;
                }
            }
            catch (Exception e)
            {
                Trace.Warning("No global catalog found through {0}", server, e);
                return null;
            }
        }

        /// <summary>
        /// A domain controller of the domain, or the domain name itself when none is found.
        /// </summary>
        public static string GetPreferredServer(string domainName, string username, string password)
        {
            try
            {
                ADContext context = new ADContext(ADContextType.Domain, domainName, username, password);
                return System.DirectoryServices.ActiveDirectory.DomainController.FindOne(context).Name;
            }
            catch (Exception e)
            {
                Trace.Warning("No domain controller found for {0}", domainName, e);
                return domainName;
            }
        }

        /// <summary>
        /// The objectSid of the entry in SDDL form.
        /// </summary>
        public static string GetStringSid(DirectoryEntry entry)
        {
            byte[] sid = (byte[])DirectoryEntryEx.GetProperties(entry, "objectSid").Value;
            return new SecurityIdentifier(sid, 0).Value;
        }

        /// <summary>
        /// The classSchema object of the class, found by its lDAPDisplayName in the schema
        /// container.
        /// </summary>
        public static DirectoryEntry GetSchemaObject(string className, Connection con)
        {
            using (DirectoryEntry schema = con.GetSchemaContainer())
            using (DirectorySearcher searcher = new DirectorySearcher(schema))
            {
                searcher.SearchScope = SearchScope.OneLevel;
                searcher.Filter = String.Format("(&(objectClass=classSchema)(lDAPDisplayName={0}))", className);
                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    throw new ArgumentException(String.Format("Class {0} is not in the schema", className));
                }
                return GetDirectoryEntry(result.Path, con.UserName, con.Password);
            }
        }

        /// <summary>
        /// Whether the class's schema attribute (e.g. systemMustContain) holds the value.
        /// </summary>
        public static bool IsSupportSchema(string className, string schemaAttribute, string value, Connection con)
        {
            using (DirectoryEntry schema = GetSchemaObject(className, con))
            {
                foreach (object o in schema.Properties[schemaAttribute])
                {
                    if (String.Equals(o as string, value, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The object at the path with the given properties loaded, or null when it does not exist
        /// (067's IPsec migration reads policy objects this way).
        /// </summary>
        public static DirectoryEntry GetDirectoryEntry(string path, string username, string password, string[] propertiesToLoad)
        {
            DirectoryEntry entry = GetDirectoryEntry(path, username, password);
            try
            {
                entry.RefreshCache(propertiesToLoad);
                return entry;
            }
            catch (DirectoryServicesCOMException)
            {
                entry.Dispose();
                return null;
            }
        }

        /// <summary>
        /// The child of parent with the relative name rdn (e.g. "CN=Microsoft"), or null when there
        /// is no such child.
        /// </summary>
        public static DirectoryEntry GetDirectoryEntry(DirectoryEntry parent, string rdn)
        {
            try
            {
                return parent.Children.Find(rdn);
            }
            catch (DirectoryServicesCOMException)
            {
                return null;
            }
        }

        /// <summary>
        /// The user account with the given name ("user", "DOMAIN\\user" or "user@domain") in the
        /// default naming context of the connection's server; null when there is none.
        /// </summary>
        public static DirectoryEntry FindUser(string name, string[] propertiesToLoad, Connection connection)
        {
            string account = name.Substring(name.IndexOf('\\') + 1);
            string filter = String.Format("(&(objectClass=user)(|(sAMAccountName={0})(userPrincipalName={0})))", account);
            using (DirectoryEntry root = GetDCDirectoryEntry(connection.Server, connection.UserName, connection.Password))
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter, propertiesToLoad))
            {
                SearchResult result = searcher.FindOne();
                return result == null ? null : new DirectoryEntryEx(result.Path, connection.UserName, connection.Password);
            }
        }
    }
}
