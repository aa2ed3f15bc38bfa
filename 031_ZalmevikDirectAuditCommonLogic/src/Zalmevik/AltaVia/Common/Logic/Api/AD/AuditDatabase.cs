extern alias gateway;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    #region Database definitions

    /// <summary>
    /// Audit database attrubute
    /// </summary>
    internal class AuditDatabaseSchema : Schema<AuditDatabaseAttribute>
    {
        #region Cram keys

        /// <summary>
        /// Audit database binding information key
        /// </summary>
        internal const string CRAM_KEY_NON_ACTIVE_BINDINGINFO = "NonActiveBindingInfo";

        /// <summary>
        /// Trusted agent key
        /// </summary>
        internal const string CRAM_KEY_TRUSTED_AGENT = "TrustedAgents";

        /// <summary>
        /// Trusted collector key
        /// </summary>
        internal const string CRAM_KEY_TRUSTED_COLLECTOR = "TrustedServers";

        /// <summary>
        /// The agent systems (Windows, Unix or both) the audit store takes
        /// </summary>
        internal const string CRAM_KEY_SYSTEM_TYPE_AFFINITY = "SystemTypeAffinity";

        #endregion Cram keys

        #region Constructor

        /// <summary>
        /// Constructs the attribute list
        /// </summary>
        public AuditDatabaseSchema()
            : base()
        {
            // Each attribute maps to a cram key in the same crammed string the base Database
            // reads. These keys must stay distinct from the DatabaseSchema keys, or both schemas
            // would read the same value.
            AddDefinition(AuditDatabaseAttribute.NonActiveBindingInfo, CRAM_KEY_NON_ACTIVE_BINDINGINFO);
            AddDefinition(AuditDatabaseAttribute.TrustedAgent, CRAM_KEY_TRUSTED_AGENT);
            AddDefinition(AuditDatabaseAttribute.TrustedCollector, CRAM_KEY_TRUSTED_COLLECTOR);
            AddDefinition(AuditDatabaseAttribute.SystemTypeAffinity, CRAM_KEY_SYSTEM_TYPE_AFFINITY);
        }

        #endregion Constructor
    }

    #endregion Database definitions

    /// <summary>
    /// Audit database
    /// </summary>
    public class AuditDatabase : Database
    {
        #region NonActiveDatabaseCollection

        /// <summary>
        /// Collection of non active databases - To allow foreach
        /// </summary>
        private class NonActiveDatabaseCollection : IEnumerable<NonActiveAuditDatabase>
        {
            #region Variables

            /// <summary>
            /// Directory service
            /// </summary>
            private DirectoryService m_ds;

            /// <summary>
            /// Cram binding information list
            /// </summary>
            private String[] m_nonActiveBindingInfos;

            #endregion Variables

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="ds">Directory service</param>
            /// <param name="nonActiveBindingInfos">Non active binding string</param>
            public NonActiveDatabaseCollection(DirectoryService ds, String[] nonActiveBindingInfos)
            {
                m_ds = ds;
                m_nonActiveBindingInfos = nonActiveBindingInfos;
            }

            #endregion Constructor

            #region IEnumerable<NonActiveAuditDatabase> Members

            /// <summary>
            /// GetEnumerator
            /// </summary>
            /// <returns>Non active database enumerator</returns>
            public IEnumerator<NonActiveAuditDatabase> GetEnumerator()
            {
                // Enumeration is lazy and builds new objects on every pass. A binding string that
                // SqlConnectionStringBuilder rejects throws only when that item is reached, not
                // when the AuditDatabase is built. A null array throws NullReferenceException on
                // the first MoveNext rather than in the constructor.
                foreach (String bindingInfo in m_nonActiveBindingInfos)
                {
                    yield return new NonActiveAuditDatabase(bindingInfo);
                }
                yield break;
            }

            #endregion IEnumerable<NonActiveAuditDatabase> Members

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
        #endregion NonActiveDatabaseCollection

        #region TrustedComputerCollection

        /// <summary>
        /// Trusted computer collection - To allow foreach
        /// </summary>
        private class TrustedComputerCollection : IEnumerable<TrustedComputer>
        {
            #region Variables

            /// <summary>
            /// Directory service
            /// </summary>
            private DirectoryService m_ds;

            /// <summary>
            /// Cram trusted computer list
            /// </summary>
            private String[] m_trustedComputers;

            #endregion Variables

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="ds">Directory service</param>
            /// <param name="trustedComputers">Computers to be used</param>
            public TrustedComputerCollection(DirectoryService ds, String[] trustedComputers)
            {
                m_ds = ds;
                m_trustedComputers = trustedComputers;
            }

            #endregion Constructor

            #region IEnumerable<TrustedComputer> Members

            /// <summary>
            /// GetEnumerator
            /// </summary>
            /// <returns>Trusted computer enumerator</returns>
            public IEnumerator<TrustedComputer> GetEnumerator()
            {
                // A new TrustedComputer is built for every entry on every pass. Each
                // IsTrustedAgent or IsTrustedCollector call therefore rebuilds the list up to the
                // first match.
                foreach (String wrapped in m_trustedComputers)
                {
                    yield return new TrustedComputer(m_ds, wrapped);
                }
                yield break;
            }

            #endregion IEnumerable<TrustedComputer> Members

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

        #endregion TrustedComputerCollection

        #region Variables

        /// <summary>
        /// Non active database collection
        /// </summary>
        private NonActiveDatabaseCollection m_nonActiveDatabases;

        /// <summary>
        /// Trusted collector collection
        /// </summary>
        private TrustedComputerCollection m_trustedCollectors;

        /// <summary>
        /// Trusted agent collection
        /// </summary>
        private TrustedComputerCollection m_trustedAgents;

        /// <summary>
        /// Database attribute information
        /// </summary>
        private readonly AuditDatabaseSchema m_schema = new AuditDatabaseSchema();

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Constructs from the crammed database string
        /// </summary>
        /// <param name="ds">Directory service</param>
        /// <param name="crammedDatabase">Cram string</param>
        internal AuditDatabase(DirectoryService ds, string crammedDatabase)
            : base(ds, crammedDatabase)
        {
            // Read non active database binding information
            string[] bindingInfos = m_schema.GetValue<string[]>(crammedDatabase, AuditDatabaseAttribute.NonActiveBindingInfo);
            // The base constructor has already parsed the same crammed string for the common keys.
            // Only the audit-specific keys are read here.
            m_nonActiveDatabases = new NonActiveDatabaseCollection(ds, bindingInfos);

            // Read trsusted collectors
            string[] collectors = m_schema.GetValue<string[]>(crammedDatabase, AuditDatabaseAttribute.TrustedCollector);
            m_trustedCollectors = new TrustedComputerCollection(ds, collectors);

            // Read trusted agents
            string[] agents = m_schema.GetValue<string[]>(crammedDatabase, AuditDatabaseAttribute.TrustedAgent);
            m_trustedAgents = new TrustedComputerCollection(ds, agents);

            // Read the system type affinity (both when not published)
            m_systemTypeAffinity = (AffinityType)m_schema.GetValue<int>(crammedDatabase, AuditDatabaseAttribute.SystemTypeAffinity);
        }

        /// <summary>
        /// System type affinity
        /// </summary>
        private readonly AffinityType m_systemTypeAffinity;

        /// <summary>
        /// Gets the agent systems the audit store takes
        /// </summary>
        public AffinityType SystemTypeAffinity
        {
            get
            {
                return m_systemTypeAffinity;
            }
        }

        #endregion Constructor

        #region Properties

        #region NonActiveDatabase

        /// <summary>
        /// Gets the non active database collection
        /// </summary>
        public IEnumerable<NonActiveAuditDatabase> NonActiveDatabases
        {
            get
            {
                return m_nonActiveDatabases;
            }
        }
        #endregion NonActiveDatabase

        #region TrustedCollectors

        /// <summary>
        /// Gets the trusted collector collection
        /// </summary>
        public IEnumerable<TrustedComputer> TrustedCollectors
        {
            get
            {
                return m_trustedCollectors;
            }
        }

        #endregion TrustedCollectors

        #region TrustedAgents

        /// <summary>
        /// Gets the trusted agent collection
        /// </summary>
        public IEnumerable<TrustedComputer> TrustedAgents
        {
            get
            {
                return m_trustedAgents;
            }
        }

        #endregion TrustedAgentss

        #endregion Properties

        #region Operations

        #region IsTrustedAgent

        /// <summary>
        /// Test whether the specified object is a trusted agent
        /// </summary>
        /// <param name="agent">The object to be tested</param>
        /// <returns>True if succeed. False otherwise.</returns>
        public bool IsTrustedAgent(DirectoryObject agent)
        {
            // emptyList is cleared as soon as one entry exists. A non-empty list with no match
            // therefore returns false, and only a list with no entries at all returns true. The
            // loop stops at the first match, so later entries are never built.
            bool emptyList = true;
            foreach (TrustedComputer trusted in m_trustedAgents)
            {
                emptyList = false;
                if (trusted.HasMember(agent))
                {
                    return true;
                }
            }
            return emptyList; // Any agent is trusted when no any agent configured
        }

        #endregion IsTrustedAgent

        #region IsTrustedCollector

        /// <summary>
        /// Test whether the specified object is a trusted collector
        /// </summary>
        /// <param name="collector">The object to be tested</param>
        /// <returns>True if succeed. False otherwise.</returns>
        public bool IsTrustedCollector(DirectoryObject collector)
        {
            // The same rule as IsTrustedAgent applies. A configured list with no match returns
            // false, and an empty list accepts every collector.
            bool emptyList = true;
            foreach (TrustedComputer trusted in m_trustedCollectors)
            {
                emptyList = false;
                if (trusted.HasMember(collector))
                {
                    return true;
                }
            }
            return emptyList; // any collector is trusted when no any collector configured
        }

        #endregion IsTrustedCollector
        #endregion Operations
    }

    /// <summary>
    /// Non active Database
    /// </summary>
    public class NonActiveAuditDatabase
    {
        #region Variables

        /// <summary>
        /// Database binding information
        /// </summary>
        private string m_bindingInfo;

        /// <summary>
        /// Database server name
        /// </summary>
        private string m_serverName;

        /// <summary>
        /// Database name
        /// </summary>
        private string m_databaseName;

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bindingInfo">The binding information </param>
        public NonActiveAuditDatabase(string bindingInfo)
        {
            // Parsing happens here, unlike Database.ServerName, which parses on each read. A
            // malformed binding string therefore throws from this constructor.
            // SqlConnectionStringBuilder returns an empty string for a missing Data Source or
            // Initial Catalog, so both names may be empty rather than null.
            m_bindingInfo = bindingInfo;
            // Parse sql connnection string to get server and database name
            SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder(bindingInfo);
            m_serverName = sqlConnStrBuilder.DataSource;
            m_databaseName = sqlConnStrBuilder.InitialCatalog;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Gets the server name
        /// </summary>
        public String ServerName
        {
            get
            {
                return m_serverName;
            }
        }

        /// <summary>
        /// Gets the database name
        /// </summary>
        public String DatabaseName
        {
            get
            {
                return m_databaseName;
            }
        }

        /// <summary>
        /// Gets the binding information 
        /// </summary>
        public String BindingInfo
        {
            get
            {
                return m_bindingInfo;
            }
        }

        /// <summary>
        /// Gets the database type
        /// </summary>
        public DatabaseType Type
        {
            get
            {
                // The type is always Audit, whatever the binding string holds.
                return DatabaseType.Audit;
            }
        }
        #endregion Properties
    }
}
