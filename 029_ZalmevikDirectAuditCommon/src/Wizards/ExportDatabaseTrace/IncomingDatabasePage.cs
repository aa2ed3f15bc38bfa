using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic.Api;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    public partial class IncomingDatabasePage : WizardPage
    {
        private Connection m_connection;

        /// <summary>
        /// Item texts in current list order; the list sorts ascending on every add, so this is
        /// usually alphabetical. Empty when nothing was added, never null.
        /// </summary>
        public IList<string> IncomingAuditServers
        {
            get 
            {         
	            ListView.ListViewItemCollection listViewItemCollection = m_databaseList.Items;
                int count = listViewItemCollection.Count;
                string[] servers = new string[count];

                for (int i = 0, index = 0; i < count; i++)
                {
                     servers[index++] = listViewItemCollection[i].Text;
                }

                return servers;
            }
        }

        public IncomingDatabasePage(Connection connection) : base()
        {
            InitializeComponent();
            // Held for the lifetime of the page; nothing shown here reads it.
            this.m_connection = connection;
        }

        void m_databaseList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps Remove disabled with nothing selected, matching its designer default of
            // disabled.
            this.m_removeDatabaseButton.Enabled = (this.m_databaseList.SelectedItems.Count > 0);
        }

        private void m_addDatabaseButton_Click(object sender, EventArgs e)
        {
            // Show the UI to select a computer.
            IncomingDatabasePicker picker = new IncomingDatabasePicker();
            if (picker.ShowDialog(this) == DialogResult.OK)
            {
                // Add the computer to the list.
                foreach (string databaseName in picker.SelectedDatabases)
                {
                    // Logged before the empty check, so skipped entries still show in the verbose
                    // log.
                    Log.Verbose("Database: {0}", databaseName);
                    
                    // Dropped here because an empty name cannot serve as a list key.
                    if (!String.IsNullOrEmpty(databaseName))
                    {
                        // The item Name doubles as its key, so ContainsKey skips computers already
                        // in the list; the check is case-insensitive.
                        if (!m_databaseList.Items.ContainsKey(databaseName))
                        {
                            // COMPUTER_ICON must match index 0 of m_imageList, where the designer
                            // stores the computer icon.
                            ListViewItem item = new ListViewItem(databaseName, COMPUTER_ICON);
                            item.Name = databaseName;
                            m_databaseList.Items.Add(item);
                        }
                    }
                }

                // Sort the items by computer name.
                m_databaseList.Sort();
            }
        }

        private void m_removeDatabaseButton_Click(object sender, EventArgs e)
        {
            // Prevent the list view from drawing itself as we remove the selected computers.
            m_databaseList.BeginUpdate();
            try
            {
                // Remove each selected computer one at a time.
                foreach (ListViewItem item in m_databaseList.SelectedItems)
                {
                    // The loop can remove while iterating because SelectedItems is a live view
                    // maintained by the list view.
                    item.Remove();
                }
            }
            finally
            {
                // Allow the list view to resume drawing itself.
                m_databaseList.EndUpdate();
            }
        }

        //
        // Image index of the computer icon.
        //
        private const int COMPUTER_ICON = 0;

        /// <summary>
        /// The UI to select a computer to add to the list.
        /// </summary>
        private class IncomingDatabasePicker : ObjectPicker
        {
            /// <summary>
            /// Multi-select picker limited to computer objects across joined, enterprise, external
            /// and user-entered domains.
            /// </summary>
            public IncomingDatabasePicker() : base()
            {
                Options = ObjectPickerOptions.MultiSelect;

                // Configure the scope to search the domains for computer objects.
                Scope scope = new Scope();
                scope.Types = ObjectPickerScopeType.UpLevelJoinedDomain |
                    ObjectPickerScopeType.DownLevelJoinedDomain |
                    ObjectPickerScopeType.EnterpriseDomain |
                    ObjectPickerScopeType.GlobalCatalog |
                    ObjectPickerScopeType.ExternalUpLevelDomain |
                    ObjectPickerScopeType.ExternalDownLevelDomain |
                    ObjectPickerScopeType.UserEnteredUpLevelScope |
                    ObjectPickerScopeType.UserEnteredDownLevelScope;

                scope.Flags = ObjectPickerScopeFlag.WantProviderLdap |
                    ObjectPickerScopeFlag.DefaultFilterComputers;

                scope.UpLevelFilters = ObjectPickerUplevelFilter.UplevelComputerObject;
                Scopes.Add(scope);

                // Include the object's SID and account name in the selected item data.
                AdditionalAttributes.Add(AttributeType.ObjectSid);
                // SamAccountName is requested because SelectedDatabases derives the computer name
                // from it.
                AdditionalAttributes.Add(AttributeType.SamAccountName);
            }

            /// <summary>
            /// Returns the computers selected by the user.
            /// </summary>
            public IList<string> SelectedDatabases
            {
                get
                {
                    // Convert the selected items into a list of computer names
                    // by dropping the trailing character of the account name.
                    int count = this.SelectedItems.Count;
                    string[] databases = new string[count];

                    for (int i = 0; i < count; ++i)
                    {
                        string sname = this.SelectedItems[i].AdditionalAttributes[AttributeType.SamAccountName] as string;

                        // A computer's account name ends in a '$', e.g. "SQL01$" becomes "SQL01".
                        // This throws when the attribute is missing (null) or an empty string.
                        databases[i] = sname.Substring(0, sname.Length - 1);
                    }

                    return databases;
                }
            }
        }

    }
}
