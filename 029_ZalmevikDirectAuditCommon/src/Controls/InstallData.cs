using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Structure holds installation and database data to be passed via wizard data.
    /// </summary>
    public struct InstallData
    {
        private string              m_name;
        private Guid                m_installId;
        private string              m_installGuidAtDomain;
        private string              m_containerLocation;
        private DatabaseData[]      m_mgntdbs;
        private DatabaseData?       m_bestMatchDatabase;

        /// <summary>
        /// Get installation display name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Get installation id.
        /// </summary>
        public Guid InstallId
        {
            get { return m_installId; }
        }

        /// <summary>
        /// Get installation id@domain.
        /// </summary>
        public string InstallGuidAtDomain
        {
            get { return m_installGuidAtDomain; }
        }

        /// <summary>
        /// Get installation container location.
        /// </summary>
        public string ContainerLocation
        {
            get { return m_containerLocation; }
        }

        /// <summary>
        /// Get management databases data array.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public DatabaseData[] ManagementDatabases
        {
            get { return m_mgntdbs; }
        }

        /// <summary>
        /// Gets the database that best matches the current subnet.
        /// </summary>
        public DatabaseData? BestMatchDatabase
        {
            get { return m_bestMatchDatabase; }
        }

        /// <summary>
        /// Initialize from Installation object.
        /// </summary>
        /// <param name="install">Installation object</param>
        public InstallData(Installation install)
        {
            m_name = install.Name;
            m_installId = install.Id;
            // Invariant culture keeps the text the same on every locale. An object GUID g and a
            // domain d give "g@d".
            m_installGuidAtDomain = string.Format(
                System.Globalization.CultureInfo.InvariantCulture, 
                "{0}@{1}", 
                install.ObjectGuid,
                install.Domain);
            m_containerLocation = install.ContainerLocation;

            // Every management database of the installation is copied, in the order the
            // installation returns them.
            List<DatabaseData> dbs = new List<DatabaseData>();
            foreach (ManagementDatabase mgdb in install.ManagementDatabases)
            {
                dbs.Add(new DatabaseData(mgdb));
            }
            m_mgntdbs = dbs.ToArray();

            // Stays null when the installation finds no management database for the site, so
            // callers must check HasValue.
            m_bestMatchDatabase = null;
            ManagementDatabase database = install.FindSiteManagementDatabase();
            if (database != null)
            {
                m_bestMatchDatabase = new DatabaseData(database);
            }
        }

        /// <summary>
        /// Initialize only with installaton id and name
        /// </summary>
        /// <param name="installationId">Installation guid</param>
        /// <param name="installationName">Installation name</param>
        public InstallData(Guid installationId, string installationName)
        {
            this.m_name = installationName;
            this.m_installId = installationId;
            this.m_installGuidAtDomain = null;
            this.m_containerLocation = null;
            this.m_mgntdbs = null;
            this.m_bestMatchDatabase = null;
        }

        /// <summary>
        /// The list box shows and sorts installations by this text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Compare install data object.
        /// </summary>
        /// <param name="obj">Database data to compare with</param>
        /// <returns>True if equals else false</returns>
        public override bool Equals(object obj)
        {
            // Identity is the installation id alone: the same install loaded twice counts as a
            // duplicate whatever its name. Any object that is not an InstallData compares unequal.
            bool isEquals = false;
            if (obj is InstallData)
            {
                InstallData data = (InstallData)obj;
                isEquals = this.InstallId == data.InstallId;
            }

            return isEquals;
        }

        /// <summary>
        /// Operator Equal (==) to compare install data object
        /// </summary>
        /// <param name="item1">Database data item to compare</param>
        /// <param name="item2">Database data item to compare</param>
        /// <returns>True if equals else false</returns>
        public static bool operator == (InstallData item1, InstallData item2)
        {
            return item1.Equals(item2);
        }

        /// <summary>
        /// Operator Not Equal (!=) to compare install data object
        /// </summary>
        /// <param name="item1">Database data item to compare</param>
        /// <param name="item2">Database data item to compare</param>
        /// <returns>True if equals else false</returns>
        public static bool operator !=(InstallData item1, InstallData item2)
        {
            return !item1.Equals(item2);
        }

        /// <summary>
        /// Hash code method. return install instance id hash code.
        /// </summary>
        /// <returns>Hash code of install instance id</returns>
        public override int GetHashCode()
        {
            // Hashes the same id that Equals compares, so equal values share a hash.
            return this.InstallId.GetHashCode();
        }

        /// <summary>
        /// Trace install data.
        /// </summary>
        public void Trace()
        {
            // Only the best-match database is logged, not the full management database list.
            Log.Verbose("Installation name: {0}", this.Name);
            Log.Verbose("Installation GUID: {0}", this.InstallId);
            Log.Verbose("Installation GUID@domain: {0}", this.InstallGuidAtDomain);
            Log.Verbose("Installation container location: {0}", this.ContainerLocation);

            if (this.BestMatchDatabase.HasValue)
            {
                DatabaseData database = this.BestMatchDatabase.Value;
                Log.Verbose("Server: {0}", database.Server);
                Log.Verbose("Name: {0}", database.Name);
                Log.Verbose("Database: {0}", database.Database);
            }
        }
    }
}
