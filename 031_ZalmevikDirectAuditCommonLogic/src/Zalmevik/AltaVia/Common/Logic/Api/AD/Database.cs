extern alias gateway;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    #region Database definitions

    /// <summary>
    /// Database attrubute list class definition
    /// </summary>
    internal class DatabaseSchema : Schema<DatabaseAttribute>
    {
        #region Cram keys

        /// <summary>
        /// These keys share the crammed string with AuditDatabaseSchema and ManagementDatabase
        /// keys. Renaming one breaks reading of values already published.
        /// </summary>
        internal const string CRAM_KEY_INSTANCE_GUID = "InstanceGuid";  // Database instance guid
        internal const string CRAM_KEY_INSTANCE_NAME = "InstanceName";  // Database instance name
        internal const string CRAM_KEY_BINDING_INFO = "BindingInfo";    // Database binding information
        internal const string CRAM_KEY_BINDING_TYPE = "BindingType";    // Database binding type
        internal const string CRAM_KEY_SITE_NAME = "SiteName";          // Database binding site
        internal const string CRAM_KEY_SUBNET = "Subnet";               // Database binding subnets

        #endregion Cram keys

        #region Database binding format

        internal const char BINDING_INFO_SEPARATOR = ';';
        internal const char BINDING_INFO_SET = '=';
        internal const string BINDING_INFO_SERVER = "Data Source";
        internal const string BINDING_INFO_DATABASE = "Initial Catalog";
        /// <summary>
        /// Example: server "SQL01" and database "Audit1" give "Data Source=SQL01;Initial
        /// Catalog=Audit1". The names must match what SqlConnectionStringBuilder reads back in
        /// ServerName and DatabaseName.
        /// </summary>
        internal const string BINDING_INFO_FORMAT = "Data Source={0};Initial Catalog={1}";

        #endregion Database binding format

        #region Constructor

        /// <summary>
        /// Constructs the attribute list
        /// </summary>
        public DatabaseSchema() : base()
        {
            AddDefinition(DatabaseAttribute.InstanceGuid, CRAM_KEY_INSTANCE_GUID);
            AddDefinition(DatabaseAttribute.InstanceName, CRAM_KEY_INSTANCE_NAME);
            AddDefinition(DatabaseAttribute.BindingInfo, CRAM_KEY_BINDING_INFO);
            AddDefinition(DatabaseAttribute.BindingType, CRAM_KEY_BINDING_TYPE);
            AddDefinition(DatabaseAttribute.SiteName, CRAM_KEY_SITE_NAME);
            AddDefinition(DatabaseAttribute.Subnet, CRAM_KEY_SUBNET);
        }
        #endregion Constructor
    }

    #endregion Database definitions

    /// <summary>
    /// Database
    /// </summary>
    public class Database
    {
        #region SiteCollection

        /// <summary>
        /// Collection of site/subnets - To allow foreach enumeration
        /// </summary>
        private class SiteCollection : IEnumerable<Site>
        {
            #region Variables

            /// <summary>
            /// Cram site list
            /// </summary>
            private String[] m_sites;

            /// <summary>
            /// Site type
            /// </summary>
            private GatewayDatabase.SiteType m_type;

            #endregion Variables

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="sites">The sites to be used</param>
            /// <param name="type">The site type</param>
            public SiteCollection(String[] sites, GatewayDatabase.SiteType type)
            {
                m_sites = sites;
                m_type = type;
            }

            #endregion Constructor

            #region IEnumerable<Site> Members

            /// <summary>
            /// GetEnumerator
            /// </summary>
            /// <returns>Site Enumerator</returns>
            public IEnumerator<Site> GetEnumerator()
            {
                // Sites are loaded through Site.Load on every enumeration, not cached. A null
                // array throws NullReferenceException on the first MoveNext, not in the
                // constructor.
                foreach ( String site in m_sites)
                {
                    yield return Site.Load(site, m_type);
                }
                yield break;
            }

            #endregion IEnumerable<Site> Members

            #region IEnumerable Members

            /// <summary>
            /// GetEnumerator
            /// </summary>
            /// <returns>Enumerator</returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion IEnumerable Members
        }
        #endregion SiteCollection

        #region Operations

        #region Load
        internal static Database Load(DirectoryService ds, string crammedDatabase)
        {
            // A plain Database is built only to learn the type, so the string is parsed once here
            // and again by the subtype constructor. The first object is discarded.
            Database database = new Database(ds, crammedDatabase);
            switch (database.Type)
            {
                case DatabaseType.Management:
                    database = new ManagementDatabase(ds, crammedDatabase);
                    break;
                case DatabaseType.Audit:
                    database = new AuditDatabase(ds, crammedDatabase);
                    break;
                // Any type other than Management or Audit yields null, including an int with no
                // enum member, so callers must check the result.
                default:
                    database = null;
                    break;
            }
            return database;
        }

        #endregion Load

        #endregion Operations

        #region Variables

        /// <summary>
        /// Directory service
        /// </summary>
        private DirectoryService m_ds;

        /// <summary>
        /// Database instance guid
        /// </summary>
        private Guid m_guid;

        /// <summary>
        /// Database instance name
        /// </summary>
        private String m_name;

        /// <summary>
        /// Database type
        /// </summary>
        private GatewayDatabase.DatabaseType m_type;

        /// <summary>
        /// Database binding information
        /// </summary>
        private String m_bindingInfo;

        /// <summary>
        /// Active Directory site
        /// </summary>
        private SiteCollection m_sites;

        /// <summary>
        /// Active Directory subnet
        /// </summary>
        private SiteCollection m_subnets;

        /// <summary>
        /// Database attribute information
        /// </summary>
        private readonly DatabaseSchema m_schema = new DatabaseSchema();

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Protected constructor
        /// </summary>
        /// <param name="ds">Directory service.</param>
        /// <param name="crammedDatabase">Cram string</param>
        protected Database(DirectoryService ds, string crammedDatabase)
        {
            m_ds = ds;

            // Read the global data
            m_guid = m_schema.GetValue<Guid>(crammedDatabase, DatabaseAttribute.InstanceGuid);
            m_name = m_schema.GetValue<String>(crammedDatabase, DatabaseAttribute.InstanceName);
            m_bindingInfo = m_schema.GetValue<String>(crammedDatabase, DatabaseAttribute.BindingInfo);
            // The cast does not validate the value. An unknown number passes through and makes
            // Load return null.
            m_type = (DatabaseType)m_schema.GetValue<int>(crammedDatabase, DatabaseAttribute.BindingType);

            // Read site/subnet
            String[] sites = m_schema.GetValue<String[]>(crammedDatabase, DatabaseAttribute.SiteName);
            m_sites = new SiteCollection(sites, GatewayDatabase.SiteType.ADSite);

            String[] subnets = m_schema.GetValue<String[]>(crammedDatabase, DatabaseAttribute.Subnet);
            m_subnets = new SiteCollection(subnets, GatewayDatabase.SiteType.Subnet);
        }

        #endregion Constructor

        #region Properties

        #region Guid

        /// <summary>
        /// Gets database guid
        /// </summary>
        public Guid Guid
        {
            get
            {
                return m_guid;
            }
        }

        #endregion Guid

        #region DirectoryService

        /// <summary>
        /// Gets the directory service
        /// </summary>
        protected DirectoryService DirectoryService
        {
            get
            {
                return m_ds;
            }
        }

        #endregion DirectoryService

        #region Name

        /// <summary>
        /// Gets the database instance friendly name
        /// </summary>
        public String Name
        {
            get
            {
                return m_name;
            }
        }
        #endregion Name

        #region ServerName

        /// <summary>
        /// Gets the database server name
        /// </summary>
        public String ServerName
        {
            get
            {
                // The binding string is parsed again on every read. A malformed string throws
                // here, on first access, rather than in the constructor.
                SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder(m_bindingInfo);
                return sqlConnStrBuilder.DataSource;
            }
        }

        #endregion ServerName

        #region DatabaseName

        /// <summary>
        /// Gets the database name
        /// </summary>
        public String DatabaseName
        {
            get
            {
                SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder(m_bindingInfo);
                return sqlConnStrBuilder.InitialCatalog;
            }
        }

        #endregion DatabaseName

        #region BindingInfo

        /// <summary>
        /// Gets the database binding information 
        /// </summary>
        public String BindingInfo
        {
            get
            {
                return m_bindingInfo;
            }
        }

        #endregion BindingInfo

        #region AdditionalConnectionParameters

        /// <summary>
        /// The connection parameters of the binding other than its server and database (null:
        /// none)
        /// </summary>
        public String AdditionalConnectionParameters
        {
            get
            {
                // This is recomputed from the binding string on every read.
                return DB.Database.ExtractAdditionalConnectionParameters(m_bindingInfo);
            }
        }

        #endregion AdditionalConnectionParameters

        #region Type

        /// <summary>
        /// Gets the database type
        /// </summary>
        public DatabaseType Type
        {
            get
            {
                return m_type;
            }
        }

        #endregion Type

        #region ADSites

        /// <summary>
        /// Gets the sites collection
        /// </summary>
        public IEnumerable<Site> ADSites
        {
            get
            {
                return m_sites;
            }
        }

        #endregion ADSites

        #region Subnets

        /// <summary>
        /// Gets the subnet collection
        /// </summary>
        public IEnumerable<Site> Subnets
        {
            get
            {
                return m_subnets;
            }
        }

        #endregion Subnets

        #endregion Properties
    }
}
