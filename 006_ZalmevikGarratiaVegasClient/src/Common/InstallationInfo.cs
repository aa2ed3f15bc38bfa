using System;
using System.Collections.Generic;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// A Vegas installation as published in Active Directory: its service connection point,
    /// found by object guid, by installation id or by name, and the service instances (audit
    /// stores) it lists.
    /// </summary>
    public class InstallationInfo
    {
        internal const string VERSION_KEYWORD = "Version:Zalmevik.Vegas.Installation.1";
        private const string INSTALLATION_ID = "InstallationId";
        private const string INSTALLATION_NAME = "InstallationName";
        private const string DISABLE_VIDEO_AUDIT = "DisableVideoAudit";
        private const string AUDIT_DATABASE_TYPE = "1";

        private readonly DirectoryObject m_installation;
        private readonly Dictionary<string, List<string>> m_values;

        /// <summary>
        /// The installation whose SCP has this object guid (in the domain the guid names).
        /// </summary>
        public InstallationInfo(AdGuid installationGuid)
            : this(installationGuid.DomainName,
                   SearchFilter.EqualityMatch(AttributeType.ObjectGuid, installationGuid.Guid.ToByteArray()),
                   "Guid " + installationGuid.Guid)
        {
        }

        /// <summary>
        /// The installation with this id, looked for in the computer's forest.
        /// </summary>
        public InstallationInfo(string installationId)
            : this(installationId, false)
        {
        }

        /// <summary>
        /// The installation with this name (byName) or id, looked for in the computer's forest.
        /// </summary>
        public InstallationInfo(string installation, bool byName)
            : this(null,
                   SearchFilter.And(SearchFilter.EqualityMatch(AttributeType.Keywords, VERSION_KEYWORD),
                                    SearchFilter.EqualityMatch(AttributeType.Keywords, (byName ? INSTALLATION_NAME : INSTALLATION_ID) + ":" + installation)),
                   (byName ? "name '" : "id '") + installation + "'")
        {
        }

        private InstallationInfo(string domainName, SearchFilter filter, string description)
        {
            ADForest forest = ADForest.CreateInstance(string.IsNullOrEmpty(domainName) ? null : domainName);
            forest.Connect();
            List<DirectoryObject> found = new List<DirectoryObject>(forest.Find(filter,
                AttributeType.Keywords, AttributeType.Url, AttributeType.ServiceBindingInformation, AttributeType.DistinguishedName));
            if (found.Count == 0)
            {
                throw new NotFoundException(SafeFormat.Format("Installation with {0} could not be found", description));
            }
            m_installation = found[0];
            m_values = Decode(m_installation, AttributeType.Keywords, AttributeType.Url);
            Log.Verbose("Installation SCP {0}", m_installation.DN);
        }

        public string Name
        {
            get { return GetValue(m_values, INSTALLATION_NAME); }
        }

        public string Id
        {
            get { return GetValue(m_values, INSTALLATION_ID); }
        }

        public bool DisableVideoAudit
        {
            get
            {
                bool disabled;
                return bool.TryParse(GetValue(m_values, DISABLE_VIDEO_AUDIT), out disabled) && disabled;
            }
        }

        /// <summary>
        /// The instances of the installation: its SCP's binding information holds one crammed
        /// entry ("Key:Value|Key:Value...", values URI-escaped) per database, and the audit
        /// databases (BindingType 1) are the instances. defaultInstance is the only one, or else the
        /// one whose sites hold this computer's AD site; belongsToDeletedObject tells that the
        /// installation object is in the deleted objects container.
        /// </summary>
        public List<Instance> GetInstances(out Instance defaultInstance, out bool belongsToDeletedObject, bool logScope)
        {
            belongsToDeletedObject = m_installation.DN.ToString().IndexOf("CN=Deleted Objects", StringComparison.OrdinalIgnoreCase) >= 0;
            List<Instance> instances = new List<Instance>();
            string[] databases = m_installation.Properties[AttributeType.ServiceBindingInformation];
            foreach (string crammed in databases ?? new string[0])
            {
                Dictionary<string, List<string>> values = Decode(crammed.Split('|'));
                if (GetValue(values, "BindingType") == AUDIT_DATABASE_TYPE)
                {
                    instances.Add(new Instance(values));
                }
            }

            defaultInstance = instances.Count == 1 ? instances[0] : null;
            if (defaultInstance == null)
            {
                string site = null;
                try
                {
                    site = AdSite.GetCurrent().Name;
                }
                catch (Exception e)
                {
                    Log.Verbose("Unable to read the computer's AD site: {0}", e.Message);
                }
                defaultInstance = instances.Find(instance => instance.InScope(site));
            }
            if (logScope)
            {
                Log.Verbose("Installation '{0}': {1} instance(s), default {2}", Name, instances.Count,
                            defaultInstance == null ? "<none>" : defaultInstance.Name);
            }
            return instances;
        }

        /// <summary>
        /// The instance serving this computer.
        /// </summary>
        public Instance GetInstance()
        {
            Instance defaultInstance;
            bool belongsToDeletedObject;
            GetInstances(out defaultInstance, out belongsToDeletedObject, false);
            if (defaultInstance == null)
            {
                throw new NotFoundException(SafeFormat.Format("Installation '{0}' has no instance for this computer", Name));
            }
            return defaultInstance;
        }

        /// <summary>
        /// The "Key:Value" entries of the attributes, by key (a key may repeat).
        /// </summary>
        internal static Dictionary<string, List<string>> Decode(DirectoryObject directoryObject, params AttributeType[] attributes)
        {
            List<string> entries = new List<string>();
            foreach (AttributeType attribute in attributes)
            {
                string[] values = directoryObject.Properties[attribute];
                entries.AddRange(values ?? new string[0]);
            }
            return Decode(entries);
        }

        /// <summary>
        /// "Key:Value" entries by key; crammed values are URI-escaped.
        /// </summary>
        private static Dictionary<string, List<string>> Decode(IEnumerable<string> entries)
        {
            Dictionary<string, List<string>> values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in entries)
            {
                int separator = entry.IndexOf(':');
                if (separator <= 0)
                {
                    continue;
                }
                string key = entry.Substring(0, separator);
                if (!values.ContainsKey(key))
                {
                    values[key] = new List<string>();
                }
                values[key].Add(Uri.UnescapeDataString(entry.Substring(separator + 1)));
            }
            return values;
        }

        internal static string GetValue(Dictionary<string, List<string>> values, string key)
        {
            List<string> list;
            return values.TryGetValue(key, out list) ? list[0] : null;
        }
    }

    /// <summary>
    /// A service instance of an installation (a DirectAudit audit store, one crammed database
    /// entry of the installation SCP): its identity, its scope (AD sites and subnets) and the
    /// computers trusted as agents and servers.
    /// </summary>
    public class Instance
    {
        private readonly Dictionary<string, List<string>> m_values;

        internal Instance(Dictionary<string, List<string>> values)
        {
            m_values = values;
        }

        public string Name
        {
            get { return InstallationInfo.GetValue(m_values, "InstanceName"); }
        }

        public string Guid
        {
            get { return InstallationInfo.GetValue(m_values, "InstanceGuid"); }
        }

        public bool AgentSiteAffinity
        {
            get
            {
                bool affinity;
                return bool.TryParse(InstallationInfo.GetValue(m_values, "AgentSiteAffinity"), out affinity) && affinity;
            }
        }

        public string[] TrustedAgents
        {
            get { return GetList("TrustedAgents"); }
        }

        public string[] TrustedServers
        {
            get { return GetList("TrustedServers"); }
        }

        internal bool InScope(string site)
        {
            return !string.IsNullOrEmpty(site) &&
                Array.Exists(GetList("SiteName"), name => string.Equals(name, site, StringComparison.OrdinalIgnoreCase));
        }

        private string[] GetList(string key)
        {
            List<string> list;
            return m_values.TryGetValue(key, out list) ? list.ToArray() : new string[0];
        }
    }
}
