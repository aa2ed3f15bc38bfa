using System;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;

    /// <summary>
    /// Dialog for one Knox VPN profile of the Knox VPN settings policy: its name, the VPN type
    /// ("ipsec" for a device VPN, "ssl" for a container VPN), the server, and whether the VPN is
    /// the default route for all traffic ("IsDefaultRouteEnabled" 1) or serves chosen apps (the
    /// per-app VPN policies list the profiles without it). The policy follows renames and per-app
    /// changes through ItemNameChanged and VpnTypeChanged.
    /// </summary>
    public class VpnKnoxProfileDialog : PluginListItemDialog
    {
        private const string VALUE_NAME = "UserDefinedName";
        private const string VALUE_VPN_TYPE = "VPNType";
        private const string VALUE_HOST = "CommRemoteAddress";
        private const string VALUE_DEFAULT_ROUTE = "IsDefaultRouteEnabled";
        private static readonly string[] VPN_TYPES = { "ipsec", "ssl" };

        private TableLayoutPanel m_layout;
        private TextBox m_name;
        private ComboBox m_vpnType;
        private TextBox m_host;
        private CheckBox m_defaultRoute;
        private bool m_loaded;

        public event PropertyChangedEventHandler ItemNameChanged;
        public event PropertyChangedEventHandler VpnTypeChanged;

        public VpnKnoxProfileDialog()
        {
            InitializeComponent();

            RegisterColumn(Resources.POLICY_VPN_COLUMN_NAME, m_name);
            RegisterColumn(Resources.POLICY_VPN_COLUMN_HOST, m_host);
            RegisterPrimary(VALUE_NAME, m_name, "VPN");
            Register(VALUE_VPN_TYPE, VPN_TYPES, m_vpnType, 0);
            Register(VALUE_HOST, m_host, "");
            Register(VALUE_DEFAULT_ROUTE, m_defaultRoute, CheckState.Checked);

            Shown += delegate
            {
                SelectItemName = m_name.Text;
                m_loaded = true;
            };
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = Resources.POLICY_KNOX_VPN_TITLE;

            m_layout = new TableLayoutPanel();
            m_layout.ColumnCount = 2;
            m_layout.AutoSize = true;
            m_layout.Dock = DockStyle.Top;

            m_name = new TextBox { Width = 200 };
            m_name.TextChanged += new EventHandler(NameChanged);
            m_vpnType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            m_vpnType.Items.AddRange(VPN_TYPES);
            m_host = new TextBox { Width = 200 };
            m_defaultRoute = new CheckBox { AutoSize = true, Text = VALUE_DEFAULT_ROUTE };
            m_defaultRoute.CheckedChanged += new EventHandler(DefaultRouteChanged);

            AddRow(Resources.POLICY_VPN_COLUMN_NAME, m_name);
            AddRow(VALUE_VPN_TYPE, m_vpnType);
            AddRow(Resources.POLICY_VPN_COLUMN_HOST, m_host);
            m_layout.Controls.Add(m_defaultRoute);
            m_layout.SetColumnSpan(m_defaultRoute, 2);

            Controls.Add(m_layout);
            ResumeLayout(false);
            PerformLayout();
        }

        private void AddRow(string label, Control control)
        {
            m_layout.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            m_layout.Controls.Add(control);
        }

        /// <summary>
        /// The profile's name when the dialog opened.
        /// </summary>
        public string SelectItemName { get; private set; }

        /// <summary>
        /// The name as it stands now; empty when the user cleared it.
        /// </summary>
        public string CurrentItemName
        {
            get { return m_name.Text.Trim(); }
        }

        /// <summary>
        /// True when the VPN serves chosen apps rather than being the default route.
        /// </summary>
        public bool IsItemPerAppVpn
        {
            get { return !m_defaultRoute.Checked; }
        }

        public override string GetItemString()
        {
            return m_name.Text;
        }

        private void NameChanged(object sender, EventArgs e)
        {
            if (m_loaded && ItemNameChanged != null)
                ItemNameChanged(this, new PropertyChangedEventArgs(VALUE_NAME));
        }

        private void DefaultRouteChanged(object sender, EventArgs e)
        {
            if (m_loaded && VpnTypeChanged != null)
                VpnTypeChanged(this, new PropertyChangedEventArgs(VALUE_DEFAULT_ROUTE));
        }

        protected override bool ValidateData()
        {
            if (m_name.Text.Trim().Length == 0)
            {
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_NAME_EMPTY);
                return false;
            }
            if (m_host.Text.Trim().Length == 0)
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_EMPTY);
                return false;
            }
            if (!IsValidDomainNameOrIP(m_host.Text.Trim()))
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_INVALID);
                return false;
            }
            return base.ValidateData();
        }
    }
}
