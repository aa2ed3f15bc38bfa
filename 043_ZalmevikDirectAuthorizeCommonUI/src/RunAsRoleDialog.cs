/*
 * Defines a base Windows Forms dialog in which the user picks the local and network roles to run a
 * desktop or application under. It can also gather the credentials that the run needs. The derived
 * class first calls SetModeAsDesktop or SetModeAsApplication, then SetRoles, and optionally
 * SetLocalUser and IsAllowAlternateUser. It then reads the Selected* properties and option flags
 * once OK closes the dialog. Two panels share one set of role data: a simple list of deduplicated
 * roles and an advanced view with separate local and network lists. The current view is read back
 * from the toggle button's caption. The static and instance AskForCredentials methods run a
 * Kerberos password prompt, then cloud and alternative MFA, depending on the requested flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common.UI.Properties;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;

namespace Zalmevik.DirectAuthorize.Common.UI
{
    /// <summary>
    /// Abstract because IsSimplifyPermitted has no body here; OKClick and CancelClick let a
    /// subscriber veto closing.
    /// </summary>
    public abstract class RunAsRoleDialog : Form
    {
        #region Declarations
        /// <summary>
        /// The leading space is part of the token, so it is removed together with the space that
        /// separates it from the command text.
        /// </summary>
        private const string NO_RUNAS_ROLE_ARGUMENT = " /norunasrole";
        /// <summary>
        /// Compared against Environment.OSVersion's major version to decide whether the
        /// UAC-restriction option is offered.
        /// </summary>
        private const int VISTA_MAJOR_VERSION = 6; // major version of vista is 6

        /// <summary>
        /// Non-null only in desktop mode; RefreshDesktopName does nothing while it is null, so
        /// application mode never writes a desktop name.
        /// </summary>
        private List<string> m_desktops;
        private readonly Boolean m_simplifyRequested;
        protected Boolean m_isLocalUser;
        /// <summary>
        /// Caches IsSimplifyMode on its first read so IsSimplifyPermitted is not asked again.
        /// </summary>
        private bool? m_isSimplify;
        /// <summary>
        /// Maps each control that busy mode disables to the Enabled value it had just before, so
        /// SetIdleControls can restore it.
        /// </summary>
        private Dictionary<Control, Boolean> m_busyBackup = new Dictionary<Control, Boolean>();
        /// <summary>
        /// While true, automatic renaming in RefreshDesktopName is suppressed so a name typed in
        /// the change dialog is kept.
        /// </summary>
        private Boolean m_isCustomNameDefined = false;
        /// <summary>
        /// True while both zone columns are detached from the list views; it keeps the column
        /// widths from being adjusted twice in a row.
        /// </summary>
        private Boolean m_headerHidden = false;
        private Boolean m_allowAlternateUser = false;

        private RadioButton m_selfLocalRole;
        private Button m_advancedButton;
        private RadioButton m_selectLocalRole;
        private GroupBox m_localRoleGroup;
        private Label m_simpleDescription;
        protected TableLayoutPanel m_advancedPanel;
        private GroupBox m_networkRoleGroup;
        private RadioButton m_selfNetworkRole;
        private RadioButton m_selectNetworkRole;
        private ListBox m_roleList;
        private TableLayoutPanel m_simplePanel;
        private TableLayoutPanel m_mainLayout;
        private Button m_cancelButton;
        private Button m_okButton;
        private WrapLabel m_simpleApplication;
        private CheckBox m_useRestrictedToken;
        private CheckBox m_useCurrentEnvironment;
        private Label m_advancedDescription;
        private WrapLabel m_advancedApplication;
        private TextBox m_desktopName;
        private Label m_desktopNameLabel;
        private Button m_desktopChangeButton;
        private ColumnHeader m_localRoleColumn;
        private ColumnHeader m_localZoneColumn;
        private ColumnHeader m_networkRoleColumn;
        private ColumnHeader m_networkZoneColumn;
        private CheckBox m_mapNetworkDrives;
        private SortableListView m_localRoleList;
        private SortableListView m_networkRoleList;
        private TableLayoutPanel m_headerLayout;
        private TableLayoutPanel m_localRoleLayout;
        private TableLayoutPanel m_networkRoleLayout;
        private Label m_userLabel;
        private TextBox m_userName;
        private Button m_alternativeUserButton;

        private IContainer components = null;
        #endregion

        /// <summary>
        /// Creates a RunAs role selection dialog.
        /// </summary>
        /// <param name="simplify"><c>true</c> if the user is requesting the simplified view of RunAs role selection</param>
        protected RunAsRoleDialog(Boolean simplify)
        {
            m_simplifyRequested = simplify;
            InitializeComponent();
            // IsAdvancedView reads the toggle button's caption, so it can only be evaluated after
            // InitializeComponent has created the button and given it its designer caption.
            m_advancedPanel.Visible = IsAdvancedView;
            m_simplePanel.Visible = !IsAdvancedView;
            // Must follow InitializeComponent, because the controls registered as dictionary keys
            // have to exist first.
            SetupBusyControl();
            // Going through the property hides the user label, box and button and clears the user
            // text.
            IsAllowAlternateUser = false;
        }
        /// <summary>
        /// Gets the complete list of local roles last passed to <see cref="SetRoles"/>.
        /// </summary>
        protected List<Role> LocalRoles { get; private set; }
        /// <summary>
        /// Gets the complete list of network roles last passed to <see cref="SetRoles"/>.
        /// </summary>
        protected List<Role> NetworkRoles { get; private set; }
        /// <summary>
        /// Configures the dialog for defining the desktop name.
        /// </summary>
        /// <param name="desktops">a list of the available desktop names</param>
        protected void SetModeAsDesktop(List<String> desktops)
        {
            m_isCustomNameDefined = false;
            m_desktops = desktops;
            m_simpleDescription.Text = Resources.SimpleViewDesktopDescription;
            m_advancedDescription.Text = Resources.AdvancedViewDesktopDescription;
            m_simpleApplication.Visible = m_advancedApplication.Visible = false;
            // The restricted-token box appears only when the OS major version is 6 or higher; in
            // application mode it is always hidden.
            m_useRestrictedToken.Visible = (Environment.OSVersion.Version.Major >= VISTA_MAJOR_VERSION);
            m_useCurrentEnvironment.Visible = false;
            m_desktopName.Visible = true;
            m_desktopNameLabel.Visible = true;
            m_desktopChangeButton.Visible = true;
        }
        /// <summary>
        /// Configures the dialog for defining the Application name.
        /// </summary>
        /// <param name="application">the application name being intercepted</param>
        protected void SetModeAsApplication(String application)
        {
            m_isCustomNameDefined = false;
            m_desktops = null;
            // A null application throws here, because Trim is called on it directly.
            application = application.Trim();
            if (application.IndexOf(NO_RUNAS_ROLE_ARGUMENT, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // remove the NO_RUNAS_ROLE argument
                application = application.Replace(NO_RUNAS_ROLE_ARGUMENT, String.Empty);
            }
            // The same cleaned text is shown in both panels, so switching views does not change
            // what the user sees.
            m_simpleApplication.Text = m_advancedApplication.Text = application;
            m_simpleDescription.Text = Resources.SimpleViewApplicationDescription;
            m_advancedDescription.Text = Resources.AdvancedViewApplicationDescription;
            m_useRestrictedToken.Visible = false;
            m_useCurrentEnvironment.Visible = true;
            m_desktopName.Visible = false;
            m_desktopNameLabel.Visible = false;
            m_desktopChangeButton.Visible = false;
        }
        /// <summary>
        /// Configures the dialog to show the specified roles
        /// </summary>
        /// <param name="localRoles">a list of local <see cref="Role"/>s.</param>
        /// <param name="networkRoles">a list of network <see cref="Role"/>s.</param>
        protected void SetRoles(List<Role> localRoles, List<Role> networkRoles)
        {
            // save the complete role lists
            LocalRoles = localRoles;
            // These lists keep every role as passed in, including those that the deduplicated
            // simple list merges.
            NetworkRoles = networkRoles;

            // add the roles to our set
            var roleSet = new List<RoleItem>();
            // Local roles are added first, so when a role with an equal RoleReference also appears
            // among network roles, the local RoleItem is kept and the network copy is skipped.
            foreach (var role in localRoles)
            {
                var item = new RoleItem(role, true);
                if (!roleSet.Contains(item))
                {
                    roleSet.Add(item);
                }
            }
            foreach (var role in networkRoles)
            {
                var item = new RoleItem(role, false);
                if (!roleSet.Contains(item))
                {
                    roleSet.Add(item);
                }
            }

            // count how often each role name is used, to determine whether to show the zone name in simple view
            var roleNameCounts = roleSet.GroupBy(p => p.RoleName).ToDictionary(x => x.Key, x => x.Count());

            // add the zone column to the role lists if zone names are different
            var hasDifferentZoneName = roleSet.Count > 0 ? String.Equals(roleSet[0].RoleReference.ZoneName, roleSet[0].RoleReference.ZoneDn, StringComparison.OrdinalIgnoreCase) : false;
            // Removing the zone column hands its width to the role column, e.g. 190 + 210 = 400,
            // so the list keeps its total width.
            if (hasDifferentZoneName && (!m_headerHidden))
            {
                m_localRoleList.Columns.Remove(m_localZoneColumn);
                m_localRoleColumn.Width += m_localZoneColumn.Width;
                m_networkRoleList.Columns.Remove(m_networkZoneColumn);
                m_networkRoleColumn.Width += m_networkZoneColumn.Width;
                m_headerHidden = true;
            }
            else if (!hasDifferentZoneName && (m_headerHidden))
            {
                // Reverses the removal: the role column shrinks back by the zone width, e.g. 400 -
                // 210 = 190.
                m_localRoleList.Columns.Add(m_localZoneColumn);
                m_localRoleColumn.Width -= m_localZoneColumn.Width;
                m_networkRoleList.Columns.Add(m_networkZoneColumn);
                m_networkRoleColumn.Width -= m_networkZoneColumn.Width;
                m_headerHidden = false;
            }

            // Populate simple list
            RoleItem selectedRole = null;
            m_roleList.Items.Clear();
            foreach (var item in roleSet)
            {
                // Set before Add, because the sorted list box uses ToString to place and draw each
                // item.
                item.IsSkipZoneName = (roleNameCounts[item.RoleName] == 1);
                int index = m_roleList.Items.Add(item);
                // Only the first activated role met in roleSet order is selected; later activated
                // roles are added unselected.
                if (item.IsActivated && m_roleList.SelectedIndex == -1)
                {
                    m_roleList.SelectedIndex = index;
                    selectedRole = item;
                }
            }
            // if nothing was selected from the activated roles, then select the first one
            if (m_roleList.Items.Count > 0 && m_roleList.SelectedIndex == -1)
            {
                m_roleList.SelectedIndex = 0;
                selectedRole = m_roleList.Items[0] as RoleItem;
            }
            else if (m_roleList.Items.Count == 0)
            {
                m_roleList.SelectedIndex = -1;
            }

            // Populate advanced view lists
            m_selfLocalRole.Checked = true;
            m_localRoleList.Items.Clear();
            foreach (var role in localRoles)
            {
                var localRoleItem = new RoleItem(role, true);
                // The first column uses ToString with IsSkipZoneName still false, so the advanced
                // lists always show the short zone-qualified form.
                var newItem = new ListViewItem(new[] { localRoleItem.ToString(), localRoleItem.RoleReference.ZoneDn });
                newItem.Tag = localRoleItem;
                m_localRoleList.Items.Add(newItem);
                // Matching goes through RoleItem.Equals, which compares RoleReference only; a null
                // selectedRole never matches.
                if (localRoleItem.Equals(selectedRole))
                {
                    newItem.Selected = true;
                    m_selectLocalRole.Checked = true;
                }
            }
            m_selectLocalRole.Enabled = m_localRoleList.Items.Count > 0;
            // If nothing matched, the first entry is preselected while Self stays checked; the
            // disabled list hides that selection.
            if (m_localRoleList.Items.Count > 0 && m_localRoleList.SelectedItems.Count == 0)
            {
                m_localRoleList.Items[0].Selected = true;
            }

            // Populate role items as tag value of each list item.
            m_selfNetworkRole.Checked = true;
            m_networkRoleList.Items.Clear();
            foreach (var role in networkRoles)
            {
                var networkRoleItem = new RoleItem(role, false);
                var newItem = new ListViewItem(new[] { networkRoleItem.ToString(), networkRoleItem.RoleReference.ZoneDn });
                newItem.Tag = networkRoleItem;
                m_networkRoleList.Items.Add(newItem);
                if (networkRoleItem.Equals(selectedRole))
                {
                    newItem.Selected = true;
                    m_selectNetworkRole.Checked = true;
                }
            }
            m_selectNetworkRole.Enabled = m_networkRoleList.Items.Count > 0;
            // With no roles and no alternate user, only the advanced view's Self options can be
            // used, so it is forced and the toggle is locked. Otherwise the dialog always opens in
            // simple view. SwitchView toggles, which is why the current view is tested first.
            if (!IsAllowAlternateUser && m_roleList.Items.Count == 0)
            {
                if (!IsAdvancedView)
                {
                    SwitchView();
                }
                m_advancedButton.Enabled = false;
            }
            else
            {
                if(IsAdvancedView)
                {
                    SwitchView();
                }
                m_advancedButton.Enabled = true;
            }

            // Recomputes the OK button state and the automatic desktop name from the new lists.
            RefreshPanel(null);
        }

        /// <summary>
        /// For a local user, the view toggle is hidden, simple view never yields a network role,
        /// and the MFA prompts are refused.
        /// </summary>
        protected void SetLocalUser(bool isLocalUser)
        {
            m_isLocalUser = isLocalUser;
            // Only the button is hidden; a dialog already in advanced view stays there.
            m_advancedButton.Visible = !m_isLocalUser;
        }

        /// <summary>
        /// Gets the selected local role.
        /// </summary>
        protected virtual RoleReference SelectedLocalRoleReference
        {
            // In advanced view, Self or an empty selection yields null. In simple view, only an
            // entry added from the local list counts. Each read writes a verbose log line.
            get
            {
                RoleReference localRole = null;
                if (IsAdvancedView)
                {
                    if (!m_selfLocalRole.Checked)
                    {
                        if (m_localRoleList.SelectedItems.Count > 0)
                        {
                            RoleItem item = m_localRoleList.SelectedItems[0].Tag as RoleItem;
                            localRole = item.RoleReference;
                        }
                    }
                }
                else
                {
                    var item = m_roleList.SelectedItem as RoleItem;
                    if (item != null && item.IsLocal)
                    {
                        localRole = item.RoleReference;
                    }
                }
                Log.Verbose("Selected local Role: {0}", localRole != null ? localRole.ToString() : "<none>");
                return localRole;
            }
        }
        /// <summary>
        /// Gets the collection of selected network roles.
        /// </summary>
        protected virtual List<RoleReference> SelectedNetworkRoleReferences
        {
            get
            {
                // A new list is built on every read, so a caller such as RefreshDesktopName can
                // change it without touching the dialog.
                List<RoleReference> networkRoles = new List<RoleReference>();
                if (IsAdvancedView)
                {
                    if (!m_selfNetworkRole.Checked)
                    {
                        // Advanced view uses the checked boxes, not the highlighted row, so a
                        // selected but unchecked network role is not returned.
                        foreach (ListViewItem item in m_networkRoleList.CheckedItems)
                        {
                            RoleItem roleItem = item.Tag as RoleItem;
                            Log.Verbose("Selected network role: {0}", roleItem.RoleReference.ToString());
                            networkRoles.Add(roleItem.RoleReference);
                        }
                    }
                }
                else
                {
                    var item = m_roleList.SelectedItem as RoleItem;
                    // In simple view, a local user never gets a network role, even when the chosen
                    // entry is a network one.
                    if (!m_isLocalUser && item != null && item.IsNetwork)
                    {
                        var role = item.RoleReference;
                        Log.Verbose("Selected network role: {0}", role.ToString());
                        networkRoles.Add(role);
                    }
                }
                return networkRoles;
            }
        }
        /// <summary>
        /// Gets whether the simplified-view was requested and the user is permitted to view RunAs role information.
        /// </summary>
        protected Boolean IsSimplifyMode
        {
            // Short-circuit evaluation means IsSimplifyPermitted is called only when
            // simplification was requested. The result is then fixed for the dialog's lifetime.
            get
            {
                if (!m_isSimplify.HasValue)
                {
                    m_isSimplify = m_simplifyRequested && IsSimplifyPermitted();
                }
                return m_isSimplify.Value;
            }
        }
        /// <summary>
        /// determine whether we should use the administrator's token (UAC=no) instead of a restricted token (UAC=yes)
        /// </summary>
        protected Boolean UseUnrestrictedToken
        {
            // The check box states the opposite of this property, so both getter and setter invert
            // it: checked means restricted, so unrestricted is false.
            get
            {
                return !m_useRestrictedToken.Checked;
            }
            set
            {
                m_useRestrictedToken.Checked = !value;
            }
        }
        /// <summary>
        /// determine whether we should use the current environment instead of that of the newly-run user
        /// </summary>
        protected Boolean UseCurrentEnvironment
        {
            get
            {
                return m_useCurrentEnvironment.Checked;
            }
            set
            {
                m_useCurrentEnvironment.Checked = value;
            }
        }
        /// <summary>
        /// Gets and sets whether the "Use current environment" check box is enabled
        /// </summary>
        protected Boolean SupportCurrentEnvironment
        {
            get
            {
                return m_useCurrentEnvironment.Enabled;
            }
            set
            {
                m_useCurrentEnvironment.Enabled = value;
            }
        }
        /// <summary>
        /// determine whether we should reconnect mapped network drives
        /// </summary>
        protected Boolean MapNetworkDrives
        {
            get
            {
                return m_mapNetworkDrives.Checked;
            }
            set
            {
                m_mapNetworkDrives.Checked = value;
            }
        }
        /// <summary>
        /// Gets the name of the desktop that is being created.
        /// </summary>
        protected virtual string DesktopName
        {
            get
            {
                return m_desktopName.Text;
            }
        }

        protected Boolean IsAllowAlternateUser
        {
            get
            {
                return m_allowAlternateUser;
            }
            // Every assignment clears the user name, even when the value does not change, so set
            // this before AlternateUser.
            set
            {
                m_allowAlternateUser = value;
                m_userLabel.Visible = value;
                m_userName.Visible = value;
                m_alternativeUserButton.Visible = value;
                m_userName.Text = string.Empty;
            }
        }
        
        protected string AlternateUser
        {
            set
            {
                m_userName.Text = value;
            }
            get
            {
                return m_userName.Text;
            }
        }

        protected Boolean IsSimplifyRequested
        {
            get
            {
                return m_simplifyRequested;
            }
        }
        #region Helper Methods/Functions
        /// <summary>
        /// Called once, from the constructor; a second call would throw, because Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        private void SetupBusyControl()
        {
            m_busyBackup.Add(m_simplePanel, false);
            m_busyBackup.Add(m_advancedPanel, false);
            m_busyBackup.Add(m_advancedButton, false);
            m_busyBackup.Add(m_okButton, false);
            m_busyBackup.Add(m_cancelButton, false);
            m_busyBackup.Add(m_useCurrentEnvironment, false);
            m_busyBackup.Add(m_mapNetworkDrives, false);
            m_busyBackup.Add(m_useRestrictedToken, false);
            m_busyBackup.Add(m_desktopChangeButton, false);
            m_busyBackup.Add(m_desktopNameLabel, false);
            m_busyBackup.Add(m_desktopName, false);
            m_busyBackup.Add(m_alternativeUserButton, false);
            m_busyBackup.Add(m_userLabel, false);
            m_busyBackup.Add(m_userName, false);
        }
        /// <summary>
        /// Calls must alternate with SetIdleControls. A second call while busy would record every
        /// control as disabled, and the later restore would leave them all disabled.
        /// </summary>
        protected void SetBusyControls()
        {
            // save state
            foreach (var control in m_busyBackup.Keys.ToList())
            {
                m_busyBackup[control] = control.Enabled;
            }
            // put the UI in "busy mode"
            this.UseWaitCursor = true;
            foreach (var control in m_busyBackup)
            {
                control.Key.Enabled = false;
            }
        }
        /// <summary>
        /// Restores each control's Enabled value saved by the last SetBusyControls; before any such
        /// call, every saved value is false.
        /// </summary>
        protected void SetIdleControls()
        {
            // put controls back in their default state
            foreach (var control in m_busyBackup)
            {
                control.Key.Enabled = control.Value;
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Whether the view is advanced view or simple view
        /// </summary>
        private Boolean IsAdvancedView
        {
            // There is no separate view flag: advanced view is active exactly when the toggle
            // caption offers the way back to simple view. Changing either caption resource breaks
            // this test.
            get {
                return m_advancedButton.Text == Resources.SimpleView;
            }
        }
        /// <summary>
        /// Determines whether the user is permitted to using the simplified view.
        /// </summary>
        /// <returns><c>true</c> if the user is permitted to view RunAs roles, <c>false</c> otherwise</returns>
        protected abstract Boolean IsSimplifyPermitted();
        
        /// <summary>
        /// Refreshes the state of the OK button (to determine whether it can be clicked).
        /// </summary>
        private void RefreshOkButton()
        {
            // OK button is active only if a selection is made
            m_okButton.Enabled = IsAdvancedView
                ? (m_selfLocalRole.Checked || (m_localRoleList.SelectedItems.Count > 0))
                    && (m_selfNetworkRole.Checked || (m_networkRoleList.CheckedItems.Count > 0))
                : (m_roleList.SelectedIndex != -1);
        }
        /// <summary>
        /// If desktops exist, changes the default desktop name based on selected local a role.
        /// </summary>
        private void RefreshDesktopName(ItemCheckedEventArgs e = null)
        {
            // if the desktop list exists and the user has not specified a custom name,
            // use the name of the first selected role as the name of the new desktop
            if (!m_isCustomNameDefined && (m_desktops != null))
            {
                List<RoleReference> networkRoles = SelectedNetworkRoleReferences;
                if (e != null)
                {
                    RoleItem item = e.Item.Tag as RoleItem;
                    if (e.Item.Checked)
                    {
                        networkRoles.Insert(0, item.RoleReference);
                    }
                    else
                    {
                        networkRoles.Remove(item.RoleReference);
                    }
                }

                // copy the existing desktop names as we'll be (possibly) modifying the list
                List<String> desktops = m_desktops.Clone<String>();
                // choose the name of the Role, or Self if nothing is selected
                String roleName = Zalmevik.DirectAuthorize.Common.UI.Properties.Resources.SelfDesktop;
                // Priority is the local role, then the first network role; with neither, the name
                // stays Self and Self is also added to the candidate list.
                if (SelectedLocalRoleReference != null)
                {
                    roleName = SelectedLocalRoleReference.RoleName;
                }
                else if (networkRoles.Count > 0)
                {
                    roleName = networkRoles[0].RoleName;
                }
                else
                {
                    desktops.Add(Zalmevik.DirectAuthorize.Common.UI.Properties.Resources.SelfDesktop);
                }

                // The list of candidates and the chosen base name are passed to
                // Desktop.GenerateValidDesktopName, and its result replaces the displayed name.
                String desktopName = Desktop.GenerateValidDesktopName(desktops, roleName);
                m_desktopName.Text = desktopName;
            }
        }
        /// <summary>
        /// Runs both refreshes in order; every selection, check, view and role change goes through
        /// here.
        /// </summary>
        private void RefreshPanel(ItemCheckedEventArgs e = null)
        {
            RefreshOkButton();
            RefreshDesktopName(e);
        }
        #endregion

        #region Event handlers
        private void RunAsRoleDialog_Load(object sender, EventArgs e)
        {
            // Forces a normal window state on load, whatever state was set before the dialog was
            // shown.
            WindowState = FormWindowState.Normal;
        }
        /// <summary>
        /// The designer wires this handler to both local radio buttons, so it runs whichever one
        /// changes; the list is enabled only under "select".
        /// </summary>
        private void m_selectLocalRole_CheckedChanged(object sender, EventArgs e)
        {
            m_localRoleList.Enabled = m_selectLocalRole.Checked;
            RefreshPanel();
        }
        private void m_selectNetworkRole_CheckedChanged(object sender, EventArgs e)
        {
            m_networkRoleList.Enabled = m_selectNetworkRole.Checked;
            RefreshPanel();
        }
        private void SwitchView()
        {
            // Layout is suspended so both panels swap visibility in one pass, and the finally
            // clause resumes it even if RefreshPanel throws.
            SuspendLayout();
            try
            {
                var isAdvancedView = IsAdvancedView;
                m_simplePanel.Visible = isAdvancedView;
                m_advancedPanel.Visible = !isAdvancedView;
                // The caption set here is what IsAdvancedView reads next time, so this line alone
                // flips the mode.
                m_advancedButton.Text = isAdvancedView ? Resources.AdvancedView : Resources.SimpleView;

                RefreshPanel();
            }
            finally
            {
                ResumeLayout(true);
            }
        }
        private void m_advancedButton_Click(object sender, EventArgs e)
        {
            SwitchView();
        }
        private void m_localRoleList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshPanel();
        }
        private void m_localRoleList_EnabledChanged(object sender, EventArgs e)
        {
            // hide the selection when the list box is disabled so it is not confused with the selected role
            m_localRoleList.HideSelection = !m_localRoleList.Enabled;
        }
        private void m_roleList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshPanel();
        }
        private void m_networkRoleList_EnabledChanged(object sender, EventArgs e)
        {
            // hide the selection when the list box is disabled so it is not confused with the selected role
            m_networkRoleList.HideSelection = !m_networkRoleList.Enabled;
        }
        private void m_networkRoleList_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Passes the event args on because the toggled item's new state may not yet be
            // reflected in CheckedItems.
            RefreshPanel(e);
        }
        private void m_roleList_DoubleClick(object sender, EventArgs e)
        {
            // trigger the OK event
            m_okButton.PerformClick();
        }
        private void m_okButton_Click(object sender, EventArgs e)
        {
            // allow derived class to cancel the process
            var handler = OKClick;
            // The button's own DialogResult property is applied before Click handlers run, so
            // writing None after a veto keeps the dialog open.
            var args = new CancelEventArgs();
            if (handler != null)
            {
                handler(sender, args);
            }
            // close the dialog
            DialogResult = args.Cancel ? DialogResult.None : DialogResult.OK;
        }
        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            // allow derived class to cancel the process
            var handler = CancelClick;
            // The Cancel button and the Escape key both arrive here, and a subscriber can keep the
            // dialog open by setting Cancel.
            var args = new CancelEventArgs();
            if (handler != null)
            {
                handler(sender, args);
            }
            // close the dialog
            DialogResult = args.Cancel ? DialogResult.None : DialogResult.Cancel;
        }
        private void m_changeButton_Click(object sender, EventArgs e)
        {
            // The helper dialog receives the current custom flag, name and desktop list; if it
            // closes with anything other than OK, nothing changes.
            using (var namingDlg = new ChangeDesktopNameDialog(m_isCustomNameDefined, m_desktopName.Text, m_desktops))
            {
                if (namingDlg.ShowDialog(this) == DialogResult.OK)
                {
                    m_isCustomNameDefined = namingDlg.IsCustomNameDefined;
                    if (m_isCustomNameDefined)
                    {
                        m_desktopName.Text = namingDlg.CustomName;
                    }
                    else
                    {
                        // Turning the custom name off regenerates the automatic name at once from
                        // the current role choice.
                        RefreshDesktopName();
                    }
                }
            }
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no subscriber.
        /// </summary>
        public event CancelEventHandler OKClick = (e, p) => { };
        public event CancelEventHandler CancelClick = (e, p) => { };
        public event EventHandler AlternateUserClicked = (e, p) => { };

        private void m_alternativeUserButton_Click(object sender, EventArgs e)
        {
            // A subscriber decides which user to use and can put it back through AlternateUser.
            var handler = AlternateUserClicked;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        #endregion

        #region Report class fields
        /// <summary>
        /// A class container for each role item in the list.
        /// </summary>
        private class RoleItem
        {
            /// <summary>
            /// Wraps a Role for both list controls; equality and hashing use RoleReference only,
            /// which is what lets SetRoles deduplicate and match selections across lists.
            /// </summary>
            public readonly String RoleName;
            public readonly Boolean IsNetwork;
            public readonly Boolean IsLocal;
            public Boolean IsSkipZoneName;
            public readonly Boolean IsActivated;
            public readonly RoleReference RoleReference;

            /// <summary>
            /// The RoleReference is built from the role's name and zone DN only, so two roles with
            /// the same name and DN count as one.
            /// </summary>
            public RoleItem(Role role, bool isLocal)
            {
                RoleName = role.Name;
                IsNetwork = role.IsNetwork;
                IsActivated = role.IsActivated;
                IsLocal = isLocal;
                RoleReference = new RoleReference() { RoleName = role.Name, ZoneDn = role.ZoneDn };
            }
            public override string ToString()
            {
                // Unique names appear alone; repeated names use the reference's short form so that
                // entries can be told apart.
                return (IsSkipZoneName ? RoleName : RoleReference.ToShortString());
            }
            public override bool Equals(object obj)
            {
                var result = false;
                var that = obj as RoleItem;
                if (that != null)
                {
                    result = that.RoleReference.Equals(this.RoleReference);
                }

                return result;
            }
            public override int GetHashCode()
            {
                return RoleReference.GetHashCode();
            }
        }
        #endregion
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // The page depends on whether focus is inside the dialog and, if so, which panel is
            // showing.
            if (ContainsFocus)
            {
                if (m_advancedPanel.Visible)
                {
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_D_SelectRole_Advanced.html");
                }
                else
                {
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_D_SelectRole.html");
                }
            }
            else
            {
                HelpUtils.ShowHelp(this,"auth-win-user/RunPrivilegeAlternateUser.html");
            }
            // Tell OS not to handle the help request
            hevent.Handled = true;
        }
        #region Helper Methods/Functions (Ask For Credentials)

        /// <summary>
        /// With the PASSWORD flag, the Kerberos prompt runs first and its package is returned. With
        /// MFA, a package is created if needed, then cloud MFA and alternative sources run for
        /// afe.SessionId; the package is not passed to them. With neither flag the result is null,
        /// and a local user requesting MFA gets a Win32Exception.
        /// </summary>
        public static AuthenticationPackage AskForCredentials(AuthenticationFailureException afe, AuthenticationType authType, String title, String description, IWin32Window parent, Boolean isLocalUser = false)
        {
            // A null parent gives the credential prompt no owner window.
            var parentHwnd = parent != null ? parent.Handle : IntPtr.Zero;

            AuthenticationPackage ap = null;
            //Kerb password needed
            if ((authType & AuthenticationType.PASSWORD) == AuthenticationType.PASSWORD)
            {
                ap = AskForKerbCredentials(afe, title, description, parentHwnd);
            }

            if ((authType & AuthenticationType.MFA) == AuthenticationType.MFA)
            {
                if (isLocalUser)
                {
                    throw new Win32Exception(Resources.DesktopMFANotSupportedLocalUser);
                }

                if (ap == null)
                {
                    ap = new AuthenticationPackage();
                }

                AskForMfaCredentials(afe.SessionId, parent);
                AskAlternativeSources(afe.SessionId, parent);
            }
            return ap;
        }

        public AuthenticationPackage AskForCredentials(AuthenticationFailureException afe, AuthenticationType authType, String title, String description)
        {
            AuthenticationPackage ap = null;
            //Kerb password needed
            if ((authType & AuthenticationType.PASSWORD) == AuthenticationType.PASSWORD)
            {
                // Same steps as the static overload, but the dialog itself is the owner and its
                // own local-user flag decides whether MFA is refused.
                ap = AskForKerbCredentials(afe, title, description, Handle); 
            }

            if ((authType & AuthenticationType.MFA) == AuthenticationType.MFA)
            {
                if (m_isLocalUser)
                {
                    throw new Win32Exception(Resources.DesktopMFANotSupportedLocalUser);
                }

                if (ap == null)
                {
                    ap = new AuthenticationPackage();
                }

                AskForMfaCredentials(afe.SessionId, this);
                AskAlternativeSources(afe.SessionId, this);
            }
            return ap;
        }

        /// <summary>
        /// Fills the prompt with the failing user and the last error code, and keeps the user name
        /// fixed.
        /// </summary>
        private static AuthenticationPackage AskForKerbCredentials(AuthenticationFailureException afe, String title, String description, IntPtr handle)
        {
            // build Vista-style logon dialog
            var credUI = new CredentialDialog()
            {
                Title = title,
                Description = description,
                UseVistaDialog = true,
                TargetName = "DirectAuthorize Agent",
                KeepUserName = true,
                UserName = afe.User.ToString(),
                LastErrorCode = afe.ErrorCode
            };

            // Only Cancel aborts, by throwing TaskCanceledException; any other result returns the
            // dialog's package.
            if (credUI.ShowDialog(handle) == DialogResult.Cancel)
            {
                throw new TaskCanceledException();
            }
            return credUI.Package;
        }

        private static void AskForMfaCredentials(String sessionId, IWin32Window parent)
        {
            // The using blocks dispose the authenticator, the dialog provider and then the pipe
            // service, in that order.
            using (var cisService = new CloudNamedPipeService(sessionId))
            using (var dialogProvider = new CisDialogProvider(cisService, parent, null))
            using (var authenticator = new CloudAuthenticator(dialogProvider))
            {
                authenticator.Authenticate(false);
            }
        }

        private static void AskAlternativeSources(String sessionId, IWin32Window parent)
        {
            String authSource;
            String authUser;
            MfaAuthenticationSourceRequestClient.GetAuthenticationSource(out authSource, out authUser);
            // Alternative authentication runs only when a non-blank source name is returned;
            // otherwise this step does nothing.
            if (!string.IsNullOrWhiteSpace(authSource))
            {
                using (var dialogProvider = new AlternativeMfaSourceDialogProvider(authSource, authUser, parent))
                using (var authenticator = new AlternativeMFASourceAuthenticator(dialogProvider))
                {
                    authenticator.Authenticate(sessionId, true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-built layout. The toggle's initial "Advanced &amp;View" caption makes
        /// IsAdvancedView start false, both advanced lists start disabled, and only the network
        /// list has check boxes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunAsRoleDialog));
            this.m_selfLocalRole = new System.Windows.Forms.RadioButton();
            this.m_advancedButton = new System.Windows.Forms.Button();
            this.m_selectLocalRole = new System.Windows.Forms.RadioButton();
            this.m_localRoleGroup = new System.Windows.Forms.GroupBox();
            this.m_localRoleLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_localRoleList = new SortableListView();
            this.m_localRoleColumn = new System.Windows.Forms.ColumnHeader();
            this.m_localZoneColumn = new System.Windows.Forms.ColumnHeader();
            this.m_simpleDescription = new System.Windows.Forms.Label();
            this.m_advancedPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_networkRoleGroup = new System.Windows.Forms.GroupBox();
            this.m_networkRoleLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_networkRoleList = new SortableListView();
            this.m_networkRoleColumn = new System.Windows.Forms.ColumnHeader();
            this.m_networkZoneColumn = new System.Windows.Forms.ColumnHeader();
            this.m_selfNetworkRole = new System.Windows.Forms.RadioButton();
            this.m_selectNetworkRole = new System.Windows.Forms.RadioButton();
            this.m_advancedDescription = new System.Windows.Forms.Label();
            this.m_advancedApplication = new WrapLabel();
            this.m_roleList = new System.Windows.Forms.ListBox();
            this.m_simplePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_simpleApplication = new WrapLabel();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_useCurrentEnvironment = new System.Windows.Forms.CheckBox();
            this.m_useRestrictedToken = new System.Windows.Forms.CheckBox();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_desktopName = new System.Windows.Forms.TextBox();
            this.m_desktopChangeButton = new System.Windows.Forms.Button();
            this.m_headerLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_alternativeUserButton = new System.Windows.Forms.Button();
            this.m_userName = new System.Windows.Forms.TextBox();
            this.m_userLabel = new System.Windows.Forms.Label();
            this.m_desktopNameLabel = new System.Windows.Forms.Label();
            this.m_mapNetworkDrives = new System.Windows.Forms.CheckBox();
            this.m_localRoleGroup.SuspendLayout();
            this.m_localRoleLayout.SuspendLayout();
            this.m_advancedPanel.SuspendLayout();
            this.m_networkRoleGroup.SuspendLayout();
            this.m_networkRoleLayout.SuspendLayout();
            this.m_simplePanel.SuspendLayout();
            this.m_mainLayout.SuspendLayout();
            this.m_headerLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_selfLocalRole
            // 
            this.m_selfLocalRole.AutoSize = true;
            this.m_selfLocalRole.Checked = true;
            this.m_selfLocalRole.Location = new System.Drawing.Point(3, 3);
            this.m_selfLocalRole.Name = "m_selfLocalRole";
            this.m_selfLocalRole.Size = new System.Drawing.Size(43, 17);
            this.m_selfLocalRole.TabIndex = 1;
            this.m_selfLocalRole.TabStop = true;
            this.m_selfLocalRole.Text = "&Self";
            this.m_selfLocalRole.UseVisualStyleBackColor = true;
            this.m_selfLocalRole.CheckedChanged += new System.EventHandler(this.m_selectLocalRole_CheckedChanged);
            // 
            // m_advancedButton
            // 
            this.m_advancedButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.m_advancedButton.Location = new System.Drawing.Point(6, 733);
            this.m_advancedButton.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.m_advancedButton.Name = "m_advancedButton";
            this.m_advancedButton.Size = new System.Drawing.Size(96, 23);
            this.m_advancedButton.TabIndex = 31;
            this.m_advancedButton.Text = "Advanced &View";
            this.m_advancedButton.UseVisualStyleBackColor = true;
            this.m_advancedButton.Click += new System.EventHandler(this.m_advancedButton_Click);
            // 
            // m_selectLocalRole
            // 
            this.m_selectLocalRole.AutoSize = true;
            this.m_selectLocalRole.Location = new System.Drawing.Point(3, 26);
            this.m_selectLocalRole.Name = "m_selectLocalRole";
            this.m_selectLocalRole.Size = new System.Drawing.Size(112, 17);
            this.m_selectLocalRole.TabIndex = 2;
            this.m_selectLocalRole.Text = "Select a &local role:";
            this.m_selectLocalRole.UseVisualStyleBackColor = true;
            this.m_selectLocalRole.CheckedChanged += new System.EventHandler(this.m_selectLocalRole_CheckedChanged);
            // 
            // m_localRoleGroup
            // 
            this.m_localRoleGroup.Controls.Add(this.m_localRoleLayout);
            this.m_localRoleGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_localRoleGroup.Location = new System.Drawing.Point(3, 41);
            this.m_localRoleGroup.Name = "m_localRoleGroup";
            this.m_localRoleGroup.Size = new System.Drawing.Size(458, 183);
            this.m_localRoleGroup.TabIndex = 1;
            this.m_localRoleGroup.TabStop = false;
            this.m_localRoleGroup.Text = "Local role";
            // 
            // m_localRoleLayout
            // 
            this.m_localRoleLayout.ColumnCount = 1;
            this.m_localRoleLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_localRoleLayout.Controls.Add(this.m_selfLocalRole, 0, 0);
            this.m_localRoleLayout.Controls.Add(this.m_selectLocalRole, 0, 1);
            this.m_localRoleLayout.Controls.Add(this.m_localRoleList, 0, 2);
            this.m_localRoleLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_localRoleLayout.Location = new System.Drawing.Point(3, 16);
            this.m_localRoleLayout.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.m_localRoleLayout.Name = "m_localRoleLayout";
            this.m_localRoleLayout.RowCount = 3;
            this.m_localRoleLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_localRoleLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_localRoleLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_localRoleLayout.Size = new System.Drawing.Size(452, 164);
            this.m_localRoleLayout.TabIndex = 4;
            // 
            // m_localRoleList
            // 
            this.m_localRoleList.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_localRoleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_localRoleColumn,
            this.m_localZoneColumn});
            this.m_localRoleList.Enabled = false;
            this.m_localRoleList.FullRowSelect = true;
            this.m_localRoleList.Location = new System.Drawing.Point(22, 49);
            this.m_localRoleList.Margin = new System.Windows.Forms.Padding(22, 3, 3, 3);
            this.m_localRoleList.MultiSelect = false;
            this.m_localRoleList.Name = "m_localRoleList";
            this.m_localRoleList.Size = new System.Drawing.Size(427, 112);
            this.m_localRoleList.TabIndex = 3;
            this.m_localRoleList.UseCompatibleStateImageBehavior = false;
            this.m_localRoleList.View = System.Windows.Forms.View.Details;
            this.m_localRoleList.SelectedIndexChanged += new System.EventHandler(this.m_localRoleList_SelectedIndexChanged);
            this.m_localRoleList.EnabledChanged += new System.EventHandler(this.m_localRoleList_EnabledChanged);
            // 
            // m_localRoleColumn
            // 
            this.m_localRoleColumn.Text = "Role";
            this.m_localRoleColumn.Width = 190;
            // 
            // m_localZoneColumn
            // 
            this.m_localZoneColumn.Text = "Zone";
            this.m_localZoneColumn.Width = 210;
            // 
            // m_simpleDescription
            // 
            this.m_simpleDescription.AutoSize = true;
            this.m_simpleDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_simpleDescription.Location = new System.Drawing.Point(3, 3);
            this.m_simpleDescription.Margin = new System.Windows.Forms.Padding(3);
            this.m_simpleDescription.Name = "m_simpleDescription";
            this.m_simpleDescription.Size = new System.Drawing.Size(458, 13);
            this.m_simpleDescription.TabIndex = 1;
            this.m_simpleDescription.Text = "Please select a &role to create desktop:";
            // 
            // m_advancedPanel
            // 
            this.m_advancedPanel.AutoSize = true;
            this.m_advancedPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_advancedPanel.ColumnCount = 1;
            this.m_mainLayout.SetColumnSpan(this.m_advancedPanel, 3);
            this.m_advancedPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_advancedPanel.Controls.Add(this.m_mapNetworkDrives, 0, 4);
            this.m_advancedPanel.Controls.Add(this.m_localRoleGroup, 0, 2);
            this.m_advancedPanel.Controls.Add(this.m_networkRoleGroup, 0, 3);
            this.m_advancedPanel.Controls.Add(this.m_advancedDescription, 0, 0);
            this.m_advancedPanel.Controls.Add(this.m_advancedApplication, 0, 1);
            this.m_advancedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_advancedPanel.Location = new System.Drawing.Point(0, 255);
            this.m_advancedPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_advancedPanel.Name = "m_advancedPanel";
            this.m_advancedPanel.RowCount = 5;
            this.m_advancedPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_advancedPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_advancedPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_advancedPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_advancedPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_advancedPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_advancedPanel.Size = new System.Drawing.Size(464, 435);
            this.m_advancedPanel.TabIndex = 3;
            this.m_advancedPanel.Visible = false;
            // 
            // m_networkRoleGroup
            // 
            this.m_networkRoleGroup.Controls.Add(this.m_networkRoleLayout);
            this.m_networkRoleGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_networkRoleGroup.Location = new System.Drawing.Point(3, 230);
            this.m_networkRoleGroup.Name = "m_networkRoleGroup";
            this.m_networkRoleGroup.Size = new System.Drawing.Size(458, 182);
            this.m_networkRoleGroup.TabIndex = 2;
            this.m_networkRoleGroup.TabStop = false;
            this.m_networkRoleGroup.Text = "Network role";
            // 
            // m_networkRoleLayout
            // 
            this.m_networkRoleLayout.ColumnCount = 1;
            this.m_networkRoleLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_networkRoleLayout.Controls.Add(this.m_selfNetworkRole, 0, 0);
            this.m_networkRoleLayout.Controls.Add(this.m_selectNetworkRole, 0, 1);
            this.m_networkRoleLayout.Controls.Add(this.m_networkRoleList, 0, 2);
            this.m_networkRoleLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_networkRoleLayout.Location = new System.Drawing.Point(3, 16);
            this.m_networkRoleLayout.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.m_networkRoleLayout.Name = "m_networkRoleLayout";
            this.m_networkRoleLayout.RowCount = 3;
            this.m_networkRoleLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_networkRoleLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_networkRoleLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_networkRoleLayout.Size = new System.Drawing.Size(452, 163);
            this.m_networkRoleLayout.TabIndex = 4;
            // 
            // m_networkRoleList
            // 
            this.m_networkRoleList.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_networkRoleList.CheckBoxes = true;
            this.m_networkRoleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_networkRoleColumn,
            this.m_networkZoneColumn});
            this.m_networkRoleList.Enabled = false;
            this.m_networkRoleList.FullRowSelect = true;
            this.m_networkRoleList.Location = new System.Drawing.Point(22, 49);
            this.m_networkRoleList.Margin = new System.Windows.Forms.Padding(22, 3, 3, 3);
            this.m_networkRoleList.Name = "m_networkRoleList";
            this.m_networkRoleList.Size = new System.Drawing.Size(427, 111);
            this.m_networkRoleList.TabIndex = 3;
            this.m_networkRoleList.UseCompatibleStateImageBehavior = false;
            this.m_networkRoleList.View = System.Windows.Forms.View.Details;
            this.m_networkRoleList.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.m_networkRoleList_ItemChecked);
            this.m_networkRoleList.EnabledChanged += new System.EventHandler(this.m_networkRoleList_EnabledChanged);
            // 
            // m_networkRoleColumn
            // 
            this.m_networkRoleColumn.Text = "Role";
            this.m_networkRoleColumn.Width = 190;
            // 
            // m_networkZoneColumn
            // 
            this.m_networkZoneColumn.Text = "Zone";
            this.m_networkZoneColumn.Width = 210;
            // 
            // m_selfNetworkRole
            // 
            this.m_selfNetworkRole.AutoSize = true;
            this.m_selfNetworkRole.Checked = true;
            this.m_selfNetworkRole.Location = new System.Drawing.Point(3, 3);
            this.m_selfNetworkRole.Name = "m_selfNetworkRole";
            this.m_selfNetworkRole.Size = new System.Drawing.Size(43, 17);
            this.m_selfNetworkRole.TabIndex = 1;
            this.m_selfNetworkRole.TabStop = true;
            this.m_selfNetworkRole.Text = "S&elf";
            this.m_selfNetworkRole.UseVisualStyleBackColor = true;
            // 
            // m_selectNetworkRole
            // 
            this.m_selectNetworkRole.AutoSize = true;
            this.m_selectNetworkRole.Location = new System.Drawing.Point(3, 26);
            this.m_selectNetworkRole.Name = "m_selectNetworkRole";
            this.m_selectNetworkRole.Size = new System.Drawing.Size(183, 17);
            this.m_selectNetworkRole.TabIndex = 2;
            this.m_selectNetworkRole.Text = "Select one or more &network roles:";
            this.m_selectNetworkRole.UseVisualStyleBackColor = true;
            this.m_selectNetworkRole.CheckedChanged += new System.EventHandler(this.m_selectNetworkRole_CheckedChanged);
            // 
            // m_advancedDescription
            // 
            this.m_advancedDescription.AutoSize = true;
            this.m_advancedDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_advancedDescription.Location = new System.Drawing.Point(3, 3);
            this.m_advancedDescription.Margin = new System.Windows.Forms.Padding(3);
            this.m_advancedDescription.Name = "m_advancedDescription";
            this.m_advancedDescription.Size = new System.Drawing.Size(458, 13);
            this.m_advancedDescription.TabIndex = 0;
            this.m_advancedDescription.Text = "Please select local and network roles to create desktop:";
            // 
            // m_advancedApplication
            // 
            this.m_advancedApplication.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_advancedApplication.Location = new System.Drawing.Point(3, 22);
            this.m_advancedApplication.Margin = new System.Windows.Forms.Padding(3);
            this.m_advancedApplication.MaxWidth = 354;
            this.m_advancedApplication.Name = "m_advancedApplication";
            this.m_advancedApplication.Size = new System.Drawing.Size(87, 13);
            this.m_advancedApplication.TabIndex = 0;
            this.m_advancedApplication.Text = "application name";
            this.m_advancedApplication.UseMnemonic = false;
            // 
            // m_roleList
            // 
            this.m_roleList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_roleList.FormattingEnabled = true;
            this.m_roleList.HorizontalScrollbar = true;
            this.m_roleList.Location = new System.Drawing.Point(6, 41);
            this.m_roleList.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.m_roleList.Name = "m_roleList";
            this.m_roleList.Size = new System.Drawing.Size(452, 147);
            this.m_roleList.Sorted = true;
            this.m_roleList.TabIndex = 3;
            this.m_roleList.SelectedIndexChanged += new System.EventHandler(this.m_roleList_SelectedIndexChanged);
            this.m_roleList.DoubleClick += new System.EventHandler(this.m_roleList_DoubleClick);
            // 
            // m_simplePanel
            // 
            this.m_simplePanel.AutoSize = true;
            this.m_simplePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_simplePanel.ColumnCount = 1;
            this.m_mainLayout.SetColumnSpan(this.m_simplePanel, 3);
            this.m_simplePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_simplePanel.Controls.Add(this.m_simpleApplication, 0, 1);
            this.m_simplePanel.Controls.Add(this.m_simpleDescription, 0, 0);
            this.m_simplePanel.Controls.Add(this.m_roleList, 0, 2);
            this.m_simplePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_simplePanel.Location = new System.Drawing.Point(0, 64);
            this.m_simplePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_simplePanel.Name = "m_simplePanel";
            this.m_simplePanel.RowCount = 3;
            this.m_simplePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_simplePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_simplePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_simplePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_simplePanel.Size = new System.Drawing.Size(464, 191);
            this.m_simplePanel.TabIndex = 2;
            // 
            // m_simpleApplication
            // 
            this.m_simpleApplication.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_simpleApplication.Location = new System.Drawing.Point(3, 22);
            this.m_simpleApplication.Margin = new System.Windows.Forms.Padding(3);
            this.m_simpleApplication.MaxWidth = 354;
            this.m_simpleApplication.Name = "m_simpleApplication";
            this.m_simpleApplication.Size = new System.Drawing.Size(87, 13);
            this.m_simpleApplication.TabIndex = 2;
            this.m_simpleApplication.Text = "application name";
            this.m_simpleApplication.UseMnemonic = false;
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.AutoSize = true;
            this.m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_mainLayout.ColumnCount = 3;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.Controls.Add(this.m_cancelButton, 2, 5);
            this.m_mainLayout.Controls.Add(this.m_okButton, 1, 5);
            this.m_mainLayout.Controls.Add(this.m_advancedButton, 0, 5);
            this.m_mainLayout.Controls.Add(this.m_headerLayout, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_simplePanel, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_advancedPanel, 0, 2);
            this.m_mainLayout.Controls.Add(this.m_useCurrentEnvironment, 0, 4);
            this.m_mainLayout.Controls.Add(this.m_useRestrictedToken, 0, 3);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(9, 6);
            this.m_mainLayout.Margin = new System.Windows.Forms.Padding(0);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 7;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_mainLayout.Size = new System.Drawing.Size(464, 761);
            this.m_mainLayout.TabIndex = 0;
            // 
            // m_useCurrentEnvironment
            // 
            this.m_useCurrentEnvironment.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_mainLayout.SetColumnSpan(this.m_useCurrentEnvironment, 3);
            this.m_useCurrentEnvironment.Location = new System.Drawing.Point(6, 713);
            this.m_useCurrentEnvironment.Margin = new System.Windows.Forms.Padding(6, 3, 3, 0);
            this.m_useCurrentEnvironment.Name = "m_useCurrentEnvironment";
            this.m_useCurrentEnvironment.Size = new System.Drawing.Size(455, 17);
            this.m_useCurrentEnvironment.TabIndex = 23;
            this.m_useCurrentEnvironment.Text = "&Use current environment variables instead of \"Run As\" user\'s";
            this.m_useCurrentEnvironment.UseVisualStyleBackColor = true;
            // 
            // m_useRestrictedToken
            // 
            this.m_useRestrictedToken.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_mainLayout.SetColumnSpan(this.m_useRestrictedToken, 3);
            this.m_useRestrictedToken.Location = new System.Drawing.Point(6, 693);
            this.m_useRestrictedToken.Margin = new System.Windows.Forms.Padding(6, 3, 3, 0);
            this.m_useRestrictedToken.Name = "m_useRestrictedToken";
            this.m_useRestrictedToken.Size = new System.Drawing.Size(455, 17);
            this.m_useRestrictedToken.TabIndex = 22;
            this.m_useRestrictedToken.Text = "Run with &UAC restrictions";
            this.m_useRestrictedToken.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_cancelButton.Location = new System.Drawing.Point(398, 733);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(3, 3, 6, 3);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(60, 23);
            this.m_cancelButton.TabIndex = 33;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_okButton.Location = new System.Drawing.Point(332, 733);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(60, 23);
            this.m_okButton.TabIndex = 32;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_headerLayout
            // 
            this.m_headerLayout.AutoSize = true;
            this.m_headerLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_headerLayout.ColumnCount = 3;
            this.m_mainLayout.SetColumnSpan(this.m_headerLayout, 3);
            this.m_headerLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_headerLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_headerLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_headerLayout.Controls.Add(this.m_alternativeUserButton, 2, 0);
            this.m_headerLayout.Controls.Add(this.m_userName, 1, 0);
            this.m_headerLayout.Controls.Add(this.m_userLabel, 0, 0);
            this.m_headerLayout.Controls.Add(this.m_desktopNameLabel, 0, 1);
            this.m_headerLayout.Controls.Add(this.m_desktopName, 1, 1);
            this.m_headerLayout.Controls.Add(this.m_desktopChangeButton, 2, 1);
            this.m_headerLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_headerLayout.Location = new System.Drawing.Point(3, 3);
            this.m_headerLayout.Name = "m_headerLayout";
            this.m_headerLayout.RowCount = 2;
            this.m_headerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_headerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_headerLayout.Size = new System.Drawing.Size(458, 58);
            this.m_headerLayout.TabIndex = 1;
            // 
            // m_desktopChangeButton
            // 
            this.m_desktopChangeButton.AutoSize = true;
            this.m_desktopChangeButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_desktopChangeButton.Location = new System.Drawing.Point(367, 32);
            this.m_desktopChangeButton.Name = "m_desktopChangeButton";
            this.m_desktopChangeButton.Size = new System.Drawing.Size(88, 23);
            this.m_desktopChangeButton.TabIndex = 4;
            this.m_desktopChangeButton.Text = "&Change...";
            this.m_desktopChangeButton.UseVisualStyleBackColor = true;
            this.m_desktopChangeButton.Click += new System.EventHandler(this.m_changeButton_Click);
            // 
            // m_desktopName
            // 
            this.m_desktopName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_desktopName.Location = new System.Drawing.Point(87, 32);
            this.m_desktopName.Name = "m_desktopName";
            this.m_desktopName.ReadOnly = true;
            this.m_desktopName.Size = new System.Drawing.Size(274, 20);
            this.m_desktopName.TabIndex = 3;
            // 
            // m_desktopNameLabel
            // 
            this.m_desktopNameLabel.AutoSize = true;
            this.m_desktopNameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_desktopNameLabel.Location = new System.Drawing.Point(0, 32);
            this.m_desktopNameLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.m_desktopNameLabel.Name = "m_desktopNameLabel";
            this.m_desktopNameLabel.Size = new System.Drawing.Size(81, 23);
            this.m_desktopNameLabel.TabIndex = 0;
            this.m_desktopNameLabel.Text = "Desktop Name:";
            this.m_desktopNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_alternativeUserButton
            // 
            this.m_alternativeUserButton.AutoSize = true;
            this.m_alternativeUserButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_alternativeUserButton.Location = new System.Drawing.Point(367, 3);
            this.m_alternativeUserButton.Name = "m_alternativeUserButton";
            this.m_alternativeUserButton.Size = new System.Drawing.Size(88, 23);
            this.m_alternativeUserButton.TabIndex = 2;
            this.m_alternativeUserButton.Text = "&Change User...";
            this.m_alternativeUserButton.UseVisualStyleBackColor = true;
            this.m_alternativeUserButton.Click += new System.EventHandler(this.m_alternativeUserButton_Click);
            // 
            // m_userName
            // 
            this.m_userName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_userName.Location = new System.Drawing.Point(87, 3);
            this.m_userName.Name = "m_userName";
            this.m_userName.ReadOnly = true;
            this.m_userName.Size = new System.Drawing.Size(274, 20);
            this.m_userName.TabIndex = 1;
            // 
            // m_userLabel
            // 
            this.m_userLabel.AutoSize = true;
            this.m_userLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_userLabel.Location = new System.Drawing.Point(0, 3);
            this.m_userLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.m_userLabel.Name = "m_userLabel";
            this.m_userLabel.Size = new System.Drawing.Size(81, 23);
            this.m_userLabel.TabIndex = 0;
            this.m_userLabel.Text = "User:";
            this.m_userLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_mapNetworkDrives
            // 
            this.m_mapNetworkDrives.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_mapNetworkDrives.Location = new System.Drawing.Point(6, 418);
            this.m_mapNetworkDrives.Margin = new System.Windows.Forms.Padding(6, 3, 3, 0);
            this.m_mapNetworkDrives.Name = "m_mapNetworkDrives";
            this.m_mapNetworkDrives.Size = new System.Drawing.Size(455, 17);
            this.m_mapNetworkDrives.TabIndex = 10;
            this.m_mapNetworkDrives.Text = "&Map network drives";
            this.m_mapNetworkDrives.UseVisualStyleBackColor = true;
            // 
            // RunAsRoleDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(482, 776);
            this.Controls.Add(this.m_mainLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RunAsRoleDialog";
            this.Padding = new System.Windows.Forms.Padding(9, 6, 9, 9);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Run as Role";
            this.Load += new System.EventHandler(this.RunAsRoleDialog_Load);
            this.m_localRoleGroup.ResumeLayout(false);
            this.m_localRoleLayout.ResumeLayout(false);
            this.m_localRoleLayout.PerformLayout();
            this.m_advancedPanel.ResumeLayout(false);
            this.m_advancedPanel.PerformLayout();
            this.m_networkRoleGroup.ResumeLayout(false);
            this.m_networkRoleLayout.ResumeLayout(false);
            this.m_networkRoleLayout.PerformLayout();
            this.m_simplePanel.ResumeLayout(false);
            this.m_simplePanel.PerformLayout();
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.m_headerLayout.ResumeLayout(false);
            this.m_headerLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
