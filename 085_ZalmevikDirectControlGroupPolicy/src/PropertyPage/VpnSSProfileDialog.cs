/*
 * Edits one VPN profile entry of a plugin list. The constructor builds the form, trims the VPN
 * type list to three entries, then binds each control to a named stored value through the base
 * dialog's Register, RegisterPrimary and RegisterEncrypted calls. Two selection handlers keep the
 * per-type tab page and the enabled state of type-specific controls in step with the chosen VPN
 * type and authentication mode. ValidateData checks required fields, the host, name uniqueness
 * among the other list items and every line of the DNS and route boxes, stopping at the first
 * failure.
 */
using Zalmevik.Garratia.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public class VpnSSProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Value names passed to the Register calls below; each one keys the stored value of one
        /// control.
        /// </summary>
        private const string VALUE_NAME = "UserDefinedName";
        private const string VALUE_HOST = "CommRemoteAddress";
        private const string VALUE_ENCRYPT = "EncryptionLevel";

        private const int VPN_TYPE_PPTP = 0;
        private const int VPN_TYPE_IPSEC_HYBRID = -1;
        private const int VPN_TYPE_IPSEC_XAUTH_PSK = 1;
        private const int VPN_TYPE_IPSEC_XAUTH_RSA = 2;
        private const int VPN_TYPE_IPSEC_L2TP = -1;
        private const int VPN_TYPE_IPSEC_L2TP_PSK = -1;
        private const int VPN_TYPE_IPSEC_L2TP_RSA = -1;
        private const int VPN_TYPE_ANYCONNECT = -1;



        private const string VALUE_VPN_TYPE = "VpnType";
        /// <summary>
        /// Three strings, matching in count and order the three VPN type items left after the
        /// constructor trims the combo box.
        /// </summary>
        private static readonly string[] VPN_TYPE_SELECTION = new string[]{
                                    "PPTP",
                                    "IPSecXauthPSK",
                                    "IPSec",
                                };
        // IPsec
        private const string VALUE_IPSEC_IDENTIFIER = "IPSecIdentifier";
        private const string VALUE_IPSEC_PRE_SHARED_KEY = "IPSecPreSharedKey";

        // L2TP
        private const string VALUE_L2TP_SECRET = "L2TPSecret";
        private const string VALUE_L2TP_IDENTIFIER = "L2TPIdentifier";
        private const string VALUE_L2TP_PRE_SHARED_KEY = "L2TPPreSharedKey";


        private const string VALUE_AUTHENTICATE_MODE = "CertAuthMode";
        /// <summary>
        /// Index 2 here, "Manual", is the authentication mode that both the CA cert mode selector
        /// and the authentication mode handler test for.
        /// </summary>
        private static readonly string[] AUTHENTICATION_MODE_SELECTION = new string[] { "Automatic", "Disabled", "Manual" };

        private const string VALUE_DNS_SERVERS = "DnsServers";
        private const string VALUE_DNS_DOMAINS = "DnsDomains";
        private const string VALUE_FORWARD_ROUTES = "ForwardRoutes";

        private const string VALUE_CA_CERT_MODE = "CACertMode";
        private const string CA_CERT_MODE_NONE = "None";
        private const string CA_CERT_MODE_NOT_VERIFY_SERVER = "NotVerifyServer";

        private System.ComponentModel.IContainer components;
        private TextBox m_host;
        private TextBox m_name;
        private Label m_hostLabel;
        private Label m_nameLabel;
        private CheckBox m_encrypt;
        private ComboBox m_vpnType;
        private Label m_vpnTypeLabel;
        private ComboBox m_authenticationMode;
        private Label m_authenticationModeLabel;
        private Label m_dnsServersLabel;
        private TextBox m_dnsServers;
        private TextBox m_dnsDomains;
        private Label m_dnsDomainsLabel;
        private TextBox m_forwardRoutes;
        private Label m_forwardRoutesLabel;
        private PluginTabControl m_vpnTypeControl;
        private TabPage PPTP;
        private TabPage AnyConnect;
        private TabPage L2TP;
        private TextBox m_L2TPSecret;
        private Label m_L2TPSecretLabel;
        private TabPage IPSec;
        private TextBox m_IPSecIdentifier;
        private Label m_IPSecIdentifierLabel;
        private TextBox m_IPSecPreSharedKey;
        private Label m_IPSecPreSharedKeyLabel;
        private TabControl m_tabControl;
        private TabPage General;
        private TabPage Advanced;
        private TextBox m_L2TPPreSharedKey;
        private Label m_L2TPPreSharedKeyLabel;
        private TextBox m_L2TPIdentifier;
        private Label m_L2TPIdentifierLabel;
        private CheckBox m_ipsecNotVerifyServer;
        private CheckBox m_l2tpNotVerifyServer;
        private CheckBox m_anyConnectNotVerifyServer;
        private TextBox m_caCertMode = new TextBox();

        public VpnSSProfileDialog()
        {
            InitializeComponent();

            // Items are removed from the highest index down so each RemoveAt still hits the
            // position given in InitializeComponent; removing 1 first would shift the item at 4
            // down to 3 and the later calls would take the wrong entries. Of the eight items,
            // those at 0, 2 and 3 remain, now at indices 0, 1 and 2.
            m_vpnType.Items.RemoveAt(7);
            m_vpnType.Items.RemoveAt(6);
            m_vpnType.Items.RemoveAt(5);
            m_vpnType.Items.RemoveAt(4);
            m_vpnType.Items.RemoveAt(1);

            // Register column headers
            RegisterColumn(Resources.POLICY_VPN_COLUMN_NAME, m_name);
            RegisterColumn(Resources.POLICY_VPN_COLUMN_HOST, m_host);

            // Register primary controls
            RegisterPrimary(VALUE_NAME, m_name, "VPN");

            Register(VALUE_HOST, m_host, "");

            Register(VALUE_VPN_TYPE, VPN_TYPE_SELECTION, m_vpnType, 0);

            Register(VALUE_ENCRYPT, m_encrypt, System.Windows.Forms.CheckState.Unchecked);


            // IPsec
            Register(VALUE_IPSEC_IDENTIFIER, m_IPSecIdentifier, "");
            // Pre-shared keys and the L2TP secret go through RegisterEncrypted, and their text
            // boxes are set to mask input with the system password character.
            RegisterEncrypted(VALUE_IPSEC_PRE_SHARED_KEY, m_IPSecPreSharedKey, "");

            // L2TP
            RegisterEncrypted(VALUE_L2TP_SECRET, m_L2TPSecret, "");
            Register(VALUE_L2TP_IDENTIFIER, m_L2TPIdentifier, "");
            RegisterEncrypted(VALUE_L2TP_PRE_SHARED_KEY, m_L2TPPreSharedKey, "");


            Register(VALUE_AUTHENTICATE_MODE, AUTHENTICATION_MODE_SELECTION, m_authenticationMode, 0);

            Register(VALUE_DNS_SERVERS, m_dnsServers, "");
            Register(VALUE_DNS_DOMAINS, m_dnsDomains, "");
            Register(VALUE_FORWARD_ROUTES, m_forwardRoutes, "");

            // The three not-verify-server checkboxes share one stored value; the lambda's result
            // is an index into this array (0 IPsec box, 1 L2TP box, 2 AnyConnect box) or -1 when
            // none applies.
            Register(VALUE_CA_CERT_MODE, 
                new CheckBox[] { m_ipsecNotVerifyServer, m_l2tpNotVerifyServer, m_anyConnectNotVerifyServer}, 
                () => {
                    var ret = -1;
                    if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_HYBRID
                        || m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_XAUTH_RSA)
                    {
                        ret = 0;
                    }
                    else if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_L2TP_PSK)
                    {
                        ret = 1;
                    }
                    else if (m_vpnType.SelectedIndex == VPN_TYPE_ANYCONNECT && m_authenticationMode.SelectedIndex == 2)
                    {
                        ret = 2;
                    }
                    return ret;
                }, CA_CERT_MODE_NOT_VERIFY_SERVER, CA_CERT_MODE_NONE);
            
        }

        protected override bool ValidateData()
        {
            // Checks run in a fixed order and stop at the first failure, each focusing the
            // offending control, showing a message and returning false; true means every check
            // passed.
            if (m_name.Text.Length == 0)
            {
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_NAME_EMPTY);
                return false;
            }

            if (m_host.Text.Length == 0)
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_EMPTY);
                return false;
            }

            // Only the text before the first '/' is checked, so "host/extra" validates "host";
            // with no '/' Split returns the whole string.
            if (!Validator.IsValidVpnHost(m_host.Text.Split('/')[0]))
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_INVALID);
                return false;
            }

            // The pre-shared key is required only when the selected type index equals
            // VPN_TYPE_IPSEC_XAUTH_PSK (1); other types may leave it empty.
            if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_XAUTH_PSK && m_IPSecPreSharedKey.Text.Length == 0 )
            {
                Focus(m_IPSecPreSharedKey);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_IPSEC_PRESHARED_KEY_EMPTY);
                return false;
            }

            // check if name duplicated
            if (GetListItems().Any(i => i != ListItem
                && string.Equals(i.Text, m_name.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_DUPLICATE);
                return false;
            }

            if (m_dnsServers.TextLength > 0)
            {
                // The TextLength guard lets an empty box pass; otherwise every line, including a
                // blank one left by a trailing newline, goes to the validator.
                var serversStrs = m_dnsServers.Lines;
                foreach (var s in serversStrs)
                {
                    if (!Validator.IsValidIpAddress(s))
                    {
                        MessageBox.ShowError(string.Format(Resources.POLICY_VPN_SAFE_INVALID_SERVER_NAME_MSG, s));
                        Focus(m_dnsServers);
                        return false;
                    }
                }
            }

            // Each domain line is checked separately, and the first bad one is named in the
            // message.
            if (m_dnsDomains.TextLength > 0)
            {
                var domainStrs = m_dnsDomains.Lines;
                foreach (var s in domainStrs)
                {
                    if (!IsValidDomainName(s))
                    {
                        MessageBox.ShowError(string.Format(Resources.POLICY_VPN_SAFE_INVALID_DOMAIN_NAME_MSG, s));
                        Focus(m_dnsDomains);
                        return false;
                    }
                }

            }

            // Forward routes are validated one subnet per line, in the same way as the DNS lists.
            if (m_forwardRoutes.TextLength > 0)
            {
                var subnetStrs = m_forwardRoutes.Lines;
                foreach (var s in subnetStrs)
                {
                    if (!Validator.IsValidIpSubnet(s))
                    {
                        MessageBox.ShowError(string.Format(Resources.POLICY_VPN_SAFE_INVALID_FORWARD_ROUTE_MSG, s));
                        Focus(m_forwardRoutes);
                        return false;
                    }
                }

            }

            return true;
        }

        private void VpnType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Enabling, disabling and switching tab pages below can move focus, so the control
            // that had it is saved here and refocused afterwards.
            var activeControl = ActiveControl;

            // Each UpdateEnable call takes a condition and the controls it governs, tying a
            // control set to one VPN type index.
            UpdateEnable(m_vpnType.SelectedIndex == VPN_TYPE_PPTP, new Control[]{
                m_encrypt
                });
            UpdateEnable(m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_XAUTH_PSK, new Control[]{
                this.m_IPSecIdentifierLabel, this.m_IPSecIdentifier,
                this.m_IPSecPreSharedKeyLabel, this.m_IPSecPreSharedKey});

            UpdateEnable(m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_L2TP, new Control[]{
                this.m_L2TPIdentifierLabel, this.m_L2TPIdentifier,
                this.m_L2TPPreSharedKeyLabel, this.m_L2TPPreSharedKey,});

            UpdateEnable(m_vpnType.SelectedIndex == VPN_TYPE_ANYCONNECT, new Control[]{
                m_authenticationModeLabel, m_authenticationMode});

            // Picks the settings page for the type: 0 PPTP, 1 IPsec, 2 L2TP, 3 AnyConnect; with no
            // matching branch the page stays as it was.
            if (m_vpnType.SelectedIndex == VPN_TYPE_PPTP)
            {
                this.m_vpnTypeControl.SelectedIndex = 0;
            }
            else if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_HYBRID
                || m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_XAUTH_PSK
                || m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_XAUTH_RSA)
            {
                this.m_vpnTypeControl.SelectedIndex = 1;
            }
            else if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_L2TP
                || m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_L2TP_PSK
                || m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_L2TP_RSA)
            {
                this.m_vpnTypeControl.SelectedIndex = 2;
            }
            else if (m_vpnType.SelectedIndex == VPN_TYPE_ANYCONNECT)
            {
                this.m_vpnTypeControl.SelectedIndex = 3;
            }

            if (activeControl != null)
                activeControl.Focus();

            // Enables the not-verify-server checkbox that fits the type; the closing else clears
            // all three boxes.
            if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_HYBRID
                || m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_XAUTH_RSA)
            {
                m_ipsecNotVerifyServer.Enabled = true;
            }
            else if (m_vpnType.SelectedIndex == VPN_TYPE_IPSEC_L2TP_PSK)
            {
                m_l2tpNotVerifyServer.Enabled = true;
            }
            else if (m_vpnType.SelectedIndex == VPN_TYPE_ANYCONNECT && m_authenticationMode.SelectedIndex == 2)
            {
                m_anyConnectNotVerifyServer.Enabled = true;
            }
            else
            {
                m_ipsecNotVerifyServer.Enabled = false;
                m_l2tpNotVerifyServer.Enabled = false;
                m_anyConnectNotVerifyServer.Enabled = false;
            }
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            // The base call loads the stored values into the registered controls first, and the
            // reset below then runs after that load.
            base.ParseEncodedValue(encodedValue);

            // always select general tab
            m_tabControl.SelectedIndex = 0;
        }

        private void m_authenticationMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The AnyConnect checkbox follows the authentication mode on its own, enabled exactly
            // when "Manual" (index 2) is chosen.
            m_anyConnectNotVerifyServer.Enabled = m_authenticationMode.SelectedIndex == 2;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes m_vpnTypeControl, which was created with that
            // container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree: text, size and position come from the class's resource file
        /// through ApplyResources, layout is suspended while the tree is built and resumed at the
        /// end, and both combo boxes get their change handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VpnSSProfileDialog));
            this.m_host = new System.Windows.Forms.TextBox();
            this.m_hostLabel = new System.Windows.Forms.Label();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_encrypt = new System.Windows.Forms.CheckBox();
            this.m_vpnType = new System.Windows.Forms.ComboBox();
            this.m_vpnTypeLabel = new System.Windows.Forms.Label();
            this.m_authenticationMode = new System.Windows.Forms.ComboBox();
            this.m_authenticationModeLabel = new System.Windows.Forms.Label();
            this.m_dnsServersLabel = new System.Windows.Forms.Label();
            this.m_dnsServers = new System.Windows.Forms.TextBox();
            this.m_dnsDomains = new System.Windows.Forms.TextBox();
            this.m_dnsDomainsLabel = new System.Windows.Forms.Label();
            this.m_forwardRoutes = new System.Windows.Forms.TextBox();
            this.m_forwardRoutesLabel = new System.Windows.Forms.Label();
            this.m_vpnTypeControl = new PluginTabControl(this.components);
            this.PPTP = new System.Windows.Forms.TabPage();
            this.IPSec = new System.Windows.Forms.TabPage();
            this.m_ipsecNotVerifyServer = new System.Windows.Forms.CheckBox();
            this.m_IPSecPreSharedKey = new System.Windows.Forms.TextBox();
            this.m_IPSecPreSharedKeyLabel = new System.Windows.Forms.Label();
            this.m_IPSecIdentifier = new System.Windows.Forms.TextBox();
            this.m_IPSecIdentifierLabel = new System.Windows.Forms.Label();
            this.L2TP = new System.Windows.Forms.TabPage();
            this.m_l2tpNotVerifyServer = new System.Windows.Forms.CheckBox();
            this.m_L2TPPreSharedKey = new System.Windows.Forms.TextBox();
            this.m_L2TPPreSharedKeyLabel = new System.Windows.Forms.Label();
            this.m_L2TPIdentifier = new System.Windows.Forms.TextBox();
            this.m_L2TPIdentifierLabel = new System.Windows.Forms.Label();
            this.m_L2TPSecret = new System.Windows.Forms.TextBox();
            this.m_L2TPSecretLabel = new System.Windows.Forms.Label();
            this.AnyConnect = new System.Windows.Forms.TabPage();
            this.m_anyConnectNotVerifyServer = new System.Windows.Forms.CheckBox();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.General = new System.Windows.Forms.TabPage();
            this.Advanced = new System.Windows.Forms.TabPage();
            this.m_vpnTypeControl.SuspendLayout();
            this.PPTP.SuspendLayout();
            this.IPSec.SuspendLayout();
            this.L2TP.SuspendLayout();
            this.AnyConnect.SuspendLayout();
            this.m_tabControl.SuspendLayout();
            this.General.SuspendLayout();
            this.Advanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_host
            // 
            resources.ApplyResources(this.m_host, "m_host");
            this.m_host.Name = "m_host";
            // 
            // m_hostLabel
            // 
            resources.ApplyResources(this.m_hostLabel, "m_hostLabel");
            this.m_hostLabel.Name = "m_hostLabel";
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // m_encrypt
            // 
            resources.ApplyResources(this.m_encrypt, "m_encrypt");
            this.m_encrypt.Name = "m_encrypt";
            this.m_encrypt.UseVisualStyleBackColor = true;
            // 
            // m_vpnType
            // 
            this.m_vpnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_vpnType.FormattingEnabled = true;
            this.m_vpnType.Items.AddRange(new object[] {
            resources.GetString("m_vpnType.Items"),
            resources.GetString("m_vpnType.Items1"),
            resources.GetString("m_vpnType.Items2"),
            resources.GetString("m_vpnType.Items3"),
            resources.GetString("m_vpnType.Items4"),
            resources.GetString("m_vpnType.Items5"),
            resources.GetString("m_vpnType.Items6"),
            resources.GetString("m_vpnType.Items7")});
            resources.ApplyResources(this.m_vpnType, "m_vpnType");
            this.m_vpnType.Name = "m_vpnType";
            this.m_vpnType.SelectedIndexChanged += new System.EventHandler(this.VpnType_SelectedIndexChanged);
            // 
            // m_vpnTypeLabel
            // 
            resources.ApplyResources(this.m_vpnTypeLabel, "m_vpnTypeLabel");
            this.m_vpnTypeLabel.Name = "m_vpnTypeLabel";
            // 
            // m_authenticationMode
            // 
            this.m_authenticationMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_authenticationMode.FormattingEnabled = true;
            this.m_authenticationMode.Items.AddRange(new object[] {
            resources.GetString("m_authenticationMode.Items"),
            resources.GetString("m_authenticationMode.Items1"),
            resources.GetString("m_authenticationMode.Items2")});
            resources.ApplyResources(this.m_authenticationMode, "m_authenticationMode");
            this.m_authenticationMode.Name = "m_authenticationMode";
            this.m_authenticationMode.SelectedIndexChanged += new System.EventHandler(this.m_authenticationMode_SelectedIndexChanged);
            // 
            // m_authenticationModeLabel
            // 
            resources.ApplyResources(this.m_authenticationModeLabel, "m_authenticationModeLabel");
            this.m_authenticationModeLabel.Name = "m_authenticationModeLabel";
            // 
            // m_dnsServersLabel
            // 
            resources.ApplyResources(this.m_dnsServersLabel, "m_dnsServersLabel");
            this.m_dnsServersLabel.Name = "m_dnsServersLabel";
            // 
            // m_dnsServers
            // 
            this.m_dnsServers.AcceptsReturn = true;
            resources.ApplyResources(this.m_dnsServers, "m_dnsServers");
            this.m_dnsServers.Name = "m_dnsServers";
            // 
            // m_dnsDomains
            // 
            this.m_dnsDomains.AcceptsReturn = true;
            resources.ApplyResources(this.m_dnsDomains, "m_dnsDomains");
            this.m_dnsDomains.Name = "m_dnsDomains";
            // 
            // m_dnsDomainsLabel
            // 
            resources.ApplyResources(this.m_dnsDomainsLabel, "m_dnsDomainsLabel");
            this.m_dnsDomainsLabel.Name = "m_dnsDomainsLabel";
            // 
            // m_forwardRoutes
            // 
            this.m_forwardRoutes.AcceptsReturn = true;
            resources.ApplyResources(this.m_forwardRoutes, "m_forwardRoutes");
            this.m_forwardRoutes.Name = "m_forwardRoutes";
            // 
            // m_forwardRoutesLabel
            // 
            resources.ApplyResources(this.m_forwardRoutesLabel, "m_forwardRoutesLabel");
            this.m_forwardRoutesLabel.Name = "m_forwardRoutesLabel";
            // 
            // m_vpnTypeControl
            // 
            this.m_vpnTypeControl.Controls.Add(this.PPTP);
            this.m_vpnTypeControl.Controls.Add(this.IPSec);
            this.m_vpnTypeControl.Controls.Add(this.L2TP);
            this.m_vpnTypeControl.Controls.Add(this.AnyConnect);
            resources.ApplyResources(this.m_vpnTypeControl, "m_vpnTypeControl");
            this.m_vpnTypeControl.Name = "m_vpnTypeControl";
            this.m_vpnTypeControl.SelectedIndex = 0;
            this.m_vpnTypeControl.TabStop = false;
            // 
            // PPTP
            // 
            this.PPTP.Controls.Add(this.m_encrypt);
            resources.ApplyResources(this.PPTP, "PPTP");
            this.PPTP.Name = "PPTP";
            this.PPTP.UseVisualStyleBackColor = true;
            // 
            // IPSec
            // 
            this.IPSec.Controls.Add(this.m_ipsecNotVerifyServer);
            this.IPSec.Controls.Add(this.m_IPSecPreSharedKey);
            this.IPSec.Controls.Add(this.m_IPSecPreSharedKeyLabel);
            this.IPSec.Controls.Add(this.m_IPSecIdentifier);
            this.IPSec.Controls.Add(this.m_IPSecIdentifierLabel);
            resources.ApplyResources(this.IPSec, "IPSec");
            this.IPSec.Name = "IPSec";
            this.IPSec.UseVisualStyleBackColor = true;
            // 
            // m_ipsecNotVerifyServer
            // 
            resources.ApplyResources(this.m_ipsecNotVerifyServer, "m_ipsecNotVerifyServer");
            this.m_ipsecNotVerifyServer.Name = "m_ipsecNotVerifyServer";
            this.m_ipsecNotVerifyServer.UseVisualStyleBackColor = true;
            // 
            // m_IPSecPreSharedKey
            // 
            resources.ApplyResources(this.m_IPSecPreSharedKey, "m_IPSecPreSharedKey");
            this.m_IPSecPreSharedKey.Name = "m_IPSecPreSharedKey";
            this.m_IPSecPreSharedKey.UseSystemPasswordChar = true;
            // 
            // m_IPSecPreSharedKeyLabel
            // 
            resources.ApplyResources(this.m_IPSecPreSharedKeyLabel, "m_IPSecPreSharedKeyLabel");
            this.m_IPSecPreSharedKeyLabel.Name = "m_IPSecPreSharedKeyLabel";
            // 
            // m_IPSecIdentifier
            // 
            resources.ApplyResources(this.m_IPSecIdentifier, "m_IPSecIdentifier");
            this.m_IPSecIdentifier.Name = "m_IPSecIdentifier";
            // 
            // m_IPSecIdentifierLabel
            // 
            resources.ApplyResources(this.m_IPSecIdentifierLabel, "m_IPSecIdentifierLabel");
            this.m_IPSecIdentifierLabel.Name = "m_IPSecIdentifierLabel";
            // 
            // L2TP
            // 
            this.L2TP.Controls.Add(this.m_l2tpNotVerifyServer);
            this.L2TP.Controls.Add(this.m_L2TPPreSharedKey);
            this.L2TP.Controls.Add(this.m_L2TPPreSharedKeyLabel);
            this.L2TP.Controls.Add(this.m_L2TPIdentifier);
            this.L2TP.Controls.Add(this.m_L2TPIdentifierLabel);
            this.L2TP.Controls.Add(this.m_L2TPSecret);
            this.L2TP.Controls.Add(this.m_L2TPSecretLabel);
            resources.ApplyResources(this.L2TP, "L2TP");
            this.L2TP.Name = "L2TP";
            this.L2TP.UseVisualStyleBackColor = true;
            // 
            // m_l2tpNotVerifyServer
            // 
            resources.ApplyResources(this.m_l2tpNotVerifyServer, "m_l2tpNotVerifyServer");
            this.m_l2tpNotVerifyServer.Name = "m_l2tpNotVerifyServer";
            this.m_l2tpNotVerifyServer.UseVisualStyleBackColor = true;
            // 
            // m_L2TPPreSharedKey
            // 
            resources.ApplyResources(this.m_L2TPPreSharedKey, "m_L2TPPreSharedKey");
            this.m_L2TPPreSharedKey.Name = "m_L2TPPreSharedKey";
            this.m_L2TPPreSharedKey.UseSystemPasswordChar = true;
            // 
            // m_L2TPPreSharedKeyLabel
            // 
            resources.ApplyResources(this.m_L2TPPreSharedKeyLabel, "m_L2TPPreSharedKeyLabel");
            this.m_L2TPPreSharedKeyLabel.Name = "m_L2TPPreSharedKeyLabel";
            // 
            // m_L2TPIdentifier
            // 
            resources.ApplyResources(this.m_L2TPIdentifier, "m_L2TPIdentifier");
            this.m_L2TPIdentifier.Name = "m_L2TPIdentifier";
            // 
            // m_L2TPIdentifierLabel
            // 
            resources.ApplyResources(this.m_L2TPIdentifierLabel, "m_L2TPIdentifierLabel");
            this.m_L2TPIdentifierLabel.Name = "m_L2TPIdentifierLabel";
            // 
            // m_L2TPSecret
            // 
            resources.ApplyResources(this.m_L2TPSecret, "m_L2TPSecret");
            this.m_L2TPSecret.Name = "m_L2TPSecret";
            this.m_L2TPSecret.UseSystemPasswordChar = true;
            // 
            // m_L2TPSecretLabel
            // 
            resources.ApplyResources(this.m_L2TPSecretLabel, "m_L2TPSecretLabel");
            this.m_L2TPSecretLabel.Name = "m_L2TPSecretLabel";
            // 
            // AnyConnect
            // 
            this.AnyConnect.Controls.Add(this.m_anyConnectNotVerifyServer);
            this.AnyConnect.Controls.Add(this.m_authenticationMode);
            this.AnyConnect.Controls.Add(this.m_authenticationModeLabel);
            resources.ApplyResources(this.AnyConnect, "AnyConnect");
            this.AnyConnect.Name = "AnyConnect";
            this.AnyConnect.UseVisualStyleBackColor = true;
            // 
            // m_anyConnectNotVerifyServer
            // 
            resources.ApplyResources(this.m_anyConnectNotVerifyServer, "m_anyConnectNotVerifyServer");
            this.m_anyConnectNotVerifyServer.Name = "m_anyConnectNotVerifyServer";
            this.m_anyConnectNotVerifyServer.UseVisualStyleBackColor = true;
            // 
            // m_tabControl
            // 
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Controls.Add(this.General);
            this.m_tabControl.Controls.Add(this.Advanced);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // General
            // 
            this.General.Controls.Add(this.m_nameLabel);
            this.General.Controls.Add(this.m_vpnTypeLabel);
            this.General.Controls.Add(this.m_vpnTypeControl);
            this.General.Controls.Add(this.m_vpnType);
            this.General.Controls.Add(this.m_name);
            this.General.Controls.Add(this.m_host);
            this.General.Controls.Add(this.m_hostLabel);
            resources.ApplyResources(this.General, "General");
            this.General.Name = "General";
            this.General.UseVisualStyleBackColor = true;
            // 
            // Advanced
            // 
            this.Advanced.Controls.Add(this.m_forwardRoutesLabel);
            this.Advanced.Controls.Add(this.m_forwardRoutes);
            this.Advanced.Controls.Add(this.m_dnsServersLabel);
            this.Advanced.Controls.Add(this.m_dnsServers);
            this.Advanced.Controls.Add(this.m_dnsDomains);
            this.Advanced.Controls.Add(this.m_dnsDomainsLabel);
            resources.ApplyResources(this.Advanced, "Advanced");
            this.Advanced.Name = "Advanced";
            this.Advanced.UseVisualStyleBackColor = true;
            // 
            // VpnSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Name = "VpnSSProfileDialog";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.m_vpnTypeControl.ResumeLayout(false);
            this.PPTP.ResumeLayout(false);
            this.PPTP.PerformLayout();
            this.IPSec.ResumeLayout(false);
            this.IPSec.PerformLayout();
            this.L2TP.ResumeLayout(false);
            this.L2TP.PerformLayout();
            this.AnyConnect.ResumeLayout(false);
            this.AnyConnect.PerformLayout();
            this.m_tabControl.ResumeLayout(false);
            this.General.ResumeLayout(false);
            this.General.PerformLayout();
            this.Advanced.ResumeLayout(false);
            this.Advanced.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
