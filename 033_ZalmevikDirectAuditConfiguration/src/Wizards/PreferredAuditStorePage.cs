using System;
using Cfw = Zalmevik.Garratia;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.DirectAudit.Configuration.Wizards
{
    /// <summary>
    /// A page allowing the user to select a preferred Audit Store.
    /// EventArgs is Cfw.Vegas.Common.Instance
    /// </summary>
    public partial class PreferredAuditStorePage : Cfw.Windows.Wizard.WizardPage
    {
        /// <summary>
        /// Item wrapper in the list
        /// </summary>
        public class AuditStoreItem
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public AuditStoreItem(Instance instance)
            {
                // The wrapper lets the list show the store name through ToString while keeping the
                // full Instance.
                this.Instance = instance;
            }

            /// <summary>
            /// Instance info
            /// </summary>
            public Instance Instance { get; private set; }

            #region ToString
            /// <summary>
            /// ToString
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return this.Instance.Name;
            }
            #endregion
        }


        #region Members
        /// <summary>
        /// Compared case-insensitively with store names on Load; null or empty skips preselection.
        /// </summary>
        string m_currentAuditStore;
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public PreferredAuditStorePage(string currentAuditStore)
        {
            // Stored before InitializeComponent runs, so it is already in place when Load reads
            // it.
            m_currentAuditStore = currentAuditStore;
            InitializeComponent();
        }
        #endregion


        #region Properties
        /// <summary>
        /// Page is valid if user selected an Audit Store
        /// </summary>
        public override bool IsValid
        {
            // A wrapper is present only while an item is selected, so null means nothing is
            // picked.
            get { return this.SelectedAuditStore != null; }
        }

        /// <summary>
        /// The selected Instance
        /// </summary>
        internal Instance SelectedAuditStore
        {
            get
            {
                AuditStoreItem item = m_auditStoreList.SelectedItem as AuditStoreItem;
                if (item != null)
                    return item.Instance;
                else
                    return null;
            }
        }

        /// <summary>
        /// List of all the Audit Stores serving this machine
        /// </summary>
        internal List<Instance> AuditStores
        {
            set
            {
                // Setting the list replaces its contents; a null value leaves it empty and the
                // page invalid.
                m_auditStoreList.Items.Clear();
                if (value != null)
                {
                    foreach (Instance auditStore in value)
                    {
                        m_auditStoreList.Items.Add(new AuditStoreItem(auditStore));
                    }
                    // Selects the first store by default so the page is valid as soon as any store
                    // exists; an empty list stays invalid.
                    if (m_auditStoreList.Items.Count > 0)
                        m_auditStoreList.SelectedIndex = 0;
                }
            }
        }
        #endregion


        private void AuditStorePage_Load(object sender, EventArgs e)
        {
            // try to select the currently selected audit store
            if (!string.IsNullOrEmpty(m_currentAuditStore))
            {
                // Runs after the default first-item choice and overrides it only on a name match;
                // the first match wins if names repeat.
                foreach (AuditStoreItem item in m_auditStoreList.Items)
                {
                    if (item.Instance.Name.Equals(m_currentAuditStore, StringComparison.OrdinalIgnoreCase))
                    {
                        m_auditStoreList.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void m_auditStoreList_SelectedIndexChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

    }
}
