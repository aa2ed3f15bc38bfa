/*
 * Shows one role assignment in a read-only properties dialog. The designer's binding source is
 * pointed at a private Model, and the controls bind to its properties by name. InitializeData
 * turns a RoleAssignmentDisplayInfo into display strings and visibility flags on the Model. Each
 * Model setter raises PropertyChanged, which makes the bindings refresh the labels, the row
 * visibility, the window title and the Details button. The dialog also listens for the
 * CustomAttributes change to fill the list view, because that list has no designer binding.
 * Selecting an item in the list sets DetailsEnabled through the same model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Auth.Center.Properties;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    public partial class RoleAssignmentPropertiesDialog : Form
    {
        /// <summary>
        /// The only data source for every designer binding. It is readonly, so the bindings stay
        /// attached to one instance for the dialog's lifetime.
        /// </summary>
        private readonly Model m_model = new Model();

        public RoleAssignmentPropertiesDialog()
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates m_bindingSource and declares
            // bindings against member names such as "ADName" and "ShowComputer" that Model has to
            // provide.
            m_bindingSource.DataSource = m_model;

            // Model's constructor has already run, but its CustomAttributes is still null at this
            // point. The handler therefore first fires when InitializeData assigns an array.
            m_model.PropertyChanged += ModelPropertyChanged;         
        }

        public void InitializeData(RoleAssignmentDisplayInfo info)
        {
            // Until this is called, every text field shows the loading placeholder set in Model's
            // constructor.
            m_model.InitializeData(info);
        }

        private void ShowDetails()
        {
            // Both the button and item activation can reach this method when nothing is selected,
            // so it simply returns.
            if (m_customAttrListView.SelectedItems.Count == 0)
                return;

            var item = m_customAttrListView.SelectedItems[0];
            // Tag holds the CustomAttributeDisplayInfo created in ModelPropertyChanged. The 'as'
            // cast yields null for any other Tag.
            var info = item.Tag as CustomAttributeDisplayInfo;
            // The using block disposes the modal dialog once ShowDialog returns.
            using (var dialog = new CustomAttributeDialog())
            {
                dialog.Initialize(info);
                dialog.ShowDialog(this);
            }
        }

        private void UpdateDetailsStatus()
        {
            // The Details button's Enabled property is bound to this value. Because MultiSelect is
            // false, the count is either 0 or 1.
            m_model.DetailsEnabled = m_customAttrListView.SelectedItems.Count > 0;
        }

        private static string GetNoneIfNullOrEmpty(string value)
        {
            // Both null and "" map to the "none" text. For example, an empty SamName is shown as
            // none instead of a blank label.
            return string.IsNullOrEmpty(value) ? Resources.DzInfoNone : value;
        }

        private static string GetYesNo(bool val)
        {
            return val ? Resources.DzInfoYes : Resources.DzInfoNo;
        }

        private static string GetDateTime(DateTime? dateTime, string defaultValue)
        {
            // The caller chooses the text for a missing date: "immediate" for Effective, "never"
            // for Expires. A present value is shown in local time with the current culture's
            // default format, and a DateTime of Kind Unspecified is treated as UTC by ToLocalTime.
            return dateTime == null ? defaultValue : dateTime.Value.ToLocalTime().ToString();
        }

        private static string GetIsActiveString(bool isActive)
        {
            return isActive ? Resources.DzInfoStatusActive : Resources.DzInfoStatusInactive;
        }

        private static string GetScopeType(ScopeType scopeType)
        {
            // Any ScopeType value not listed here, including undefined enum values, falls through
            // to the "unknown" text.
            switch (scopeType)
            {
                case ScopeType.Computer:
                    return Resources.DzInfoScopeTypeComputer;

                case ScopeType.ComputerRole:
                    return Resources.DzInfoScopeTypeComputerRole;

                case ScopeType.Zone:
                    return Resources.DzInfoScopeTypeZone;

                default:
                    return Resources.DzInfoScopeTypeUnknown;
            }
        }

        #region Event Handlers

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is compared ordinally against the literal that the CustomAttributes setter
            // passes to ChangeProperty. If either string is renamed, the list never fills.
            if (string.Equals(e.PropertyName, @"CustomAttributes", StringComparison.Ordinal))
            {
                try
                {
                    // BeginUpdate suppresses repainting while rows are added. The finally block
                    // guarantees EndUpdate even if an add throws.
                    m_customAttrListView.BeginUpdate();
                    foreach (var attr in m_model.CustomAttributes)
                    {
                        var info = new CustomAttributeDisplayInfo(attr.Name, attr.Value);
                        // The subitems are ordered name then value, to match the two column
                        // headers set up in the designer.
                        var item = new ListViewItem(new[] { info.DisplayName, info.DisplayValue });
                        item.Tag = info;

                        m_customAttrListView.Items.Add(item);
                    }
                    // Recomputes the Details button's state from the current selection after the
                    // rows are added.
                    UpdateDetailsStatus();
                }
                finally
                {
                    m_customAttrListView.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Activating an item, for example by double-clicking it, opens the same detail dialog as
        /// the Details button.
        /// </summary>
        private void m_customAttrListView_ItemActivate(object sender, EventArgs e)
        {
            ShowDetails();
        }

        private void m_detailsButton_Click(object sender, EventArgs e)
        {
            ShowDetails();
        }

        private void m_customAttrListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDetailsStatus();
        }

        // handle context sensitive help
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // The help page depends on the selected tab. Either way the event is marked handled,
            // so default help processing does not run.
            if (m_tabControl.SelectedTab == m_generalPage)
            {
                HelpUtils.ShowHelp(this, @"DZ_WinAgent_T_Assignment_General.html");
            }
            else if (m_tabControl.SelectedTab == m_customAttrPage)
            {
                HelpUtils.ShowHelp(this, @"DZ_WinAgent_T_Assignment_Attr.html");
            }
            hevent.Handled = true;
        }

        #endregion

        #region Model

        /// <summary>
        /// The binding target for every designer binding. Each property's string name passed to
        /// ChangeProperty must match both the property and the binding's data member.
        /// </summary>
        private class Model : INotifyPropertyChanged
        {
            /// <summary>
            /// The empty delegate means the event starts out non-null even with no subscribers.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            public Model()
            {
                // These placeholders stay visible until InitializeData runs. Description and the
                // Show flags keep their defaults, so the computer, role and description rows start
                // hidden.
                Title = Resources.DzInfoAuditLoading;
                ADName = Resources.DzInfoAuditLoading;
                Status = Resources.DzInfoAuditLoading;
                Account = Resources.DzInfoAuditLoading;
                Scope = Resources.DzInfoAuditLoading;
                Computer = Resources.DzInfoAuditLoading;
                ComputerRole = Resources.DzInfoAuditLoading;
                RoleGroup = Resources.DzInfoAuditLoading;
                Zone = Resources.DzInfoAuditLoading;
                LocalRole = Resources.DzInfoAuditLoading;
                NetworkRole = Resources.DzInfoAuditLoading;
                Effective = Resources.DzInfoAuditLoading;
                Expires = Resources.DzInfoAuditLoading;
            }

            public void InitializeData(RoleAssignmentDisplayInfo info)
            {
                Title = info.RoleReference;
                ADName = info.CanonicalName;
                Status = GetIsActiveString(info.IsActive);
                Account = GetNoneIfNullOrEmpty(info.SamName);
                Scope = GetScopeType(info.ScopeType);

                // Only the Computer and ComputerRole scopes reveal extra rows. For Zone or unknown
                // scopes both flags stay false, and the hidden labels keep their loading text.
                // RoleGroup shares ShowComputerRole with ComputerRole.
                switch (info.ScopeType)
                {
                    case ScopeType.Computer:
                        ShowComputer = true;
                        Computer = GetNoneIfNullOrEmpty(info.Computer);
                        break;

                    case ScopeType.ComputerRole:
                        ShowComputerRole = true;
                        ComputerRole = GetNoneIfNullOrEmpty(info.ComputerRole);
                        RoleGroup = GetNoneIfNullOrEmpty(info.RoleUpn);                    
                        break;
                }

                // Description is not mapped to the "none" text. A null or empty value instead
                // hides its row through ShowDescription.
                Description = info.Description;
                Zone = info.ZoneCanonicalName;
                LocalRole = GetYesNo(info.IsLocalAssignment);
                NetworkRole = GetYesNo(info.IsNetworkAssignment);
                Effective = GetDateTime(info.EffectiveDateTime, Resources.DzInfoImmediate);
                Expires = GetDateTime(info.ExpirationDateTime, Resources.DzInfoNever);
                CustomAttributes = info.CustomAttributes;
            }

            public string Title
            {
                get { return m_title; }
                set { ChangeProperty(ref m_title, value, @"Title"); }
            }
            public string ADName
            {
                get { return m_adName; }
                set { ChangeProperty(ref m_adName, value, @"ADName"); }
            }
            public string Status
            {
                get { return m_status; }
                set { ChangeProperty(ref m_status, value, @"Status"); }
            }
            public string Account
            {
                get { return m_account; }
                set { ChangeProperty(ref m_account, value, @"Account"); }
            }
            public string Scope
            {
                get { return m_scope; }
                set { ChangeProperty(ref m_scope, value, @"Scope"); }
            }
            public bool ShowComputer
            {
                get => m_showComputer;
                set => ChangeProperty(ref m_showComputer, value, @"ShowComputer");
            }
            public string Computer
            {
                get { return m_computer; }
                set { ChangeProperty(ref m_computer, value, @"Computer"); }
            }
            public bool ShowComputerRole
            {
                get => m_showComputerRole;
                set => ChangeProperty(ref m_showComputerRole, value, @"ShowComputerRole");
            }
            public string ComputerRole
            {
                get { return m_computerRole; }
                set { ChangeProperty(ref m_computerRole, value, @"ComputerRole"); }
            }
            public string RoleGroup
            {
                get { return m_roleGroup; }
                set { ChangeProperty(ref m_roleGroup, value, @"RoleGroup"); }
            }
            /// <summary>
            /// This is a computed property with no backing field. Its change notification is raised
            /// from the Description setter.
            /// </summary>
            public bool ShowDescription
            {
                get { return !string.IsNullOrEmpty(Description); }
            }
            public string Description
            {
                get { return m_description; }
                // Raising ShowDescription along with Description makes the Visible bindings
                // re-read this computed flag.
                set { ChangeProperty(ref m_description, value, @"Description", @"ShowDescription"); }
            }
            public string Zone
            {
                get { return m_zone; }
                set { ChangeProperty(ref m_zone, value, @"Zone"); }
            }
            public string LocalRole
            {
                get { return m_localRole; }
                set { ChangeProperty(ref m_localRole, value, @"LocalRole"); }
            }
            public string NetworkRole
            {
                get { return m_networkRole; }
                set { ChangeProperty(ref m_networkRole, value, @"NetworkRole"); }
            }
            public string Effective
            {
                get { return m_effective; }
                set { ChangeProperty(ref m_effective, value, @"Effective"); }
            }
            public string Expires
            {
                get { return m_expires; }
                set { ChangeProperty(ref m_expires, value, @"Expires"); }
            }
            public bool DetailsEnabled
            {
                get { return m_detailsEnabled; }
                set { ChangeProperty(ref m_detailsEnabled, value, @"DetailsEnabled"); }
            }

            /// <summary>
            /// Array equality in ChangeProperty is by reference. Assigning the same array instance
            /// again raises no event and does not refill the list.
            /// </summary>
            public CustomAttribute[] CustomAttributes
            {
                get => m_attributes;
                set => ChangeProperty(ref m_attributes, value, @"CustomAttributes");
            }

            #region Private

            /// <summary>
            /// Nothing happens when the new value equals the old one by
            /// EqualityComparer&lt;T&gt;.Default (value equality for strings and bools, reference
            /// equality for arrays). Otherwise the field is stored and one event is raised per
            /// name, in order. For example, setting Description from null to "x" raises
            /// "Description" then "ShowDescription".
            /// </summary>
            private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                    return;

                field = value;

                if (PropertyChanged == null)
                    return;

                foreach (var name in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            private string m_title;
            private string m_adName;
            private string m_status;
            private string m_account;
            private string m_scope;
            private bool m_showComputer;
            private string m_computer;
            private bool m_showComputerRole;
            private string m_computerRole;
            private string m_roleGroup;
            private string m_description;
            private string m_zone;
            private string m_localRole;
            private string m_networkRole;
            private string m_effective;
            private string m_expires;
            private bool m_detailsEnabled;
            public CustomAttribute[] m_attributes;

            #endregion
        }

        #endregion
    }
}
