extern alias gateway;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Api = Zalmevik.DirectAudit.Common.Logic.Api;

namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStore
{
    #region Public data structures

    /// <summary>
    /// Data required to add and Audit Store on completion of the wizard workflow.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AddAuditStoreData
    {
        /// <summary>
        /// Gets/sets the Audit Store name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets the computer affinity value; whether the Audit Store is dedicated to Windows or UNIX computers.
        /// </summary>
        public AffinityType Affinity { get; set; }

        /// <summary>
        /// Gets/sets the AD sites to which the Audit Store is being assigned.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ADSites { get; set; }

        /// <summary>
        /// Gets/sets the subnets to which the Audit Store is being assigned.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Subnets { get; set; }

        /// <summary>
        /// Gets/sets the administrator SID; if not set the current user is used.
        /// </summary>
        public byte[] AdministratorSid { get; set; }

        /// <summary>
        /// Gets/sets whether reporting should be enabled for the Audit Store.
        /// </summary>
        public bool EnableReporting { get; set; }
    }

    /// <summary>
    /// Result of add Audit Store
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AddedAuditStoreData
    {
        /// <summary>
        /// The fields are copied from the AuditStore at construction, so the struct is a snapshot
        /// and does not track later changes.
        /// </summary>
        private int m_id;                           // Database ID
        private string m_name;                      // Database Name
        private bool m_allowRemove;                 // Check whether to allow removal
        private int m_connectedCollectorCount;      // Number of connect collector
        private int m_disconnectedCollectorCount;   // Number of disconnect collector
        private AffinityType m_affinity;            // System type affinity

        /// <summary>
        /// Setup AddedAuitStoreData result
        /// </summary>
        /// <param name="auditStore"></param>
        public AddedAuditStoreData(AuditStore auditStore)
        {
            // A null store is rejected here so the copied fields are never left partially set.
            if (auditStore == null)
            {
                throw new ArgumentNullException("auditStore");
            }

            m_id = auditStore.Id;
            m_name = auditStore.Name;
            m_allowRemove = auditStore.AllowRemoveAuditStore;
            m_connectedCollectorCount = auditStore.ConnectedCollectorCount;
            m_disconnectedCollectorCount = auditStore.DisconnectedCollectorCount;
            m_affinity = auditStore.SystemTypeAffinity;
        }
        /// <summary>
        /// Retrieve database id
        /// </summary>
        public int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Retrieve database name
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Whether the database can be removed
        /// </summary>
        public bool AllowRemove
        {
            get { return m_allowRemove; }
        }

        /// <summary>
        /// Number of Audit Collectors connected to this Audit Store
        /// </summary>
        public int ConnectedCollectorCount
        {
            get { return m_connectedCollectorCount; }
        }

        /// <summary>
        /// Number of Audit Collectors that have not connected to this Audit Store within the previous 24 hours
        /// </summary>
        public int DisconnectedCollectorCount
        {
            get { return m_disconnectedCollectorCount; }
        }

        /// <summary>
        /// Computer affinity of this Audit Store
        /// </summary>
        public AffinityType Affinity
        {
            get { return m_affinity; }
        }
    }

    /// <summary>
    /// Add Audit Store task result
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AddAuditStoreResult
    {
        /// <summary>
        /// Retrieve added Audit Store
        /// </summary>
        public AddedAuditStoreData AuditStore
        {
            get;
            set;
        }
    }

    #endregion

    /// <summary>
    /// Add Audit Store task
    /// </summary>
    public sealed class AddAuditStoreTask : Task
    {
        private Api.Connection m_connection;
        private AddAuditStoreData m_data;

        /// <summary>
        /// This must equal the number of ReportProgress calls in Run. Steps 1 to 3 report progress,
        /// and the final step does not.
        /// </summary>
        private const int PROGRESS_MAX = 4;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="data"></param>
        /// <param name="progFunc"></param>
        public AddAuditStoreTask(Api.Connection connection, AddAuditStoreData data, ProgressFunc progFunc)
            : base(progFunc)
        {
            m_connection = connection;
            m_data = data;
        }

        /// <summary>
        /// Maximum progress
        /// </summary>
        protected override int ProgressMax
        {
            get
            {
                return PROGRESS_MAX;
            }
        }

        /// <summary>
        /// Progress status
        /// </summary>
        protected override string ProgressStatus
        {
            get { return Resources.ADD_AUDIT_STORE_DB_PROGRESS; }
        }

        /// <summary>
        /// Execute the task
        /// </summary>
        public AddAuditStoreResult Run()
        {
            // Use the current user if not set
            if (m_data.AdministratorSid == null)
            {
                // With no SID supplied, the SID of the account running this process gets
                // administrator permission. The SID is serialized into a buffer sized exactly to
                // its BinaryLength.
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                m_data.AdministratorSid = new byte[identity.User.BinaryLength];
                identity.User.GetBinaryForm(m_data.AdministratorSid, 0);
                Log.Verbose("Current user: {0} ({1})", identity.Name, identity.User.ToString());
            }

            // Step1 - Load installation
            Api.DB.Installation install = m_connection.LoadInstall();
            ReportProgress();

            // Step 2 - Create the Audit Store
            Log.Verbose("Add Audit Store '{0}' to the Installation", m_data.Name);
            Api.DB.AuditStore auditStore = install.AddAuditStore(
                m_data.Name,
                m_data.EnableReporting,
                m_data.Affinity);
            ReportProgress();

            // Step 3 - Set sites
            Log.Verbose("Add sites to this Audit Store");
            List<Api.Site> sites = new List<Api.Site>();
            // Null site or subnet arrays are treated as empty. SetSites is still called, possibly
            // with an empty array.
            if (m_data.ADSites != null)
            {
                foreach (var adsite in m_data.ADSites)
                {
                    // AD sites are added before subnets, so the array passed to SetSites keeps
                    // that order.
                    sites.Add(new Api.ADSite(adsite));
                }
            }
            if (m_data.Subnets != null)
            {
                foreach (var subnet in m_data.Subnets)
                {
                    sites.Add(new Api.Subnet(subnet));
                }
            }
            auditStore.SetSites(sites.ToArray());
            ReportProgress();

            // Step 4
            Log.Verbose("Grant full permission to current user on this Audit Store");      
            // The trustee type is not known here, so it is taken as a user, the Trustee class's own
            // default for an unknown type; the SID alone identifies the administrator.
            Api.DB.Trustee trustee = new Api.DB.Trustee(m_data.AdministratorSid, TrusteeType.User);
            auditStore.AddPermission(trustee, Api.DB.AuditStore.AdministratorPermission);

            return new AddAuditStoreResult {AuditStore = new AddedAuditStoreData(auditStore) };
        }
    }
}
