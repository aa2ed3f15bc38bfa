// Stands in for the DirectControl zone API (Zalmevik.DirectControl.API): hierarchical zones, their
// roles, the computers joined to them and the computers' role assignments, read from and written to
// the directory the Cims connection binds to. The layout it reads:
//   zone             container, displayName "$CimsZoneVersionN" (6, 7 and 9 are hierarchical),
//                    description, keywords "parentLink:<parent zone DN>"
//   role             msDS-AzTask under CN=Authorization,<zone>: cn (name), description,
//                    msDS-AzApplicationData (SystemRight flags, decimal), msDS-OperationsForAzTask
//   zone computer    serviceConnectionPoint under CN=Computers,<zone>: cn (name), keywords
//                    "dnsName:<fqdn>", "computerType:Windows|Unix", "workflowVersion:<n>";
//                    managedBy (the AD computer account)
//   role assignment  msDS-AzRole under the zone computer: msDS-MembersForAzRole (trustee DN),
//                    msDS-TasksForAzRole (role DN), msDS-AzApplicationData "Start:<ticks>|End:<ticks>" (UTC)
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using Zalmevik.DirectControl.API.Dz;

namespace Zalmevik.DirectControl.API
{
    public enum ComputerType
    {
        Windows,
        Unix
    }

    public interface IZone
    {
        string Key { get; }
        string Name { get; }
        string FullName { get; }
        string Description { get; }
        bool IsHierarchical { get; }
        AdsiObject AdsiInterface { get; }
        DirectoryEntry GetDirectoryEntry();
    }

    public interface IHierarchicalZone : IZone
    {
        IRole GetRole(string name);
    }

    public interface IRole
    {
        string Name { get; }
        string Description { get; }
        IZone Zone { get; }
        Guid Guid { get; }
    }

    public interface IComputer
    {
        string Name { get; }
        ComputerType Type { get; }
        IZone Zone { get; }
        DirectoryEntry GetDirectoryEntry();
    }

    public interface IHierarchicalZoneComputer : IComputer
    {
        int WorkflowVersion { get; }
        bool IsOrphan { get; }
        bool IsOrphanZone { get; }
        IRoleAssignment AddRoleAssignment();
        IEnumerable<IRoleAssignment> GetRoleAssignments();
    }

    public interface IRoleAssignment
    {
        Guid Id { get; }
        string TrusteeDn { get; set; }
        IRole Role { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        bool IsRoleOrphaned { get; }
        void Commit(bool refresh);
        void Delete();
    }

    /// <summary>
    /// The ADSI view of an object: attribute values by name.
    /// </summary>
    public class AdsiObject
    {
        private readonly DirectoryEntry m_entry;

        internal AdsiObject(DirectoryEntry entry)
        {
            m_entry = entry;
        }

        public object Get(string name)
        {
            if (string.Equals(name, "distinguishedName", StringComparison.OrdinalIgnoreCase))
            {
                return ZoneObject.DnOf(m_entry);
            }
            return m_entry.Properties[name].Value;
        }
    }

    /// <summary>
    /// One "name:value" entry of a crammed (multi-valued "name:value") attribute.
    /// </summary>
    public class CrammedAttribute
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// The entry one attribute value holds; none when the value has no "name:" part.
        /// </summary>
        public static IEnumerable<CrammedAttribute> Decode(string value)
        {
            int pos = value == null ? -1 : value.IndexOf(':');
            if (pos > 0)
            {
                yield return new CrammedAttribute { Name = value.Substring(0, pos), Value = value.Substring(pos + 1) };
            }
        }
    }

    public class User
    {
        private readonly DirectoryEntry m_entry;

        internal User(DirectoryEntry entry)
        {
            m_entry = entry;
        }

        public string UserPrincipalName
        {
            get { return (string)m_entry.Properties["userPrincipalName"].Value; }
        }
    }

    /// <summary>
    /// What every zone object shares: its entry, bound through the connection.
    /// </summary>
    public abstract class ZoneObject
    {
        internal static readonly string[] HierarchicalZoneVersions = { "$CimsZoneVersion6", "$CimsZoneVersion7", "$CimsZoneVersion9" };
        internal const string ZoneVersionPrefix = "$CimsZoneVersion";

        protected ZoneObject(Cims cims, DirectoryEntry entry)
        {
            Cims = cims;
            Entry = entry;
        }

        internal Cims Cims { get; private set; }
        internal DirectoryEntry Entry { get; private set; }
        internal string Dn { get { return DnOf(Entry); } }

        public DirectoryEntry GetDirectoryEntry()
        {
            return Entry;
        }

        public AdsiObject AdsiInterface
        {
            get { return new AdsiObject(Entry); }
        }

        protected string Read(string attribute)
        {
            return Entry.Properties[attribute].Value as string;
        }

        protected string Keyword(string name)
        {
            return Entry.Properties["keywords"].OfType<string>().SelectMany(CrammedAttribute.Decode)
                .Where(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)).Select(a => a.Value).FirstOrDefault();
        }

        internal static bool IsZone(DirectoryEntry entry)
        {
            var version = entry.Properties["displayName"].Value as string;
            return version != null && version.StartsWith(ZoneVersionPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The DN of an entry: its distinguishedName, or the DN part of its path where the server
        /// gives no such attribute.
        /// </summary>
        internal static string DnOf(DirectoryEntry entry)
        {
            return entry.Properties["distinguishedName"].Value as string ?? DnOfPath(entry.Path);
        }

        internal static string DnOfPath(string path)
        {
            if (path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring("LDAP://".Length);
                int slash = path.IndexOf('/');
                if (slash >= 0)
                {
                    path = path.Substring(slash + 1);
                }
            }
            return path;
        }

        /// <summary>
        /// "example.test/Zones/Global" for CN=Global,CN=Zones,DC=example,DC=test.
        /// </summary>
        internal static string CanonicalName(string dn)
        {
            var rdns = dn.Split(',').Select(r => r.Trim()).ToList();
            var domain = string.Join(".", rdns.Where(r => r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(r => r.Substring(3)));
            var names = rdns.Where(r => !r.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(r => r.Substring(r.IndexOf('=') + 1)).Reverse();
            return string.Join("/", new[] { domain }.Concat(names));
        }

        internal static Guid GuidOf(DirectoryEntry entry)
        {
            var bytes = entry.Properties["objectGUID"].Value as byte[];
            return bytes != null ? new Guid(bytes) : Guid.Empty;
        }
    }

    public class Zone : ZoneObject, IHierarchicalZone
    {
        internal Zone(Cims cims, DirectoryEntry entry) : base(cims, entry)
        {
        }

        public string Key { get { return Dn; } }
        public string Name { get { return Read("cn"); } }
        public string FullName { get { return CanonicalName(Dn); } }
        public string Description { get { return Read("description"); } }

        public bool IsHierarchical
        {
            get { return HierarchicalZoneVersions.Contains(Read("displayName")); }
        }

        /// <summary>
        /// The zone named by this zone's parentLink keyword; null for a top zone.
        /// </summary>
        public Zone Parent
        {
            get
            {
                var parentDn = Keyword("parentLink");
                return string.IsNullOrEmpty(parentDn) ? null : new Zone(Cims, Cims.GetEntry(parentDn));
            }
        }

        public IRole GetRole(string name)
        {
            var searcher = Searcher.RoleSearcher.Create(Cims);
            searcher.InZone(this);
            searcher.NameEquals(name);
            return searcher.FindOne();
        }
    }

    internal class ZoneComputer : ZoneObject, IHierarchicalZoneComputer
    {
        internal ZoneComputer(Cims cims, DirectoryEntry entry) : base(cims, entry)
        {
        }

        public string Name { get { return Keyword("dnsName") ?? Read("cn"); } }

        public ComputerType Type
        {
            get { return string.Equals(Keyword("computerType"), "Unix", StringComparison.OrdinalIgnoreCase) ? ComputerType.Unix : ComputerType.Windows; }
        }

        public int WorkflowVersion
        {
            get { int version; return int.TryParse(Keyword("workflowVersion"), out version) ? version : 0; }
        }

        /// <summary>
        /// The zone the computer is joined to: the object above its Computers container.
        /// </summary>
        public IZone Zone
        {
            get
            {
                var zoneDn = Dn.Substring(Dn.IndexOf(",CN=Computers,", StringComparison.OrdinalIgnoreCase) + ",CN=Computers,".Length);
                var entry = Cims.GetEntry(zoneDn);
                return IsZone(entry) ? new Zone(Cims, entry) : null;
            }
        }

        public bool IsOrphanZone
        {
            get { return Zone == null; }
        }

        /// <summary>
        /// The zone computer no longer has its AD computer account.
        /// </summary>
        public bool IsOrphan
        {
            get { return Account() == null; }
        }

        /// <summary>
        /// The AD computer account (its userAccountControl is what callers read).
        /// </summary>
        public new DirectoryEntry GetDirectoryEntry()
        {
            return Account() ?? Entry;
        }

        private DirectoryEntry Account()
        {
            var dn = Read("managedBy");
            if (string.IsNullOrEmpty(dn))
            {
                return null;
            }
            var account = Cims.GetEntry(dn);
            try
            {
                return account.Properties["objectClass"].Count > 0 ? account : null;
            }
            catch (DirectoryServicesCOMException)
            {
                return null;
            }
        }

        public IRoleAssignment AddRoleAssignment()
        {
            return new RoleAssignment(Cims, this, null);
        }

        public IEnumerable<IRoleAssignment> GetRoleAssignments()
        {
            var searcher = Searcher.RoleAssignmentSearcher.Create(Cims);
            searcher.InComputer(this);
            return searcher.FindAll();
        }
    }

    internal class RoleAssignment : IRoleAssignment
    {
        private readonly Cims m_cims;
        private readonly ZoneComputer m_computer;
        private DirectoryEntry m_entry;

        internal RoleAssignment(Cims cims, ZoneComputer computer, DirectoryEntry entry)
        {
            m_cims = cims;
            m_computer = computer;
            m_entry = entry;
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MaxValue;
            if (entry != null)
            {
                TrusteeDn = entry.Properties["msDS-MembersForAzRole"].Value as string;
                var roleDn = entry.Properties["msDS-TasksForAzRole"].Value as string;
                if (!string.IsNullOrEmpty(roleDn))
                {
                    var roleEntry = cims.GetEntry(roleDn);
                    IsRoleOrphaned = roleEntry.Properties["objectClass"].Count == 0;
                    Role = IsRoleOrphaned ? null : new Role(cims, roleEntry);
                }
                foreach (var time in ((entry.Properties["msDS-AzApplicationData"].Value as string) ?? "").Split('|').SelectMany(CrammedAttribute.Decode))
                {
                    var value = new DateTime(long.Parse(time.Value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    if (time.Name == "Start") StartTime = value;
                    else if (time.Name == "End") EndTime = value;
                }
            }
        }

        public Guid Id { get { return m_entry == null ? Guid.Empty : ZoneObject.GuidOf(m_entry); } }
        public string TrusteeDn { get; set; }
        public IRole Role { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsRoleOrphaned { get; private set; }

        /// <summary>
        /// Writes the assignment: a new one is created under the computer.
        /// </summary>
        public void Commit(bool refresh)
        {
            if (m_entry == null)
            {
                var name = Guid.NewGuid().ToString();
                m_entry = m_computer.Entry.Children.Add("CN=" + name, "msDS-AzRole");
                // Set as well as named: Mono's Children.Add does not pass the class on.
                m_entry.Properties["objectClass"].Value = "msDS-AzRole";
                m_entry.Properties["cn"].Value = name;
            }
            m_entry.Properties["msDS-MembersForAzRole"].Value = TrusteeDn;
            m_entry.Properties["msDS-TasksForAzRole"].Value = ((Role)Role).Dn;
            m_entry.Properties["msDS-AzApplicationData"].Value = string.Format(CultureInfo.InvariantCulture, "Start:{0}|End:{1}", StartTime.Ticks, EndTime.Ticks);
            m_entry.CommitChanges();
            if (refresh)
            {
                m_entry.RefreshCache();
            }
        }

        public void Delete()
        {
            m_entry.DeleteTree();
        }
    }
}

namespace Zalmevik.DirectControl.API.Dz
{
    [Flags]
    public enum SystemRight
    {
        None = 0,
        Unix_Zone_Login = 0x1,
        Unix_Local_Login = 0x2,
        Unix_Zone_Admin = 0x4,
        Windows_Zone_Login = 0x8,
        Windows_Local_Login = 0x10,
        Windows_Zone_Admin = 0x20
    }

    public class Role : ZoneObject, IRole
    {
        internal Role(Cims cims, DirectoryEntry entry) : base(cims, entry)
        {
        }

        public string Name { get { return Read("cn"); } }
        public string Description { get { return Read("description"); } }
        public Guid Guid { get { return GuidOf(Entry); } }

        /// <summary>
        /// The zone whose Authorization container holds the role.
        /// </summary>
        public IZone Zone
        {
            get
            {
                int at = Dn.IndexOf(",CN=Authorization,", StringComparison.OrdinalIgnoreCase);
                return at < 0 ? null : new Zone(Cims, Cims.GetEntry(Dn.Substring(at + ",CN=Authorization,".Length)));
            }
        }

        public SystemRight SystemRights
        {
            get { int rights; return int.TryParse(Read("msDS-AzApplicationData"), out rights) ? (SystemRight)rights : SystemRight.None; }
        }

        /// <summary>
        /// The role grants rights (operations) beyond its system rights.
        /// </summary>
        public bool HasVisibleRight
        {
            get { return Entry.Properties["msDS-OperationsForAzTask"].Count > 0; }
        }
    }
}

namespace Zalmevik.DirectControl.API.Searcher
{
    /// <summary>
    /// An LDAP search the typed searchers add conditions to.
    /// </summary>
    public abstract class ObjectSearcher<T>
    {
        private readonly List<string> m_conditions = new List<string>();

        protected ObjectSearcher(Cims cims, string objectClass)
        {
            Cims = cims;
            m_conditions.Add("(objectClass=" + objectClass + ")");
        }

        protected Cims Cims { get; private set; }

        /// <summary>
        /// The DN searched below; the connection's default naming context when unset.
        /// </summary>
        protected string BaseDn { get; set; }

        protected void Add(string condition)
        {
            m_conditions.Add(condition);
        }

        protected static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        protected abstract T Create(DirectoryEntry entry);

        public IEnumerable<T> FindAll()
        {
            var baseDn = BaseDn ?? DefaultNamingContext();
            var list = new List<T>();
            // The root and the searcher stay open: the entries found may read through their
            // connection (Mono's do).
            var searcher = new DirectorySearcher(Cims.GetEntry(baseDn), "(&" + string.Concat(m_conditions) + ")");
            using (var results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    list.Add(Create(result.GetDirectoryEntry()));
                }
            }
            return list;
        }

        /// <summary>
        /// The server's default naming context, from its root DSE: bound as RootDSE (ADSI), or read
        /// by a base search of the server root where the LDAP client cannot bind RootDSE (Mono's),
        /// whose first naming context is then the default.
        /// </summary>
        private string DefaultNamingContext()
        {
            try
            {
                using (var rootDse = Cims.GetEntry("RootDSE"))
                {
                    return (string)rootDse.Properties["defaultNamingContext"].Value;
                }
            }
            catch (Exception)
            {
                var searcher = new DirectorySearcher(Cims.GetEntry(""), "(objectClass=*)", new[] { "namingContexts" }, SearchScope.Base);
                return (string)searcher.FindOne().Properties["namingContexts"][0];
            }
        }

        public T FindOne()
        {
            return FindAll().FirstOrDefault();
        }
    }

    public class ZoneSearcher : ObjectSearcher<IZone>
    {
        private ZoneSearcher(Cims cims) : base(cims, "container")
        {
            Add("(displayName=" + ZoneObject.ZoneVersionPrefix + "*)");
        }

        public static ZoneSearcher Create(Cims session)
        {
            return new ZoneSearcher(session);
        }

        /// <summary>
        /// Only the zones of the given domain ("example.test" searches DC=example,DC=test).
        /// </summary>
        public ZoneSearcher InForest(string domain)
        {
            BaseDn = "DC=" + string.Join(",DC=", domain.Split('.'));
            return this;
        }

        public ZoneSearcher KeyEquals(string key)
        {
            BaseDn = key;
            return this;
        }

        public ZoneSearcher NameEquals(string name)
        {
            Add("(cn=" + Escape(name) + ")");
            return this;
        }

        protected override IZone Create(DirectoryEntry entry)
        {
            return new Zone(Cims, entry);
        }
    }

    public class RoleSearcher : ObjectSearcher<Role>
    {
        private RoleSearcher(Cims cims) : base(cims, "msDS-AzTask")
        {
        }

        public static RoleSearcher Create(Cims session)
        {
            return new RoleSearcher(session);
        }

        public RoleSearcher InZone(IZone zone)
        {
            BaseDn = "CN=Authorization," + ((Zone)zone).Dn;
            return this;
        }

        public RoleSearcher NameEquals(string name)
        {
            Add("(cn=" + Escape(name) + ")");
            return this;
        }

        protected override Role Create(DirectoryEntry entry)
        {
            return new Role(Cims, entry);
        }
    }

    public class ComputerSearcher : ObjectSearcher<IComputer>
    {
        private ComputerSearcher(Cims cims) : base(cims, "serviceConnectionPoint")
        {
        }

        public static ComputerSearcher Create(Cims session)
        {
            return new ComputerSearcher(session);
        }

        /// <summary>
        /// The computer by its name or DNS name.
        /// </summary>
        public ComputerSearcher NameEquals(string name)
        {
            Add("(|(cn=" + Escape(name) + ")(keywords=dnsName:" + Escape(name) + "))");
            return this;
        }

        /// <summary>
        /// The computers of the zones in the given domain.
        /// </summary>
        public ComputerSearcher ZoneDomainEquals(string domain)
        {
            BaseDn = "DC=" + string.Join(",DC=", domain.Split('.'));
            return this;
        }

        protected override IComputer Create(DirectoryEntry entry)
        {
            return new ZoneComputer(Cims, entry);
        }
    }

    public class RoleAssignmentSearcher : ObjectSearcher<IRoleAssignment>
    {
        private ZoneComputer m_computer;

        private RoleAssignmentSearcher(Cims cims) : base(cims, "msDS-AzRole")
        {
        }

        public static RoleAssignmentSearcher Create(Cims session)
        {
            return new RoleAssignmentSearcher(session);
        }

        public RoleAssignmentSearcher InComputer(IComputer computer)
        {
            m_computer = (ZoneComputer)computer;
            BaseDn = m_computer.Dn;
            return this;
        }

        public RoleAssignmentSearcher AdTrusteeEquals(string trusteeDn)
        {
            Add("(msDS-MembersForAzRole=" + Escape(trusteeDn) + ")");
            return this;
        }

        public RoleAssignmentSearcher Role(Role role)
        {
            Add("(msDS-TasksForAzRole=" + Escape(role.Dn) + ")");
            return this;
        }

        protected override IRoleAssignment Create(DirectoryEntry entry)
        {
            return new RoleAssignment(Cims, m_computer, entry);
        }
    }
}
