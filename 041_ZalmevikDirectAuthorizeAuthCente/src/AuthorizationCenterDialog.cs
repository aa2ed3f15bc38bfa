/*
 * Shows a read-only window of authorization data: login rights for console, remote and PS-remote
 * logins, effective roles, role assignments, role definitions and per-session auditing. The nested
 * Model starts a BackgroundWorker from OnLoad, and that worker runs a DisplayInfoController. Each
 * reported item is posted back to the form's thread, where it either sets a bound string property
 * or is added to a list. When a run ends without cancellation, Model raises a synthetic IsLoaded
 * change, and the dialog then fills its four ListViews from Model's sorted getters. Static helpers
 * turn flags, booleans, dates and time maps into resource strings. Double-click and context-menu
 * actions open property dialogs for the display object stored in each row's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// The dialog window to show authorization center.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
        Justification = "The technical test product doesn't need globalization.")]
    public class AuthorizationCenterDialog : Form
    {
        /// <summary>
        /// Created once in the constructor. It owns the retrieved data and the background worker,
        /// and it is the binding source's data object, so every bound label reads a Model property
        /// by its name.
        /// </summary>
        private readonly Model m_model;
        private TableLayoutPanel m_layout;
        private TabControl m_tabControl;
        private TabPage m_effectiveRolesPage;
        private Label m_consolePermittedLabel;
        private Label m_consoleAuditLevelLabel;
        private Label m_consolePermitted;
        private TabPage m_roleAssignmentsPage;
        private Label m_consoleAuditLevel;
        private Label m_remoteAuditLevel;
        private Label m_remoteAuditLevelLabel;
        private Label m_remotePermitted;
        private Label m_remotePermittedLabel;
        private Label m_userLabel;
        private Label m_user;
        private TabPage m_roleDefinitionsPage;
        private TabPage m_auditingPage;
        private ListView m_effectiveRoleList;
        private ColumnHeader m_effectiveRoleNameColumn;
        private ColumnHeader m_effectiveRoleStatusColumn;
        private ListView m_roleAssignmentList;
        private ColumnHeader m_roleAssignmentNameColumn;
        private ColumnHeader m_roleAssignmentStatusColumn;
        private ListView m_roleDefinitionList;
        private ColumnHeader m_roleDefinitionNameColumn;
        private ColumnHeader m_roleDefinitionStatusColumn;
        private ListView m_desktopList;
        private ColumnHeader m_auditingDesktopNameColumn;
        private ColumnHeader m_auditingStatusColumn;
        /// <summary>
        /// Connects the labels' Text bindings to Model. Its DataSource is assigned last in the
        /// constructor, once the model exists.
        /// </summary>
        private BindingSource m_bindingSource;
        private Label m_zoneLabel;
        private TabPage m_effectiveLoginRightsPage;
        private TableLayoutPanel m_effectiveLoginRightsLayout;
        private Button m_closeButton;
        private TextBox m_zone;
        private ColumnHeader m_roleDefinitionLoginColumn;
        private ContextMenuStrip m_effectiveRoleContextMenu;
        /// <summary>
        /// Design-time item. ContextMenuOpening clears each menu's items and inserts freshly built
        /// ones, so this item is replaced whenever the menu actually opens.
        /// </summary>
        private ToolStripMenuItem dummyToolStripMenuItem;
        private ContextMenuStrip m_roleAssignmentContextMenu;
        private ToolStripMenuItem dummyToolStripMenuItem1;
        private ContextMenuStrip m_roleDefinitionContextMenu;
        private ToolStripMenuItem dummyToolStripMenuItem2;
        private TableLayoutPanel m_mainLayout;
        private Label m_auditLabel;
        private Label m_audit;
        private Button m_browseButton;
        private TableLayoutPanel m_agentLayout;
        private Label m_agentVersionLabel;
        private ColumnHeader m_roleAssignmentObjectColumn;
        private ColumnHeader m_roleAssignmentLocationColumn;
        private GroupBox m_consoleLoginGroupBox;
        private TableLayoutPanel m_consoleLayout;
        private GroupBox m_remoteLoginGroupBox;
        private TableLayoutPanel m_remoteLayout;
        private ColumnHeader m_auditingSessionColumn;
        private ColumnHeader m_roleAssignmentLocalColumn;
        private ColumnHeader m_roleAssignmentNetworkColumn;
        private ColumnHeader m_roleAssignmentStartTimeColumn;
        private ColumnHeader m_roleAssignmentEndTimeColumn;
        private ColumnHeader m_roleDefinitionAuditLevelColumn;
        private ColumnHeader m_roleDefinitionRescueRightColumn;
        private ColumnHeader m_roleDefinitionAvailableHoursColumn;
        private ColumnHeader m_roleDefinitionMfaRequiredColumn;
        private ColumnHeader m_effectiveRoleZoneColumn;
        private ColumnHeader m_roleDefinitionZoneColumn;
        private GroupBox m_psRemoteGroupBox;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_psPermittedLabel;
        private Label m_psPermittedVal;
        private Label m_psAuditLabel;
        private Label m_psAuditVal;
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationCenterDialog"/> class.
        /// </summary>
        public AuthorizationCenterDialog()
        {
            // The controls must exist before the column removal, the model wiring and the data
            // source assignment below can touch them.
            this.InitializeComponent();

            // The browse functionality may not be supported at this time, depending on Zalmevik version
            // thus, disabling it automatically until supported by code.
            this.m_browseButton.Visible = false;

            // When privilege desktops are not supported, the desktop-name column is dropped,
            // leaving session and status. CreateItem for audit rows makes the same check, so each
            // row's subitem count matches the remaining columns.
            if (Desktop.IsPrivilegeDesktopSupported() == false)
            {
                this.m_desktopList.Columns.Remove(this.m_auditingDesktopNameColumn);
            }

            this.m_model = new Model(this);
            // Subscribing before any retrieval starts ensures the IsLoaded notification that fills
            // the lists is not missed.
            this.m_model.PropertyChanged += this.ModelPropertyChanged;

            // Refresh the tab pages on resizing.
            this.Resize += (obj, ea) => this.m_tabControl.Refresh();

            // Assigned after the model is built, so the designer's bindings resolve against Model
            // properties such as User, Zone, ConsoleLogin and AuditStatus.
            this.m_bindingSource.DataSource = this.m_model;
        }

        /// <summary>
        /// Raises the <see cref="Form.Load"/> event.
        /// Here we trigger the retrieve the authorization data.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Retrieval starts here, while the form is loading, so the window handle exists for
            // the BeginInvoke calls that deliver results. Null means no account name is passed,
            // and the worker then hands the controller a null SamName.
            this.m_model.RetrieveData(null);
        }

        /// <summary>
        /// Raises the <see cref="Form.Closing"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Requests cancellation before the form closes. If the controller observes the
            // request, the run ends as Cancelled, so Model does not raise IsLoaded and the lists
            // are not filled after close.
            this.m_model.Cancel();
            base.OnClosing(e);
        }

        /// <summary>
        /// Builds a three-cell row (role, zone, status) in the order of the effective-role columns.
        /// The display object is kept in Tag so the activation and context-menu handlers can
        /// recover it.
        /// </summary>
        private static ListViewItem CreateItem(EffectiveRoleDisplayInfo info)
        {
            var result = new ListViewItem(new[]
                                          {
                                              info.RoleReference,
                                              info.ZoneDistinguishedName,
                                              GetIsActiveString(info.IsActive)
                                          })
                         {
                             Tag = info
                         };
            return result;
        }

        private static ListViewItem CreateItem(RoleAssignmentDisplayInfo info)
        {
            // Cells follow the eight assignment columns in order: role, object, location, local,
            // network, start, end, status. A missing start time shows the Immediate resource and a
            // missing end time shows the Never resource.
            var result = new ListViewItem(new[]
                                          {
                                              info.RoleReference,
                                              info.SamName,
                                              GetLocationOfAssignment(info),
                                              GetYesNo(info.IsLocalAssignment),
                                              GetYesNo(info.IsNetworkAssignment),
                                              GetDateTime(
                                                  info.EffectiveDateTime, Properties.Resources.DzInfoImmediate),
                                              GetDateTime(info.ExpirationDateTime, Properties.Resources.DzInfoNever),
                                              GetIsActiveString(info.IsActive)
                                          })
                         {
                             Tag = info
                         };
            return result;
        }

        private static ListViewItem CreateItem(RoleDefinitionDisplayInfo info)
        {
            // Cells follow the eight definition columns in order: role, zone, login kinds, audit
            // level, rescue right, available hours, status, MFA. A null AvailableHours stays null,
            // so GetAvailableHours reports all hours without building a TimeMap.
            var result = new ListViewItem(new[]
                                          {
                                              info.RoleReference,
                                              info.ZoneDistinguishedName,
                                              GetLogonTypeString(info.LoginType),
                                              GetAuditLevelString(info.AuditRequested, info.AuditRequired),
                                              GetYesNo(info.RescueRight),
                                              GetAvailableHours(
                                                  (info.AvailableHours != null) ? new TimeMap(info.AvailableHours) : null),
                                              GetIsActiveString(info.IsActive),
                                              GetYesNo(info.MfaRequired)
                                          })
                         {
                             Tag = info
                         };
            return result;
        }

        private static ListViewItem CreateItem(AuditSessionDesktopDisplayInfo info)
        {
            // No Tag is set, because the desktop list has no activation or context-menu handling
            // that would read it.
            ListViewItem result = null;

            if (Desktop.IsPrivilegeDesktopSupported())
            {
                result = new ListViewItem(new[]
                {
                    info.SessionId.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    info.DesktopName,
                    GetSessionAuditingString(info)
                });
            }
            else
            {
                result = new ListViewItem(new[]
                {
                    info.SessionId.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    GetSessionAuditingString(info)
                });
            }

            return result;
        }

        internal static string GetNoneIfNullOrEmpty(string value)
        {
            // Null and empty strings both map to the None resource. Any other text is returned
            // unchanged.
            return string.IsNullOrEmpty(value) ? Properties.Resources.DzInfoNone : value;
        }

        internal static string GetIsActiveString(bool isActive)
        {
            return isActive ? Properties.Resources.DzInfoStatusActive : Properties.Resources.DzInfoStatusInactive;
        }

        internal static string GetYesNo(bool val)
        {
            return val ? Properties.Resources.DzInfoYes : Properties.Resources.DzInfoNo;
        }

        internal static string GetLogonTypeString(LogonType logonType)
        {
            var lst = new List<string>();

            // Each set flag adds its own label. For example, LogonTypeLocal combined with
            // LogonTypePs gives the console label and the PS-remote label joined by " & ". A value
            // with none of the three flags gives the No resource.
            if ((logonType & LogonType.LogonTypeLocal) != 0)
            {
                lst.Add(Properties.Resources.DzInfoLoginConsole);
            }

            if ((logonType & LogonType.LogonTypeDesktop) != 0)
            {
                lst.Add(Properties.Resources.DzInfoLoginRemote);
            }

            if ((logonType & LogonType.LogonTypePs) != 0)
            {
                lst.Add(Properties.Resources.DzInfoLoginPsRemote);
            }

            return (lst.Count == 0) ? Properties.Resources.DzInfoNo :
                (lst.Count == 1) ? lst[0] : string.Join(" & ", lst);
        }

        private static string GetEffectiveAuditLevelString(bool requested, bool required, bool permitted)
        {
            // A login kind that is not permitted and does not require audit shows N/A. Otherwise
            // the plain audit level applies, so permitted=false with required=true still shows
            // Required.
            if (permitted == false && required == false)
            {
                return Properties.Resources.DzInfoAuditNA;
            }

            return GetAuditLevelString(requested, required);
        }

        internal static string GetAuditLevelString(bool requested, bool required)
        {
            // Required outranks requested: requested=true with required=true shows Required, and
            // both false shows Not Required.
            if (required)
            {
                return Properties.Resources.DzInfoAuditRequired;
            }

            if (requested)
            {
                return Properties.Resources.DzInfoAuditRequested;
            }

            return Properties.Resources.DzInfoAuditNotRequired;
        }

        private static string GetAuditingString(AuditingDisplayInfo info)
        {
            // Maps the single availability flag to the Available or Not Available resource, which
            // becomes Model.AuditStatus.
            return info.IsAuditingAvailable ? Properties.Resources.DzInfoAuditAvailable : Properties.Resources.DzInfoAuditNotAvailable;
        }

        private static string GetSessionAuditingString(AuditSessionDesktopDisplayInfo info)
        {
            // A session counts as auditing only when AuditNow compares equal to true and auditing
            // is available. AuditNow true while auditing is unavailable still shows Not Auditing.
            return (info.AuditNow == true && info.IsAuditingAvailable) ? Properties.Resources.DzInfoSessionAuditing : Properties.Resources.DzInfoSessionNotAuditing;
        }

        private static string GetLocationOfAssignment(RoleAssignmentDisplayInfo info)
        {
            // A Local scope shows the zone's canonical name. A Computer scope or a Role scope
            // formats the computer name or the computer role into its own resource pattern. Any
            // other scope type shows the Unknown resource.
            return (info.ScopeType == ScopeType.Local) ?
                info.ZoneCanonicalName :
                (info.ScopeType == ScopeType.Computer) ?
                SafeFormat.Format(Properties.Resources.DzInfoLocationComputer, info.Computer) :
                (info.ScopeType == ScopeType.Role) ?
                    SafeFormat.Format(Properties.Resources.DzInfoLocationComputerRole, info.ComputerRole) :
                    Properties.Resources.DzInfoScopeTypeUnknown;
        }

        internal static string GetAvailableHours(TimeMap availableHours)
        {
            // A null map means no restriction and shows as all hours. All enabled gives all, all
            // disabled gives none, and a mix gives custom.
            return ((availableHours == null) || availableHours.AreAllEnabled())
                       ? Properties.Resources.DzInfoAll
                       : (availableHours.AreAllDisabled()
                              ? Properties.Resources.DzInfoNone
                              : Properties.Resources.DzInfoCustom);
        }

        private static string GetDateTime(DateTime? dateTime, string defaultValue)
        {
            if (dateTime.HasValue == false)
            {
                return defaultValue;
            }

            var result = dateTime.Value;
            // ToLocalTime treats a value whose Kind is Unspecified as UTC and leaves Local values
            // unchanged. The result is then printed with the current culture's default date and
            // time pattern.
            result = result.ToLocalTime();
            return result.ToString();
        }

        /// <summary>
        /// Handles the <see cref="Model.PropertyChanged"/> event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsLoaded is raised once for each finished, uncancelled run. Rows are only appended
            // here, so any reload must clear the lists first, as BrowseButtonClick does.
            if (string.Equals(e.PropertyName, "IsLoaded", System.StringComparison.Ordinal))
            {
                try
                {
                    // BeginUpdate stops repainting while rows are added. The finally block runs
                    // EndUpdate even if enumeration or item creation throws, so the list is not
                    // left frozen.
                    this.m_effectiveRoleList.BeginUpdate();
                    // The getter returns a deferred sorted query. It is enumerated here on the UI
                    // thread, the same thread on which DisplayInfoReported adds to the underlying
                    // list.
                    var effectiveRoles = this.m_model.GetEffectiveRoles();
                    foreach (var role in effectiveRoles)
                    {
                        this.m_effectiveRoleList.Items.Add(CreateItem(role));
                    }
                }
                finally
                {
                    this.m_effectiveRoleList.EndUpdate();
                }

                try
                {
                    this.m_roleAssignmentList.BeginUpdate();
                    var roleAssignments = this.m_model.GetRoleAssignments();
                    foreach (var assignment in roleAssignments)
                    {
                        this.m_roleAssignmentList.Items.Add(CreateItem(assignment));
                    }
                }
                finally
                {
                    this.m_roleAssignmentList.EndUpdate();
                }

                try
                {
                    this.m_roleDefinitionList.BeginUpdate();
                    var roleDefinitions = this.m_model.GetRoleDefinitions();
                    foreach (var definition in roleDefinitions)
                    {
                        this.m_roleDefinitionList.Items.Add(CreateItem(definition));
                    }
                }
                finally
                {
                    this.m_roleDefinitionList.EndUpdate();
                }

                try
                {
                    this.m_desktopList.BeginUpdate();
                    var desktops = this.m_model.GetDesktops();
                    foreach (var desktop in desktops)
                    {
                        this.m_desktopList.Items.Add(CreateItem(desktop));
                    }
                }
                finally
                {
                    this.m_desktopList.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="Button.Click"/> of the <see cref="m_browseButton"/>.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void BrowseButtonClick(object sender, EventArgs e)
        {
            var picker = new ObjectPicker();
            // First scope: users across the enterprise domain, joined down-level domains and the
            // global catalog, with this scope selected when the picker opens.
            var ms = new Scope
                     {
                         Types = ObjectPickerScopeType.UserDefinedGlobalCatalog |
                             ObjectPickerScopeType.DownlevelJoinedDomain | ObjectPickerScopeType.EnterpriseDomain |
                             ObjectPickerScopeType.GlobalCatalog,
                         Flags = ObjectPickerScopeFlag.StartingScope |
                             ObjectPickerScopeFlag.GlobalCatalog | ObjectPickerScopeFlag.FilterOutInvalidFilters,
                         UpLevelFilters = ObjectPickerUplevelFilter.UpLevelUser
                     };
            // Second scope: the target computer itself, offering users and the built-in,
            // universal, global and domain-local group kinds.
            var cs = new Scope
                     {
                         Types = ObjectPickerScopeType.TargetComputer,
#pragma warning disable CS0618
                         Flags = ObjectPickerScopeFlag.StartingScope | ObjectPickerScopeFlag.TargetComputer
                             | ObjectPickerScopeFlag.FilterOutInvalidFilters,
#pragma warning restore CS0618
                         DownLevelFilters = ObjectPickerDownlevelFilter.User |
                             ObjectPickerDownlevelFilter.BuiltInGroup | ObjectPickerDownlevelFilter.UniversalGroup |
                             ObjectPickerDownlevelFilter.GlobalGroup | ObjectPickerDownlevelFilter.DomainLocalGroup
                     };

            picker.Scopes.Add(ms);
            picker.Scopes.Add(cs);
            // The object SID is requested as an extra attribute so the selection can be turned
            // into an account name below.
            picker.AdditionalAttributes.Add(AttributeType.ObjectSid);
            picker.Options = ObjectPickerOptions.Multiselect | ObjectPickerOptions.NoServices |
                ObjectPickerOptions.IncludeHiddenObjects | ObjectPickerOptions.IncludeDisabledObjects |
                ObjectPickerOptions.DoNotSearchGlobalCatalog | ObjectPickerOptions.DoNotSearchDownlevelScopes;
            if (picker.ShowDialog(this) == DialogResult.OK)
            {
                if (picker.SelectedItems.Count > 0)
                {
                    // Only the first selected object is used. Its SID bytes start at offset 0 of
                    // the attribute value and are resolved to an account name by NameFormats.
                    var item = picker.SelectedItems[0];
                    var sid = new SecurityIdentifier((byte[])item.AdditionalAttributes[AttributeType.ObjectSid], 0);
                    var newSamName = NameFormats.GetAccountName(sid);
                    // The IsLoaded handler appends rows, so all four lists are emptied before the
                    // next retrieval.
                    this.m_effectiveRoleList.Items.Clear();
                    this.m_roleAssignmentList.Items.Clear();
                    this.m_roleDefinitionList.Items.Clear();
                    this.m_desktopList.Items.Clear();
                    this.m_model.RetrieveData(newSamName);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="ListView.ItemActivate"/> of the <see cref="m_effectiveRoleList"/>.
        /// The event is raised when the item is double clicked.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void EffectiveRoleListItemActivate(object sender, EventArgs e)
        {
            if (this.m_effectiveRoleList.SelectedItems.Count > 0)
            {
                if (this.m_effectiveRoleList.SelectedItems[0].Tag is EffectiveRoleDisplayInfo item)
                {
                    // An effective role without a canonical name cannot be matched to a
                    // definition, so activating it does nothing.
                    if (item.RoleCanonicalName != null)
                    {
                        this.OnRoleProperties(item.RoleCanonicalName);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="ListView.ItemActivate"/> of the <see cref="m_roleAssignmentList"/>.
        /// The event is raised when the item is double clicked.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void RoleAssignmentListItemActivate(object sender, EventArgs e)
        {
            if (this.m_roleAssignmentList.SelectedItems.Count > 0)
            {
                if (this.m_roleAssignmentList.SelectedItems[0].Tag is RoleAssignmentDisplayInfo item)
                {
                    this.OnProperties(item);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="ListView.ItemActivate"/> of the <see cref="m_roleDefinitionList"/>.
        /// The event is raised when the item is double clicked.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void RoleDefinitionListItemActivate(object sender, EventArgs e)
        {
            if (this.m_roleDefinitionList.SelectedItems.Count > 0)
            {
                if (this.m_roleDefinitionList.SelectedItems[0].Tag is RoleDefinitionDisplayInfo item)
                {
                    this.OnProperties(item);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="Button.Click"/> of the <see cref="m_closeButton"/>.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void CloseButtonClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Raises the <see cref="Control.HelpRequested" /> event.
        /// </summary>
        /// <param name="hevent">A <see cref="HelpEventArgs" /> that contains the event data.</param>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Indices follow the order in which InitializeComponent adds the tab pages: login
            // rights, effective roles, assignments, definitions, auditing. Any other index shows
            // no help.
            switch (this.m_tabControl.SelectedIndex)
            {
                case 0:
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_T_LoginRights.html");
                    break;

                case 1:
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_T_EffectiveRoles.html");
                    break;

                case 2:
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_T_RoleAssignment.html");
                    break;

                case 3:
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_T_RoleDef.html");
                    break;

                case 4:
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_T_Auditing.html");
                    break;
            }
        }

        /// <summary>
        /// Handles the <see cref="ContextMenuStrip.Opening"/> event of the context menu.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the menu from appearing. This happens when the sender is not a
            // strip, when the strip is not one of the three known menus, or when the selection
            // yields no actions.
            if (!(sender is ContextMenuStrip menu))
            {
                e.Cancel = true;
                return;
            }

            IEnumerable<ToolStripMenuItem> menuItems = null;
            if (menu == this.m_effectiveRoleContextMenu)
            {
                menuItems = this.GetToolStripItems(this.m_effectiveRoleList);
            }
            else if (menu == this.m_roleAssignmentContextMenu)
            {
                menuItems = this.GetToolStripItems(this.m_roleAssignmentList);
            }
            else if (menu == this.m_roleDefinitionContextMenu)
            {
                menuItems = this.GetToolStripItems(this.m_roleDefinitionList);
            }

            if (menuItems == null || !menuItems.Any())
            {
                e.Cancel = true;
                return;
            }

            // Items are rebuilt on every opening so they match the current selection. This also
            // removes the designer's item.
            menu.Items.Clear();
            foreach (var menuItem in menuItems)
            {
                menu.Items.Add(menuItem);
            }
        }

        private void OnRoleProperties(string roleCanonicalName)
        {
            // Looks the role up, ignoring case, among the definitions already retrieved. A role
            // that appears only as an effective role or an assignment, and not among the
            // definitions, produces an error box that names it.
            var item = this.m_model.GetRoleDefinition(roleCanonicalName);
            if (item != null)
            {
                this.OnProperties(item);
            }
            else
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(string.Format(Properties.Resources.ErrorCannotFindRoleDefinition, roleCanonicalName));
            }
        }

        private void OnProperties(RoleAssignmentDisplayInfo item)
        {
            if (item != null)
            {
                // The properties dialog is modal and is disposed as soon as it closes.
                using (var dlg = new RoleAssignmentPropertiesDialog())
                {
                    dlg.InitializeData(item);
                    dlg.ShowDialog(this);
                }
            }
        }

        private void OnProperties(RoleDefinitionDisplayInfo item)
        {
            if (item != null)
            {
                using (var dlg = new RolePropertiesDialog())
                {
                    // The rights and their criteria come from Model's cached data for this
                    // canonical name. An unknown name gives an empty dictionary.
                    dlg.InitializeData(item, this.m_model.GetRights(item.CanonicalName));
                    dlg.ShowDialog(this);
                }
            }
        }

        private IEnumerable<ToolStripMenuItem> GetToolStripItems(ListView listView)
        {
            var result = new List<ToolStripMenuItem>();
            // Exactly one selected row is needed. Zero or several selected rows return an empty
            // list, which makes ContextMenuOpening cancel the menu.
            if (listView.SelectedItems.Count != 1)
            {
                return result;
            }

            // The Tag's type tells which list the row came from. Branches are tried in the order
            // effective role, assignment, definition, and the first non-null cast wins.
            var effectiveRole = listView.SelectedItems[0].Tag as EffectiveRoleDisplayInfo;
            var roleAssignment = listView.SelectedItems[0].Tag as RoleAssignmentDisplayInfo;
            var roleDefinition = listView.SelectedItems[0].Tag as RoleDefinitionDisplayInfo;
            if (effectiveRole != null)
            {
                if (!string.IsNullOrEmpty(effectiveRole.RoleCanonicalName))
                {
                    result.Add(this.GetToolStripItem(
                        Properties.Resources.MenuRoleProperties,
                        () => this.OnRoleProperties(effectiveRole.RoleCanonicalName)));
                }
            }
            else if (roleAssignment != null)
            {
                // An assignment row always offers its own properties. It also offers the role's
                // properties when the role's canonical name is known.
                result.Add(this.GetToolStripItem(
                    Properties.Resources.MenuAssignmentProperties, () => this.OnProperties(roleAssignment)));
                if (!string.IsNullOrEmpty(roleAssignment.RoleCanonicalName))
                {
                    result.Add(this.GetToolStripItem(
                        Properties.Resources.MenuRoleProperties,
                        () => this.OnRoleProperties(roleAssignment.RoleCanonicalName)));
                }
            }
            else if (roleDefinition != null)
            {
                result.Add(this.GetToolStripItem(Properties.Resources.MenuProperties, () => this.OnProperties(roleDefinition)));
            }

            return result;
        }

        private ToolStripMenuItem GetToolStripItem(string text, Action action)
        {
            var result = new ToolStripMenuItem(text);
            // The lambda captures the action and runs it on every click of this item.
            result.Click += (o, e)  => action.Invoke();
            return result;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> if managed resources should be disposed; otherwise, <see langword="false" />.</param>
        protected override void Dispose(bool disposing)
        {
            // The container holds the binding source and the three context menus that
            // InitializeComponent creates with it.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree. The tab page order fixes the indices used by OnHelpRequested,
        /// and each ListView's column order must match the cell order in the matching CreateItem.
        /// The Text bindings name Model properties as strings, so they must stay in step with
        /// Model. The close button is also the CancelButton, so Esc closes the dialog through
        /// CloseButtonClick.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthorizationCenterDialog));
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_effectiveLoginRightsPage = new System.Windows.Forms.TabPage();
            this.m_effectiveLoginRightsLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_consoleLoginGroupBox = new System.Windows.Forms.GroupBox();
            this.m_consoleLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_consolePermittedLabel = new System.Windows.Forms.Label();
            this.m_consolePermitted = new System.Windows.Forms.Label();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_consoleAuditLevelLabel = new System.Windows.Forms.Label();
            this.m_consoleAuditLevel = new System.Windows.Forms.Label();
            this.m_remoteLoginGroupBox = new System.Windows.Forms.GroupBox();
            this.m_remoteLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_remotePermittedLabel = new System.Windows.Forms.Label();
            this.m_remotePermitted = new System.Windows.Forms.Label();
            this.m_remoteAuditLevelLabel = new System.Windows.Forms.Label();
            this.m_remoteAuditLevel = new System.Windows.Forms.Label();
            this.m_effectiveRolesPage = new System.Windows.Forms.TabPage();
            this.m_effectiveRoleList = new System.Windows.Forms.ListView();
            this.m_effectiveRoleNameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_effectiveRoleZoneColumn = new System.Windows.Forms.ColumnHeader();
            this.m_effectiveRoleStatusColumn = new System.Windows.Forms.ColumnHeader();
            this.m_effectiveRoleContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dummyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_roleAssignmentsPage = new System.Windows.Forms.TabPage();
            this.m_roleAssignmentList = new System.Windows.Forms.ListView();
            this.m_roleAssignmentNameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentObjectColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentLocationColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentLocalColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentNetworkColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentStartTimeColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentEndTimeColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentStatusColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleAssignmentContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dummyToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.m_roleDefinitionsPage = new System.Windows.Forms.TabPage();
            this.m_roleDefinitionList = new System.Windows.Forms.ListView();
            this.m_roleDefinitionNameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionZoneColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionLoginColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionAuditLevelColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionRescueRightColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionAvailableHoursColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionStatusColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionMfaRequiredColumn = new System.Windows.Forms.ColumnHeader();
            this.m_roleDefinitionContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dummyToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.m_auditingPage = new System.Windows.Forms.TabPage();
            this.m_desktopList = new System.Windows.Forms.ListView();
            this.m_auditingSessionColumn = new System.Windows.Forms.ColumnHeader();
            this.m_auditingDesktopNameColumn = new System.Windows.Forms.ColumnHeader();
            this.m_auditingStatusColumn = new System.Windows.Forms.ColumnHeader();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_agentLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_agentVersionLabel = new System.Windows.Forms.Label();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_user = new System.Windows.Forms.Label();
            this.m_userLabel = new System.Windows.Forms.Label();
            this.m_zoneLabel = new System.Windows.Forms.Label();
            this.m_zone = new System.Windows.Forms.TextBox();
            this.m_auditLabel = new System.Windows.Forms.Label();
            this.m_audit = new System.Windows.Forms.Label();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_psRemoteGroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_psPermittedLabel = new System.Windows.Forms.Label();
            this.m_psPermittedVal = new System.Windows.Forms.Label();
            this.m_psAuditLabel = new System.Windows.Forms.Label();
            this.m_psAuditVal = new System.Windows.Forms.Label();
            this.m_layout.SuspendLayout();
            this.m_tabControl.SuspendLayout();
            this.m_effectiveLoginRightsPage.SuspendLayout();
            this.m_effectiveLoginRightsLayout.SuspendLayout();
            this.m_consoleLoginGroupBox.SuspendLayout();
            this.m_consoleLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_remoteLoginGroupBox.SuspendLayout();
            this.m_remoteLayout.SuspendLayout();
            this.m_effectiveRolesPage.SuspendLayout();
            this.m_effectiveRoleContextMenu.SuspendLayout();
            this.m_roleAssignmentsPage.SuspendLayout();
            this.m_roleAssignmentContextMenu.SuspendLayout();
            this.m_roleDefinitionsPage.SuspendLayout();
            this.m_roleDefinitionContextMenu.SuspendLayout();
            this.m_auditingPage.SuspendLayout();
            this.m_agentLayout.SuspendLayout();
            this.m_mainLayout.SuspendLayout();
            this.m_psRemoteGroupBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layout
            // 
            resources.ApplyResources(this.m_layout, "m_layout");
            this.m_layout.Controls.Add(this.m_tabControl, 0, 1);
            this.m_layout.Controls.Add(this.m_closeButton, 1, 2);
            this.m_layout.Controls.Add(this.m_agentLayout, 0, 2);
            this.m_layout.Controls.Add(this.m_mainLayout, 0, 0);
            this.m_layout.Name = "m_layout";
            // 
            // m_tabControl
            // 
            this.m_layout.SetColumnSpan(this.m_tabControl, 2);
            this.m_tabControl.Controls.Add(this.m_effectiveLoginRightsPage);
            this.m_tabControl.Controls.Add(this.m_effectiveRolesPage);
            this.m_tabControl.Controls.Add(this.m_roleAssignmentsPage);
            this.m_tabControl.Controls.Add(this.m_roleDefinitionsPage);
            this.m_tabControl.Controls.Add(this.m_auditingPage);
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_effectiveLoginRightsPage
            // 
            this.m_effectiveLoginRightsPage.Controls.Add(this.m_effectiveLoginRightsLayout);
            resources.ApplyResources(this.m_effectiveLoginRightsPage, "m_effectiveLoginRightsPage");
            this.m_effectiveLoginRightsPage.Name = "m_effectiveLoginRightsPage";
            this.m_effectiveLoginRightsPage.UseVisualStyleBackColor = true;
            // 
            // m_effectiveLoginRightsLayout
            // 
            resources.ApplyResources(this.m_effectiveLoginRightsLayout, "m_effectiveLoginRightsLayout");
            this.m_effectiveLoginRightsLayout.Controls.Add(this.m_psRemoteGroupBox, 0, 2);
            this.m_effectiveLoginRightsLayout.Controls.Add(this.m_consoleLoginGroupBox, 0, 0);
            this.m_effectiveLoginRightsLayout.Controls.Add(this.m_remoteLoginGroupBox, 0, 1);
            this.m_effectiveLoginRightsLayout.Name = "m_effectiveLoginRightsLayout";
            // 
            // m_consoleLoginGroupBox
            // 
            resources.ApplyResources(this.m_consoleLoginGroupBox, "m_consoleLoginGroupBox");
            this.m_consoleLoginGroupBox.Controls.Add(this.m_consoleLayout);
            this.m_consoleLoginGroupBox.Name = "m_consoleLoginGroupBox";
            this.m_consoleLoginGroupBox.TabStop = false;
            // 
            // m_consoleLayout
            // 
            resources.ApplyResources(this.m_consoleLayout, "m_consoleLayout");
            this.m_consoleLayout.Controls.Add(this.m_consolePermittedLabel, 0, 0);
            this.m_consoleLayout.Controls.Add(this.m_consolePermitted, 1, 0);
            this.m_consoleLayout.Controls.Add(this.m_consoleAuditLevelLabel, 0, 1);
            this.m_consoleLayout.Controls.Add(this.m_consoleAuditLevel, 1, 1);
            this.m_consoleLayout.Name = "m_consoleLayout";
            // 
            // m_consolePermittedLabel
            // 
            resources.ApplyResources(this.m_consolePermittedLabel, "m_consolePermittedLabel");
            this.m_consolePermittedLabel.Name = "m_consolePermittedLabel";
            // 
            // m_consolePermitted
            // 
            resources.ApplyResources(this.m_consolePermitted, "m_consolePermitted");
            this.m_consolePermitted.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ConsoleLogin", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_consolePermitted.Name = "m_consolePermitted";
            // 
            // m_consoleAuditLevelLabel
            // 
            resources.ApplyResources(this.m_consoleAuditLevelLabel, "m_consoleAuditLevelLabel");
            this.m_consoleAuditLevelLabel.Name = "m_consoleAuditLevelLabel";
            // 
            // m_consoleAuditLevel
            // 
            resources.ApplyResources(this.m_consoleAuditLevel, "m_consoleAuditLevel");
            this.m_consoleAuditLevel.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ConsoleAuditLevel", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_consoleAuditLevel.Name = "m_consoleAuditLevel";
            // 
            // m_remoteLoginGroupBox
            // 
            resources.ApplyResources(this.m_remoteLoginGroupBox, "m_remoteLoginGroupBox");
            this.m_remoteLoginGroupBox.Controls.Add(this.m_remoteLayout);
            this.m_remoteLoginGroupBox.Name = "m_remoteLoginGroupBox";
            this.m_remoteLoginGroupBox.TabStop = false;
            // 
            // m_remoteLayout
            // 
            resources.ApplyResources(this.m_remoteLayout, "m_remoteLayout");
            this.m_remoteLayout.Controls.Add(this.m_remotePermittedLabel, 0, 0);
            this.m_remoteLayout.Controls.Add(this.m_remotePermitted, 1, 0);
            this.m_remoteLayout.Controls.Add(this.m_remoteAuditLevelLabel, 0, 1);
            this.m_remoteLayout.Controls.Add(this.m_remoteAuditLevel, 1, 1);
            this.m_remoteLayout.Name = "m_remoteLayout";
            // 
            // m_remotePermittedLabel
            // 
            resources.ApplyResources(this.m_remotePermittedLabel, "m_remotePermittedLabel");
            this.m_remotePermittedLabel.Name = "m_remotePermittedLabel";
            // 
            // m_remotePermitted
            // 
            resources.ApplyResources(this.m_remotePermitted, "m_remotePermitted");
            this.m_remotePermitted.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "RemoteLogin", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_remotePermitted.Name = "m_remotePermitted";
            // 
            // m_remoteAuditLevelLabel
            // 
            resources.ApplyResources(this.m_remoteAuditLevelLabel, "m_remoteAuditLevelLabel");
            this.m_remoteAuditLevelLabel.Name = "m_remoteAuditLevelLabel";
            // 
            // m_remoteAuditLevel
            // 
            resources.ApplyResources(this.m_remoteAuditLevel, "m_remoteAuditLevel");
            this.m_remoteAuditLevel.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "RemoteAuditLevel", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_remoteAuditLevel.Name = "m_remoteAuditLevel";
            // 
            // m_effectiveRolesPage
            // 
            this.m_effectiveRolesPage.Controls.Add(this.m_effectiveRoleList);
            resources.ApplyResources(this.m_effectiveRolesPage, "m_effectiveRolesPage");
            this.m_effectiveRolesPage.Name = "m_effectiveRolesPage";
            this.m_effectiveRolesPage.UseVisualStyleBackColor = true;
            // 
            // m_effectiveRoleList
            // 
            this.m_effectiveRoleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_effectiveRoleNameColumn,
            this.m_effectiveRoleZoneColumn,
            this.m_effectiveRoleStatusColumn});
            this.m_effectiveRoleList.ContextMenuStrip = this.m_effectiveRoleContextMenu;
            resources.ApplyResources(this.m_effectiveRoleList, "m_effectiveRoleList");
            this.m_effectiveRoleList.FullRowSelect = true;
            this.m_effectiveRoleList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_effectiveRoleList.HideSelection = false;
            this.m_effectiveRoleList.MultiSelect = false;
            this.m_effectiveRoleList.Name = "m_effectiveRoleList";
            this.m_effectiveRoleList.UseCompatibleStateImageBehavior = false;
            this.m_effectiveRoleList.View = System.Windows.Forms.View.Details;
            this.m_effectiveRoleList.ItemActivate += new System.EventHandler(this.EffectiveRoleListItemActivate);
            // 
            // m_effectiveRoleNameColumn
            // 
            resources.ApplyResources(this.m_effectiveRoleNameColumn, "m_effectiveRoleNameColumn");
            // 
            // m_effectiveRoleZoneColumn
            // 
            resources.ApplyResources(this.m_effectiveRoleZoneColumn, "m_effectiveRoleZoneColumn");
            // 
            // m_effectiveRoleStatusColumn
            // 
            resources.ApplyResources(this.m_effectiveRoleStatusColumn, "m_effectiveRoleStatusColumn");
            // 
            // m_effectiveRoleContextMenu
            // 
            this.m_effectiveRoleContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dummyToolStripMenuItem});
            this.m_effectiveRoleContextMenu.Name = "m_contextMenuStrip";
            resources.ApplyResources(this.m_effectiveRoleContextMenu, "m_effectiveRoleContextMenu");
            this.m_effectiveRoleContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuOpening);
            // 
            // dummyToolStripMenuItem
            // 
            this.dummyToolStripMenuItem.Name = "dummyToolStripMenuItem";
            resources.ApplyResources(this.dummyToolStripMenuItem, "dummyToolStripMenuItem");
            // 
            // m_roleAssignmentsPage
            // 
            this.m_roleAssignmentsPage.Controls.Add(this.m_roleAssignmentList);
            resources.ApplyResources(this.m_roleAssignmentsPage, "m_roleAssignmentsPage");
            this.m_roleAssignmentsPage.Name = "m_roleAssignmentsPage";
            this.m_roleAssignmentsPage.UseVisualStyleBackColor = true;
            // 
            // m_roleAssignmentList
            // 
            this.m_roleAssignmentList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_roleAssignmentNameColumn,
            this.m_roleAssignmentObjectColumn,
            this.m_roleAssignmentLocationColumn,
            this.m_roleAssignmentLocalColumn,
            this.m_roleAssignmentNetworkColumn,
            this.m_roleAssignmentStartTimeColumn,
            this.m_roleAssignmentEndTimeColumn,
            this.m_roleAssignmentStatusColumn});
            this.m_roleAssignmentList.ContextMenuStrip = this.m_roleAssignmentContextMenu;
            resources.ApplyResources(this.m_roleAssignmentList, "m_roleAssignmentList");
            this.m_roleAssignmentList.FullRowSelect = true;
            this.m_roleAssignmentList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_roleAssignmentList.HideSelection = false;
            this.m_roleAssignmentList.MultiSelect = false;
            this.m_roleAssignmentList.Name = "m_roleAssignmentList";
            this.m_roleAssignmentList.UseCompatibleStateImageBehavior = false;
            this.m_roleAssignmentList.View = System.Windows.Forms.View.Details;
            this.m_roleAssignmentList.ItemActivate += new System.EventHandler(this.RoleAssignmentListItemActivate);
            // 
            // m_roleAssignmentNameColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentNameColumn, "m_roleAssignmentNameColumn");
            // 
            // m_roleAssignmentObjectColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentObjectColumn, "m_roleAssignmentObjectColumn");
            // 
            // m_roleAssignmentLocationColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentLocationColumn, "m_roleAssignmentLocationColumn");
            // 
            // m_roleAssignmentLocalColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentLocalColumn, "m_roleAssignmentLocalColumn");
            // 
            // m_roleAssignmentNetworkColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentNetworkColumn, "m_roleAssignmentNetworkColumn");
            // 
            // m_roleAssignmentStartTimeColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentStartTimeColumn, "m_roleAssignmentStartTimeColumn");
            // 
            // m_roleAssignmentEndTimeColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentEndTimeColumn, "m_roleAssignmentEndTimeColumn");
            // 
            // m_roleAssignmentStatusColumn
            // 
            resources.ApplyResources(this.m_roleAssignmentStatusColumn, "m_roleAssignmentStatusColumn");
            // 
            // m_roleAssignmentContextMenu
            // 
            this.m_roleAssignmentContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dummyToolStripMenuItem1});
            this.m_roleAssignmentContextMenu.Name = "m_roleAssignmentContextMenu";
            resources.ApplyResources(this.m_roleAssignmentContextMenu, "m_roleAssignmentContextMenu");
            this.m_roleAssignmentContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuOpening);
            // 
            // dummyToolStripMenuItem1
            // 
            this.dummyToolStripMenuItem1.Name = "dummyToolStripMenuItem1";
            resources.ApplyResources(this.dummyToolStripMenuItem1, "dummyToolStripMenuItem1");
            // 
            // m_roleDefinitionsPage
            // 
            this.m_roleDefinitionsPage.Controls.Add(this.m_roleDefinitionList);
            resources.ApplyResources(this.m_roleDefinitionsPage, "m_roleDefinitionsPage");
            this.m_roleDefinitionsPage.Name = "m_roleDefinitionsPage";
            this.m_roleDefinitionsPage.UseVisualStyleBackColor = true;
            // 
            // m_roleDefinitionList
            // 
            this.m_roleDefinitionList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_roleDefinitionNameColumn,
            this.m_roleDefinitionZoneColumn,
            this.m_roleDefinitionLoginColumn,
            this.m_roleDefinitionAuditLevelColumn,
            this.m_roleDefinitionRescueRightColumn,
            this.m_roleDefinitionAvailableHoursColumn,
            this.m_roleDefinitionStatusColumn,
            this.m_roleDefinitionMfaRequiredColumn});
            this.m_roleDefinitionList.ContextMenuStrip = this.m_roleDefinitionContextMenu;
            resources.ApplyResources(this.m_roleDefinitionList, "m_roleDefinitionList");
            this.m_roleDefinitionList.FullRowSelect = true;
            this.m_roleDefinitionList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_roleDefinitionList.MultiSelect = false;
            this.m_roleDefinitionList.Name = "m_roleDefinitionList";
            this.m_roleDefinitionList.UseCompatibleStateImageBehavior = false;
            this.m_roleDefinitionList.View = System.Windows.Forms.View.Details;
            this.m_roleDefinitionList.ItemActivate += new System.EventHandler(this.RoleDefinitionListItemActivate);
            // 
            // m_roleDefinitionNameColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionNameColumn, "m_roleDefinitionNameColumn");
            // 
            // m_roleDefinitionZoneColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionZoneColumn, "m_roleDefinitionZoneColumn");
            // 
            // m_roleDefinitionLoginColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionLoginColumn, "m_roleDefinitionLoginColumn");
            // 
            // m_roleDefinitionAuditLevelColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionAuditLevelColumn, "m_roleDefinitionAuditLevelColumn");
            // 
            // m_roleDefinitionRescueRightColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionRescueRightColumn, "m_roleDefinitionRescueRightColumn");
            // 
            // m_roleDefinitionAvailableHoursColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionAvailableHoursColumn, "m_roleDefinitionAvailableHoursColumn");
            // 
            // m_roleDefinitionStatusColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionStatusColumn, "m_roleDefinitionStatusColumn");
            // 
            // m_roleDefinitionMfaRequiredColumn
            // 
            resources.ApplyResources(this.m_roleDefinitionMfaRequiredColumn, "m_roleDefinitionMfaRequiredColumn");
            // 
            // m_roleDefinitionContextMenu
            // 
            this.m_roleDefinitionContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dummyToolStripMenuItem2});
            this.m_roleDefinitionContextMenu.Name = "m_roleDefinitionContextMenu";
            resources.ApplyResources(this.m_roleDefinitionContextMenu, "m_roleDefinitionContextMenu");
            this.m_roleDefinitionContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuOpening);
            // 
            // dummyToolStripMenuItem2
            // 
            this.dummyToolStripMenuItem2.Name = "dummyToolStripMenuItem2";
            resources.ApplyResources(this.dummyToolStripMenuItem2, "dummyToolStripMenuItem2");
            // 
            // m_auditingPage
            // 
            this.m_auditingPage.Controls.Add(this.m_desktopList);
            resources.ApplyResources(this.m_auditingPage, "m_auditingPage");
            this.m_auditingPage.Name = "m_auditingPage";
            this.m_auditingPage.UseVisualStyleBackColor = true;
            // 
            // m_desktopList
            // 
            this.m_desktopList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_auditingSessionColumn,
            this.m_auditingDesktopNameColumn,
            this.m_auditingStatusColumn});
            resources.ApplyResources(this.m_desktopList, "m_desktopList");
            this.m_desktopList.FullRowSelect = true;
            this.m_desktopList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_desktopList.HideSelection = false;
            this.m_desktopList.MultiSelect = false;
            this.m_desktopList.Name = "m_desktopList";
            this.m_desktopList.UseCompatibleStateImageBehavior = false;
            this.m_desktopList.View = System.Windows.Forms.View.Details;
            // 
            // m_auditingSessionColumn
            // 
            resources.ApplyResources(this.m_auditingSessionColumn, "m_auditingSessionColumn");
            // 
            // m_auditingDesktopNameColumn
            // 
            resources.ApplyResources(this.m_auditingDesktopNameColumn, "m_auditingDesktopNameColumn");
            // 
            // m_auditingStatusColumn
            // 
            resources.ApplyResources(this.m_auditingStatusColumn, "m_auditingStatusColumn");
            // 
            // m_closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.UseVisualStyleBackColor = true;
            this.m_closeButton.Click += new System.EventHandler(this.CloseButtonClick);
            // 
            // m_agentLayout
            // 
            this.m_agentLayout.Controls.Add(this.m_agentVersionLabel, 0, 0);
            resources.ApplyResources(this.m_agentLayout, "m_agentLayout");
            this.m_agentLayout.Name = "m_agentLayout";
            // 
            // m_agentVersionLabel
            // 
            resources.ApplyResources(this.m_agentVersionLabel, "m_agentVersionLabel");
            this.m_agentVersionLabel.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "AgentSuiteVersion", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_agentVersionLabel.Name = "m_agentVersionLabel";
            // 
            // m_mainLayout
            // 
            resources.ApplyResources(this.m_mainLayout, "m_mainLayout");
            this.m_layout.SetColumnSpan(this.m_mainLayout, 2);
            this.m_mainLayout.Controls.Add(this.m_user, 1, 2);
            this.m_mainLayout.Controls.Add(this.m_userLabel, 0, 2);
            this.m_mainLayout.Controls.Add(this.m_zoneLabel, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_zone, 1, 0);
            this.m_mainLayout.Controls.Add(this.m_auditLabel, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_audit, 1, 1);
            this.m_mainLayout.Controls.Add(this.m_browseButton, 2, 2);
            this.m_mainLayout.Name = "m_mainLayout";
            // 
            // m_user
            // 
            resources.ApplyResources(this.m_user, "m_user");
            this.m_user.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "User", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_user.Name = "m_user";
            this.m_user.UseMnemonic = false;
            // 
            // m_userLabel
            // 
            resources.ApplyResources(this.m_userLabel, "m_userLabel");
            this.m_userLabel.Name = "m_userLabel";
            // 
            // m_zoneLabel
            // 
            resources.ApplyResources(this.m_zoneLabel, "m_zoneLabel");
            this.m_zoneLabel.Name = "m_zoneLabel";
            // 
            // m_zone
            // 
            resources.ApplyResources(this.m_zone, "m_zone");
            this.m_zone.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_mainLayout.SetColumnSpan(this.m_zone, 2);
            this.m_zone.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Zone", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_zone.Name = "m_zone";
            this.m_zone.ReadOnly = true;
            this.m_zone.TabStop = false;
            // 
            // m_auditLabel
            // 
            resources.ApplyResources(this.m_auditLabel, "m_auditLabel");
            this.m_auditLabel.Name = "m_auditLabel";
            // 
            // m_audit
            // 
            resources.ApplyResources(this.m_audit, "m_audit");
            this.m_mainLayout.SetColumnSpan(this.m_audit, 2);
            this.m_audit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "AuditStatus", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_audit.Name = "m_audit";
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.BrowseButtonClick);
            // 
            // m_psRemoteGroupBox
            // 
            resources.ApplyResources(this.m_psRemoteGroupBox, "m_psRemoteGroupBox");
            this.m_psRemoteGroupBox.Controls.Add(this.tableLayoutPanel1);
            this.m_psRemoteGroupBox.Name = "m_psRemoteGroupBox";
            this.m_psRemoteGroupBox.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_psPermittedLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_psPermittedVal, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_psAuditLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_psAuditVal, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_psPermittedLabel
            // 
            resources.ApplyResources(this.m_psPermittedLabel, "m_psPermittedLabel");
            this.m_psPermittedLabel.Name = "m_psPermittedLabel";
            // 
            // m_psPermittedVal
            // 
            resources.ApplyResources(this.m_psPermittedVal, "m_psPermittedVal");
            this.m_psPermittedVal.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "PsRemoteLogin", true));
            this.m_psPermittedVal.Name = "m_psPermittedVal";
            // 
            // m_psAuditLabel
            // 
            resources.ApplyResources(this.m_psAuditLabel, "m_psAuditLabel");
            this.m_psAuditLabel.Name = "m_psAuditLabel";
            // 
            // m_psAuditVal
            // 
            resources.ApplyResources(this.m_psAuditVal, "m_psAuditVal");
            this.m_psAuditVal.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "PsRemoteAuditLevel", true));
            this.m_psAuditVal.Name = "m_psAuditVal";
            // 
            // AuthorizationCenterDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_closeButton;
            this.Controls.Add(this.m_layout);
            this.Name = "AuthorizationCenterDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.m_tabControl.ResumeLayout(false);
            this.m_effectiveLoginRightsPage.ResumeLayout(false);
            this.m_effectiveLoginRightsLayout.ResumeLayout(false);
            this.m_effectiveLoginRightsLayout.PerformLayout();
            this.m_consoleLoginGroupBox.ResumeLayout(false);
            this.m_consoleLoginGroupBox.PerformLayout();
            this.m_consoleLayout.ResumeLayout(false);
            this.m_consoleLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_remoteLoginGroupBox.ResumeLayout(false);
            this.m_remoteLoginGroupBox.PerformLayout();
            this.m_remoteLayout.ResumeLayout(false);
            this.m_remoteLayout.PerformLayout();
            this.m_effectiveRolesPage.ResumeLayout(false);
            this.m_effectiveRoleContextMenu.ResumeLayout(false);
            this.m_roleAssignmentsPage.ResumeLayout(false);
            this.m_roleAssignmentContextMenu.ResumeLayout(false);
            this.m_roleDefinitionsPage.ResumeLayout(false);
            this.m_roleDefinitionContextMenu.ResumeLayout(false);
            this.m_auditingPage.ResumeLayout(false);
            this.m_agentLayout.ResumeLayout(false);
            this.m_agentLayout.PerformLayout();
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.m_psRemoteGroupBox.ResumeLayout(false);
            this.m_psRemoteGroupBox.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Represents the display data.
        /// </summary>
        private class Model : INotifyPropertyChanged
        {
            /// <summary>
            /// Created once per Model and reused for every retrieval. Its Run method is invoked
            /// from the worker's DoWork.
            /// </summary>
            private readonly DisplayInfoController m_controller;
            /// <summary>
            /// Created by the first RetrieveData and reused afterwards. While it is busy, further
            /// RetrieveData calls are ignored.
            /// </summary>
            private BackgroundWorker m_worker;
            private bool m_isAdministrator;
            private string m_user;
            private string m_zone;
            private string m_consoleLogin;
            private string m_consoleAuditLevel;
            private string m_remoteLogin;
            private string m_remoteAuditLevel;
            private string m_psRemoteLogin;
            private string m_psRemoteAuditLevel;
            private string m_auditStatus;
            /// <summary>
            /// These collections are filled by DisplayInfoReported and cleared at the start of each
            /// RetrieveData.
            /// </summary>
            private readonly List<EffectiveRoleDisplayInfo> m_effectiveRoles = new List<EffectiveRoleDisplayInfo>();
            private readonly List<RoleAssignmentDisplayInfo> m_roleAssignments = new List<RoleAssignmentDisplayInfo>();
            private readonly List<RoleDefinitionDisplayInfo> m_roleDefinitions = new List<RoleDefinitionDisplayInfo>();
            private readonly List<AuditSessionDesktopDisplayInfo> m_desktops = new List<AuditSessionDesktopDisplayInfo>();
            /// <summary>
            /// Right lists grouped by role canonical name, with keys compared ignoring case.
            /// </summary>
            private readonly Dictionary<string, List<RoleDefinitionRightDisplayInfo>> m_rights = new Dictionary<string, List<RoleDefinitionRightDisplayInfo>>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Criteria lists keyed by GetCriteriaKey, with keys also compared ignoring case.
            /// </summary>
            private readonly Dictionary<string, List<RightDefinitionCriteriaDisplayInfo>> m_criterion = new Dictionary<string, List<RightDefinitionCriteriaDisplayInfo>>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = new PropertyChangedEventHandler((d, e) => { });

            /// <summary>
            /// Initializes a new instance of the <see cref="Model"/> class.
            /// </summary>
            /// <param name="control">The control to sync caller thread.</param>
            public Model(Control control)
            {
                var agentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                this.AgentVersion = SafeFormat.Format("{0}.{1}.{2}-{3}", agentVersion.Major, agentVersion.Minor, agentVersion.Build, agentVersion.Revision);

                // This text is shown by the bound agent-version label at the bottom of the dialog.
                this.AgentSuiteVersion = string.Format("{0} (Version: {1})", Properties.Resources.__SUITE_NAME_ABOUT, this.AgentVersion);
                using (var current = WindowsIdentity.GetCurrent())
                {
                    // BuiltinAdministratorsSid needs no domain SID, so null is passed. Membership
                    // is tested against the group SIDs of the current process identity.
                    var localAdminsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    this.IsAdministrator =
                    current.Groups.OfType<SecurityIdentifier>().Any(
                            sid => sid.Equals(localAdminsSid));
                }

                // Placeholder texts shown until the first reports arrive.
                this.User = Properties.Resources.DzInfoLoading;
                this.Zone = Properties.Resources.DzInfoLoading;
                this.AuditStatus = Properties.Resources.DzInfoAuditLoading;

                this.m_controller = new DisplayInfoController();
                // Reports are posted to the control's thread with BeginInvoke, so the lists and
                // property notifications that drive the bindings are only touched on the UI
                // thread. BeginInvoke needs the control's handle, which exists once OnLoad starts
                // retrieval.
                this.m_controller.DisplayInfoReported += (o, e) => control.BeginInvoke(new Action<DisplayInfoReportedEventArgs>(this.DisplayInfoReported), e);
            }

            private void DisplayInfoReported(DisplayInfoReportedEventArgs e)
            {
                // The checks are independent rather than else-if, so a report object that matches
                // several types is handled by each matching branch.
                if (e.Info is UserDisplayInfo userDisplayInfo)
                {
                    this.User = userDisplayInfo.Name;
                }

                if (e.Info is EffectiveRoleDisplayInfo effectiveRoleDisplayInfo)
                {
                    m_effectiveRoles.Add(effectiveRoleDisplayInfo);
                }

                if (e.Info is LoginDisplayInfo loginDisplayInfo)
                {
                    // A nonzero login type means that kind is permitted. For example,
                    // ConsoleLoginType 0 with ConsoleAuditRequired true gives No for permission
                    // and Required for audit level.
                    bool consoleLogin = loginDisplayInfo.ConsoleLoginType != 0;
                    ConsoleLogin = AuthorizationCenterDialog.GetYesNo(consoleLogin);
                    ConsoleAuditLevel = AuthorizationCenterDialog.GetEffectiveAuditLevelString(loginDisplayInfo.ConsoleAuditRequested, loginDisplayInfo.ConsoleAuditRequired, consoleLogin);

                    bool remoteLogin = loginDisplayInfo.RemoteLoginType != 0;
                    RemoteLogin = AuthorizationCenterDialog.GetYesNo(remoteLogin);
                    RemoteAuditLevel = AuthorizationCenterDialog.GetEffectiveAuditLevelString(loginDisplayInfo.RemoteAuditRequested, loginDisplayInfo.RemoteAuditRequired, remoteLogin);

                    bool psRemoteLogin = loginDisplayInfo.PsRemoteLoginType != 0;
                    PsRemoteLogin = AuthorizationCenterDialog.GetYesNo(psRemoteLogin);
                    PsRemoteAuditLevel = AuthorizationCenterDialog.GetEffectiveAuditLevelString(loginDisplayInfo.PsRemoteAuditRequested, loginDisplayInfo.PsRemoteAuditRequired, psRemoteLogin);
                }

                if (e.Info is RoleAssignmentDisplayInfo roleAssignmentDisplayInfo)
                {
                    this.m_roleAssignments.Add(roleAssignmentDisplayInfo);
                }

                if (e.Info is RoleDefinitionDisplayInfo roleDefinitionDisplayInfo)
                {
                    this.m_roleDefinitions.Add(roleDefinitionDisplayInfo);
                }

                if (e.Info is RoleDefinitionRightDisplayInfo roleRightDisplayInfo)
                {
                    List<RoleDefinitionRightDisplayInfo> list;
                    // The first right of a role creates that role's list. Later rights of the same
                    // role, in any letter case, are added to the same list.
                    if (!this.m_rights.TryGetValue(roleRightDisplayInfo.RoleCanonicalName, out list))
                    {
                        list = new List<RoleDefinitionRightDisplayInfo>();
                        this.m_rights.Add(roleRightDisplayInfo.RoleCanonicalName, list);
                    }

                    list.Add(roleRightDisplayInfo);
                }

                if (e.Info is RightDefinitionCriteriaDisplayInfo rightCriteriaDisplayInfo)
                {
                    List<RightDefinitionCriteriaDisplayInfo> list;
                    // Criteria belong to a right within a role, so both names form the key. For
                    // example, right "R1" in role "Ops/Zone" gives "R1@Ops/Zone".
                    var key = GetCriteriaKey(rightCriteriaDisplayInfo.RoleCanonicalName, rightCriteriaDisplayInfo.RightReference);
                    if (!this.m_criterion.TryGetValue(key, out list))
                    {
                        list = new List<RightDefinitionCriteriaDisplayInfo>();
                        this.m_criterion.Add(key, list);
                    }

                    list.Add(rightCriteriaDisplayInfo);
                }

                if (e.Info is GeneralDisplayInfo generalDataDisplayInfo)
                {
                    this.Zone = generalDataDisplayInfo.ZoneCanonicalName;
                }

                if (e.Info is AuditingDisplayInfo auditingDisplayInfo)
                {
                    this.AuditStatus = AuthorizationCenterDialog.GetAuditingString(auditingDisplayInfo);
                }

                if (e.Info is AuditSessionDesktopDisplayInfo auditSessionDesktopDisplayInfo)
                {
                    this.m_desktops.Add(auditSessionDesktopDisplayInfo);
                }
            }

            public IEnumerable<EffectiveRoleDisplayInfo> GetEffectiveRoles()
            {
                // Sorted by role reference, then active before inactive. For example, two rows
                // named "A", one inactive and one active, list the active one first.
                return
                    this.m_effectiveRoles.OrderBy(r => r.RoleReference).ThenBy(r => r.IsActive ? 0 : 1);
            }

            public IEnumerable<RoleAssignmentDisplayInfo> GetRoleAssignments()
            {
                return
                    this.m_roleAssignments.OrderBy(r => r.RoleReference).ThenBy(r => r.IsActive ? 0 : 1);
            }

            public IEnumerable<RoleDefinitionDisplayInfo> GetRoleDefinitions()
            {
                return
                    this.m_roleDefinitions.OrderBy(r => r.RoleReference).ThenBy(r => r.IsActive ? 0 : 1);
            }

            public IEnumerable<AuditSessionDesktopDisplayInfo> GetDesktops()
            {
                // Sessions are listed in ascending session-id order.
                return
                    this.m_desktops.OrderBy(d => d.SessionId);
            }

            public RoleDefinitionDisplayInfo GetRoleDefinition(string roleCanonicalName)
            {
                // Returns the first definition whose canonical name matches ignoring case, or null
                // when none does.
                return this.m_roleDefinitions.FirstOrDefault(
                    r => string.Equals(r.CanonicalName, roleCanonicalName, StringComparison.OrdinalIgnoreCase));
            }

            public Dictionary<RoleDefinitionRightDisplayInfo, List<RightDefinitionCriteriaDisplayInfo>> GetRights(string roleCanonicalName)
            {
                // Maps each right of the role to its criteria list. Only rights of type DeleTest
                // look up criteria, under the key from GetCriteriaKey. Other rights, and DeleTest
                // rights without criteria, get a new empty list. A role with no recorded rights
                // gives an empty dictionary.
                return this.m_rights.ContainsKey(roleCanonicalName)
                           ? this.m_rights[roleCanonicalName].ToDictionary(
                               r => r,
                               r =>
                               (r.RightType == RightType.DeleTest && this.m_criterion.ContainsKey(GetCriteriaKey(roleCanonicalName, r.RightReference)))
                                   ? this.m_criterion[GetCriteriaKey(roleCanonicalName, r.RightReference)]
                                   : new List<RightDefinitionCriteriaDisplayInfo>())
                           : Enumerable.Empty<RoleDefinitionRightDisplayInfo>().ToDictionary(
                               r => r, r => new List<RightDefinitionCriteriaDisplayInfo>());
            }

            /// <summary>
            /// Get the key of the criteria in the specific role.
            /// </summary>
            /// <param name="roleCanonicalName">The role canonical name.</param>
            /// <param name="rightReference">The right reference.</param>
            /// <returns>The key.</returns>
            private static string GetCriteriaKey(string roleCanonicalName, string rightReference)
            {
                // The right comes first, then "@", then the role, so the same right name in two
                // roles gives two keys.
                return SafeFormat.Format("{0}@{1}", rightReference, roleCanonicalName);
            }

            public void RetrieveData(string samName)
            {
                // A running retrieval is not restarted. The request is dropped, and the
                // collections and texts are left as they are.
                if (this.m_worker != null && this.m_worker.IsBusy)
                {
                    return;
                }

                // Shows loading text for the user and the console and remote fields while the new
                // run is in progress.
                this.User = Properties.Resources.DzInfoLoading;
                this.ConsoleLogin = Properties.Resources.DzInfoLoading;
                this.ConsoleAuditLevel = Properties.Resources.DzInfoLoading;
                this.RemoteLogin = Properties.Resources.DzInfoLoading;
                this.RemoteAuditLevel = Properties.Resources.DzInfoLoading;

                // The collections are cleared before the worker starts, so results from an earlier
                // run do not mix with new reports.
                this.m_effectiveRoles.Clear();
                this.m_roleAssignments.Clear();
                this.m_roleDefinitions.Clear();
                this.m_desktops.Clear();
                this.m_rights.Clear();
                this.m_criterion.Clear();

                if (this.m_worker == null)
                {
                    // Cancellation support must be enabled, because Cancel calls CancelAsync.
                    this.m_worker = new BackgroundWorker
                    {
                        WorkerSupportsCancellation = true
                    };
                    this.m_worker.DoWork += this.WorkerDoWork;
                    this.m_worker.RunWorkerCompleted += this.WorkerRunWorkerCompleted;
                }

                // The name travels as the DoWork argument.
                this.m_worker.RunWorkerAsync(samName);
            }

            public void Cancel()
            {
                if (this.m_worker != null && this.m_worker.IsBusy)
                {
                    this.m_worker.CancelAsync();
                }
            }

            private void WorkerDoWork(object sender, DoWorkEventArgs e)
            {
                var worker = sender as BackgroundWorker;
                // Work is done only for the worker this Model currently holds.
                if (worker != this.m_worker)
                {
                    return;
                }

                var token = new CancellationToken(worker);
                var samName = e.Argument as string;
                // A null or empty name gives a null SamName.
                var name = !string.IsNullOrEmpty(samName) ? new SamName(samName) : null;
                try
                {
                    this.m_controller.Run(token, name);
                }
                catch (OperationCanceledException)
                {
                    // Turning the cancel exception into e.Cancel makes RunWorkerCompleted see
                    // Cancelled. Any other exception reaches RunWorkerCompleted as e.Error.
                    e.Cancel = true;
                }
            }

            private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // On failure the fields show the Unknown text, the error is logged and a message
                // box is shown.
                if (e.Error != null)
                {
                    this.User = Properties.Resources.DzInfoScopeTypeUnknown;
                    this.ConsoleLogin = Properties.Resources.DzInfoScopeTypeUnknown;
                    this.ConsoleAuditLevel = Properties.Resources.DzInfoScopeTypeUnknown;
                    this.RemoteLogin = Properties.Resources.DzInfoScopeTypeUnknown;
                    this.RemoteAuditLevel = Properties.Resources.DzInfoScopeTypeUnknown;
                    Log.Error("Failed to retrieve the authorization data: {0}", e.Error);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.ErrorLoadDzInfoFailed, e.Error);
                }

                // An error does not set Cancelled, so IsLoaded is still raised after a failure,
                // and any items reported before the failure are listed.
                if (!e.Cancelled)
                {
                    bool dummy = false;
                    // Comparing a local false with true always counts as a change, so IsLoaded is
                    // raised every time. The IsLoaded name is not backed by a real property.
                    this.ChangeProperty(ref dummy, true, "IsLoaded");
                }
            }

            public bool IsAdministrator
            {
                get
                {
                    return this.m_isAdministrator;
                }

                set
                {
                    this.ChangeProperty(ref this.m_isAdministrator, value, "IsAdministrator");
                }
            }

            public string User
            {
                get
                {
                    return this.m_user;
                }

                set
                {
                    this.ChangeProperty(ref this.m_user, value, "User");
                }
            }

            public string Zone
            {
                get
                {
                    return this.m_zone;
                }

                set
                {
                    this.ChangeProperty(ref this.m_zone, value, "Zone");
                }
            }

            public string AgentVersion
            {
                get; private set;
            }

            public string AgentSuiteVersion
            {
                get; private set;
            }

            public string ConsoleLogin
            {
                get
                {
                    return this.m_consoleLogin;
                }

                set
                {
                    this.ChangeProperty(ref this.m_consoleLogin, value, "ConsoleLogin");
                }
            }

            public string ConsoleAuditLevel
            {
                get
                {
                    return this.m_consoleAuditLevel;
                }

                set
                {
                    this.ChangeProperty(ref this.m_consoleAuditLevel, value, "ConsoleAuditLevel");
                }
            }

            public string RemoteLogin
            {
                get
                {
                    return this.m_remoteLogin;
                }

                set
                {
                    this.ChangeProperty(ref this.m_remoteLogin, value, "RemoteLogin");
                }
            }

            public string RemoteAuditLevel
            {
                get
                {
                    return this.m_remoteAuditLevel;
                }

                set
                {
                    this.ChangeProperty(ref this.m_remoteAuditLevel, value, "RemoteAuditLevel");
                }
            }

            public string PsRemoteLogin
            {
                get
                {
                    return this.m_psRemoteLogin;
                }

                set
                {
                    this.ChangeProperty(ref this.m_psRemoteLogin, value, "PsRemoteLogin");
                }
            }

            public string PsRemoteAuditLevel
            {
                get
                {
                    return this.m_psRemoteAuditLevel;
                }

                set
                {
                    this.ChangeProperty(ref this.m_psRemoteAuditLevel, value, "PsRemoteAuditLevel");
                }
            }

            public string AuditStatus
            {
                get
                {
                    return this.m_auditStatus;
                }

                set
                {
                    this.ChangeProperty(ref this.m_auditStatus, value, "AuditStatus");
                }
            }

            /// <summary>
            /// Changes the value of a field and notifies property changed.
            /// </summary>
            /// <typeparam name="T">The type of the field.</typeparam>
            /// <param name="field">The field reference.</param>
            /// <param name="value">The value.</param>
            /// <param name="propertyNames">Property names.</param>
            private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
            {
                // Setting a value equal to the current one raises nothing. For example, assigning
                // the same loading text to User twice gives only one notification.
                if (EqualityComparer<T>.Default.Equals(field, value))
                {
                    return;
                }

                field = value;

                if (this.PropertyChanged != null)
                {
                    // One event is raised for each name passed. Every setter here passes exactly
                    // one name.
                    foreach (var name in propertyNames)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }
                }
            }

            /// <summary>
            /// Represents the cancellation token.
            /// </summary>
            private class CancellationToken : ICancellationToken
            {
                /// <summary>
                /// The worker whose cancellation flag this token reports.
                /// </summary>
                private readonly BackgroundWorker m_worker;

                /// <summary>
                /// Initializes a new instance of the <see cref="CancellationToken"/> class.
                /// </summary>
                /// <param name="worker">The worker.</param>
                public CancellationToken(BackgroundWorker worker)
                {
                    this.m_worker = worker;
                }

                /// <summary>
                /// Throws an exception if cancellation is requested.
                /// </summary>
                /// <exception cref="OperationCanceledException">Thrown when cancellation is requested.</exception>
                public void ThrowIfCancellationRequested()
                {
                    // The controller calls this at its own check points. Cancellation therefore
                    // takes effect only when it next checks, and it surfaces as
                    // OperationCanceledException in WorkerDoWork.
                    if (m_worker != null && m_worker.CancellationPending)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }
        }

    }
}
