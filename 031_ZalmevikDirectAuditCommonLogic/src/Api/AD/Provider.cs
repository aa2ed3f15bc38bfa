using System;
using System.Collections.Generic;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    /// <summary>
    /// The Active Directory side of DirectAudit: a connection to one forest, and the
    /// installation and collector service connection points published in it.
    /// </summary>
    public class Provider : IDisposable
    {
        private ADForest m_forest;

        /// <summary>
        /// Connects to the forest of the machine's own domain.
        /// </summary>
        public void Connect()
        {
            Connect((string)null);
        }

        /// <summary>
        /// Connects to the forest of the given domain (or forest) name.
        /// </summary>
        public void Connect(string domain)
        {
            Log.Verbose("Provider connecting to '{0}'", domain);
            Dispose();
            m_forest = ADForest.CreateInstance(domain);
            m_forest.Connect();
        }

        /// <summary>
        /// Uses a forest already connected (for example one picked in the domain browser).
        /// </summary>
        public void Connect(ADForest forest)
        {
            Log.Verbose("Provider using forest '{0}'", forest);
            Dispose();
            m_forest = forest;
        }

        /// <summary>
        /// Where installations are looked for; null: the whole forest.
        /// </summary>
        public DirectoryObject SearchRoot { get; set; }

        /// <summary>
        /// The domain of the forest that the provider is connected to.
        /// </summary>
        public ADDomain Domain
        {
            get { return m_forest.ConnectedDomain; }
        }

        /// <summary>
        /// The connected forest.
        /// </summary>
        public ADForest Forest
        {
            get { return m_forest; }
        }

        /// <summary>
        /// Whether a global catalog of the forest can be found.
        /// </summary>
        public bool GlobalCatalogAvailable
        {
            get
            {
                try
                {
                    return !string.IsNullOrEmpty(m_forest.DefaultGlobalCatalog);
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                    Log.Verbose("No global catalog: {0}", e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// This machine's computer object; null when it is not found.
        /// </summary>
        public DirectoryObject ComputerObject
        {
            get
            {
                string dn = SystemInfo.GetComputerDN();
                return string.IsNullOrEmpty(dn) ? null : m_forest.GetDirectoryObject(DistinguishedName.Get(dn));
            }
        }

        /// <summary>
        /// The objects of every domain of the forest that match the filter.
        /// </summary>
        public IDirectoryObjectCollection Find(SearchFilter filter, params AttributeType[] propertiesToLoad)
        {
            return new FoundObjects(m_forest.Find(filter, propertiesToLoad));
        }

        /// <summary>
        /// Every installation published in the forest.
        /// </summary>
        public IEnumerable<Installation> FindInstallations()
        {
            return LoadInstallations(InstallationFilter());
        }

        /// <summary>
        /// The version-1 DirectAudit installations published in the forest: those whose published
        /// version number is 1.x.
        /// </summary>
        public IEnumerable<Installation> FindV1DirectAudit()
        {
            foreach (Installation installation in FindInstallations())
            {
                System.Version version;
                if (System.Version.TryParse(installation.Version, out version) && version.Major == 1)
                {
                    yield return installation;
                }
            }
        }

        /// <summary>
        /// Whether any installation is published in the forest.
        /// </summary>
        public bool HasInstallation
        {
            get
            {
                foreach (Installation installation in FindInstallations())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The installations published with the given installation id (one for each location).
        /// </summary>
        public IEnumerable<Installation> FindInstallations(Guid installationId)
        {
            return LoadInstallations(SearchFilter.And(
                InstallationFilter(),
                SearchFilter.EqualityMatch(InstallationSchema.InstallGuidAttribute, InstallationSchema.GetInstallIdValue(installationId))));
        }

        /// <summary>
        /// The first installation published under the given name; null when there is none.
        /// </summary>
        public Installation FindInstallation(string name)
        {
            foreach (Installation installation in LoadInstallations(SearchFilter.And(
                InstallationFilter(),
                SearchFilter.EqualityMatch(InstallationSchema.NameAttribute, InstallationSchema.GetInstallNameValue(name)))))
            {
                return installation;
            }
            return null;
        }

        /// <summary>
        /// The installation whose SCP has the given object guid (a group policy names the
        /// installation that way); null when there is none.
        /// </summary>
        public Installation FindSecuredInstallation(Guid objectGuid)
        {
            DirectoryObject directoryObject = m_forest.GetDirectoryObject(objectGuid);
            return directoryObject == null ? null : Installation.Load(directoryObject);
        }

        /// <summary>
        /// The collectors that serve the audit database with the given instance guid.
        /// </summary>
        public IEnumerable<Collector> FindCollectors(Guid databaseGuid)
        {
            SearchFilter filter = SearchFilter.And(
                SearchFilter.IsClass(CollectorSchema.ObjectClass),
                SearchFilter.EqualityMatch(CollectorSchema.VersonAttribute, CollectorSchema.VersionValue),
                SearchFilter.EqualityMatch(CollectorSchema.DatabaseAttribute, CollectorSchema.GetDatabaseGuidValue(databaseGuid)));
            List<Collector> collectors = new List<Collector>();
            foreach (DirectoryObject directoryObject in m_forest.Find(filter, CollectorSchema.ReadAttributes))
            {
                collectors.Add(new Collector(directoryObject));
            }
            return collectors;
        }

        private static SearchFilter InstallationFilter()
        {
            return SearchFilter.And(
                SearchFilter.IsClass(InstallationSchema.ObjectClass),
                SearchFilter.EqualityMatch(InstallationSchema.VersionAttribute, InstallationSchema.VersionValue));
        }

        private IEnumerable<Installation> LoadInstallations(SearchFilter filter)
        {
            List<Installation> installations = new List<Installation>();
            IEnumerable<DirectoryObject> found = SearchRoot != null
                ? (IEnumerable<DirectoryObject>)SearchRoot.Find(SearchScope.Subtree, filter, InstallationSchema.ReadAttributes)
                : m_forest.Find(filter, InstallationSchema.ReadAttributes);
            foreach (DirectoryObject directoryObject in found)
            {
                installations.Add(Installation.Load(directoryObject));
            }
            return installations;
        }

        public void Dispose()
        {
            if (m_forest != null)
            {
                m_forest.Dispose();
                m_forest = null;
            }
        }

        private class FoundObjects : List<DirectoryObject>, IDirectoryObjectCollection
        {
            public FoundObjects(IEnumerable<DirectoryObject> objects) : base(objects)
            {
            }

            public DirectoryObject GetOne()
            {
                if (Count != 1)
                {
                    throw new InvalidOperationException(SafeFormat.Format("{0} objects found where one was expected", Count));
                }
                return this[0];
            }

            public DirectoryObject FirstOne()
            {
                return Count == 0 ? null : this[0];
            }

            public DirectoryObject FirstOne(bool useOnlyCachedValues)
            {
                return FirstOne();
            }

            public void Dispose()
            {
                foreach (DirectoryObject directoryObject in this)
                {
                    directoryObject.Dispose();
                }
            }
        }
    }
}
