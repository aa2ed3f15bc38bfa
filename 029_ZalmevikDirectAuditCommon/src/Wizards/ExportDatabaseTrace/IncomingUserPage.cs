using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    public partial class IncomingUserPage : WizardPage
    {
        /// <summary>
        /// Item texts in current list order, sorted ascending on every add. Empty, never null, when
        /// no user was added.
        /// </summary>
        public IList<string> IncomingUsers
        {
            get
            {
                ListView.ListViewItemCollection listViewItemCollection = m_userList.Items;
                int count = listViewItemCollection.Count;
                string[] servers = new string[count];

                for (int i = 0, index = 0; i < count; i++)
                {
                    servers[index++] = listViewItemCollection[i].Text;
                }

                return servers;
            }
        }

        public IncomingUserPage() : base()
        {
            InitializeComponent();
        }

        private void m_addUserButton_Click(object sender, EventArgs e)
        {
            // Show the UI to select a user
            IncomingUserPicker picker = new IncomingUserPicker();
            if (picker.ShowDialog(this) == DialogResult.OK)
            {
                // Add the user to the list.
                foreach (string username in picker.SelectedUserAccounts)
                {
                    // Logged before the check, so a failed lookup that yields null still leaves a
                    // log line.
                    Log.Verbose("User account: {0}", username);
                    
                    // GetAccountName returns null when the SID itself could not be read, so null
                    // entries are skipped here.
                    if (!String.IsNullOrEmpty(username))
                    {
                        // The name doubles as the item key, so an account already listed is not
                        // added twice; the match ignores case.
                        if (!m_userList.Items.ContainsKey(username))
                        {
                            // USER_ICON must match index 0 of m_imageList, where the designer
                            // stores the user icon.
                            ListViewItem item = new ListViewItem(username, USER_ICON);
                            item.Name = username;
                            m_userList.Items.Add(item);
                        }
                    }
                }

                // Sort the items by user name.
                m_userList.Sort();
            }
        }

        private void m_removeUserButton_Click(object sender, EventArgs e)
        {
            // Prevent the list view from drawing itself as we remove the selected users.
            m_userList.BeginUpdate();
            try
            {
                // Remove each selected user one at a time.
                foreach (ListViewItem item in m_userList.SelectedItems)
                {
                    // Safe to remove while iterating because SelectedItems is a live view of the
                    // list.
                    item.Remove();
                }
            }
            finally
            {
                // Allow the list view to resume drawing itself.
                m_userList.EndUpdate();
            }
        }

        void m_userList_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.m_removeUserButton.Enabled = (this.m_userList.SelectedItems.Count > 0);
        }

        //
        // Image index of the user icon.
        //
        private const int USER_ICON = 0;

        /// <summary>
        /// The UI to select a user to add to the list.
        /// </summary>
        private class IncomingUserPicker : ObjectPicker
        {
            /// <summary>
            /// Multi-select picker limited to user objects across joined, enterprise, external and
            /// user-entered domains.
            /// </summary>
            public IncomingUserPicker() : base()
            {
                Options = ObjectPickerOptions.MultiSelect;

                // Configure the scope to search the domains for user objects.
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
                    ObjectPickerScopeFlag.DefaultFilterUsers;

                scope.UpLevelFilters = ObjectPickerUplevelFilter.UplevelUserObject;
                Scopes.Add(scope);

                // Include the object's SID in the selected item data.
                AdditionalAttributes.Add(AttributeType.ObjectSid);
            }

            /// <summary>
            /// Returns the accounts selected by the user.
            /// </summary>
            public IList<string> SelectedUserAccounts
            {
                get
                {
                    // Convert the selected items into a list of strings where
                    // each string contains the domain name and account name
                    // of the selected account (e.g., "DOM\account").
                    int count = this.SelectedItems.Count;
                    string[] users = new string[count];

                    for (int i = 0; i < count; ++i)
                    {
                        users[i] = GetAccountName(this.SelectedItems[i]);
                    }

                    return users;
                }
            }

            /// <summary>
            /// Returns the account name for the specified selected item.
            /// </summary>
            /// <param name="item">The item for which to retrieve the account name.</param>
            /// <returns>The account name as an NT account name.</returns>
            private static string GetAccountName(ObjectPickerSelectedItem item)
            {
                // IdentityNotMappedException and an unreadable SID attribute are handled; any other
                // failure from translation propagates to the caller.
                string name = null;
                SecurityIdentifier sid = null;
                try
                {
                    // Create the SID object to lookup the account name.
                    sid = new SecurityIdentifier((byte[])item.AdditionalAttributes[AttributeType.ObjectSid], 0);

                    // Lookup the account name.
                    name = ((NTAccount)sid.Translate(typeof(NTAccount))).Value;
                }
                catch (IdentityNotMappedException ex)
                {
                    // An unmapped SID falls back to its string form, e.g. "S-1-5-21-...", so the
                    // account still appears in the list.
                    name = (sid == null ? null : sid.Value);
                    Log.Error("Failed to lookup account name of sid {0}. Reason: {1}", sid.Value, ex.Message);
                }
                catch (ArgumentException ex)
                {
                    // The SID attribute is missing or malformed, so no name can be produced.
                    Log.Error("Failed to read sid of selected item. Reason: {0}", ex.Message);
                }
                catch (InvalidCastException ex)
                {
                    // The SID attribute is not a byte array, so no name can be produced.
                    Log.Error("Failed to read sid of selected item. Reason: {0}", ex.Message);
                }

                return name;
            }
        }

    }
}
