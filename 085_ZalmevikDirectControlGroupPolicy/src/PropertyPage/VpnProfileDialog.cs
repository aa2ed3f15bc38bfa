/*
 * Edits one VPN profile entry of a list-based policy page. The constructor binds each control to a
 * named stored value, and each selection array maps a combo box or radio button position to the
 * string that is saved. After the base class parses an encoded entry into the controls,
 * ParseEncodedValue remembers the loaded name and rebuilds the domain list from the
 * semicolon-separated text box. ValidateData and ValidateEncryptedData check fields in a fixed
 * order before an entry is accepted. The change handlers show or hide panels by selected index,
 * and the domain buttons keep the list view and the domain text box in step.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System.ComponentModel;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class VpnProfileDialog : PluginListItemDialog
    {
        private static readonly string[] DEVICE_TYPE_SELECTION = new string[] {"", "A", "I"};

        /// <summary>
        /// Paired by position with the radio array in the constructor: the device radio stores "0"
        /// and the per-app radio stores "1".
        /// </summary>
        private static readonly string[] PER_APP_VPN_SELECTION = new String[] { "0", "1" };
        /// <summary>
        /// The order must match the pages of m_vpnTypeControl, because
        /// m_vpnType_SelectedIndexChanged selects the page with the same index as the combo box.
        /// </summary>
        private static readonly string[] VPN_TYPE_SELECTION = new String[] { "PPTP", "IPSec", "VPN" };
        private static readonly string[] AUTH_SELECTION = new String[] { "password", "rsa" };
        /// <summary>
        /// Index 1 (manual) and index 2 (automatic) are hard-coded in ValidateData,
        /// ValidateEncryptedData and Proxy_SelectedIndexChanged.
        /// </summary>
        private static readonly string[] PROXY_SELECTION = new String[] { "none", "manual", "automatic" };
        private static readonly string[] ENCRYPT_SELECTION = new String[] { "none", "automatic", "maximum" };

        /// <summary>
        /// Index 0 shows the certificate panel and index 1 shows the shared-secret panel, and only
        /// index 1 requires a secret in ValidateData.
        /// </summary>
        private static readonly string[] IPSEC_AUTH_SELECTION = new String[] { "Certificate", "SharedSecret" };
        /// <summary>
        /// Positions 0, 1 and 3 have their own panels in m_connectionType_SelectedIndexChanged.
        /// RadioButton_CheckedChanged forces position 2 for per-app entries.
        /// </summary>
        private static readonly string[] OTHER_CONNECTION_TYPE_SELECTION = new String[] { "AnyConnect", "Juniper", "F5", "SonicWALL", "Aruba" };
        private static readonly string[] OTHER_AUTHENTICATION_TYPE_SELECTION = new String[] { "Password", "Certificate" };
        /// <summary>
        /// Joins the domains into one text value, for example two domains give "a.com;b.com;".
        /// </summary>
        private const char DOMAINS_SEPARATOR = ';';

        /// <summary>
        /// One domain dialog is reused for both add and edit. Its validity callback runs the
        /// duplicate checks below.
        /// </summary>
        private SafariDomainDialog m_dialog = null;

        private const string VALUE_NAME = "UserDefinedName";
        private const string VALUE_HOST = "CommRemoteAddress";

        private const string VALUE_PER_APP_VPN = "PerAppVPN";
        private const string VALUE_VPN_UUID = "VpnUUID";
        private const string VALUE_AUTO_CONNECT = "OnDemandMatchApp";
        private const string VALUE_SAFARI_DOMAINS = "SafariDomains";

        private const string VALUE_VPN_TYPE = "VpnType";
        private const string VALUE_AUTH = "UserAuthenticationType";
        private const string VALUE_ENCRYPT = "EncryptionLevel";
        private const string VALUE_SEND_ALL_TRAFFIC = "OverridePrimary";

        private const string VALUE_IPSEC_AUTH = "IPSecAuthenticationType";
        private const string VALUE_IPSEC_PROMPT_FOR_PIN = "IPSecPromptForPIN";
        private const string VALUE_IPSEC_PROMPT_ON_DEMAND = "IPSecOnDemand";
        private const string VALUE_IPSEC_GROUP_NAME = "IPSecGroupName";
        private const string VALUE_IPSEC_SHARED_SECRET = "IPSecSharedSecret";
        private const string VALUE_IPSEC_HYBRID_AUTHENTICATION = "IPSecHybridAuthentication";
        private const string VALUE_IPSEC_PROMPT_FOR_PASSWORD = "IPSecPromptForPassword";

        private const string VALUE_OTHER_CONNECTION_TYPE = "OtherConnectionType";
        private const string VALUE_OTHER_AUTHENTICATION_TYPE = "OtherAuthenticationType";
        private const string VALUE_ANY_CONNECT_GROUP = "AnyConnectGroup";
        private const string VALUE_JUNIPER_REALM = "JuniperRealm";
        private const string VALUE_JUNIPER_ROLE = "JuniperRole";
        private const string VALUE_SONICWALL_LOGIN = "SonicWallLogin";

        private const string VALUE_PROXY = "Proxies";
        private const string VALUE_PROXY_HOST = "Proxy";
        private const string VALUE_PROXY_PORT = "Port";
        private const string VALUE_PROXY_USERNAME = "ProxyUsername";
        private const string VALUE_PROXY_PASSWORD = "ProxyPassword";
        private const string VALUE_PROXY_URL = "ProxyAutoConfigURLString";

        /// <summary>
        /// ValidateEncryptedData rejects a manual proxy password that contains either of these
        /// characters.
        /// </summary>
        private const char VALUE_NAME_SEPARATOR = ':';
        private const char VALUES_SEPARATOR = ',';

        /// <summary>
        /// Both events are raised with null event arguments. ItemNameChanged fires from DeleteData
        /// and on a rename in ValidateData, and VpnTypeChanged fires after every successful
        /// validation.
        /// </summary>
        public event PropertyChangedEventHandler ItemNameChanged;
        public event PropertyChangedEventHandler VpnTypeChanged;

        /// <summary>
        /// Name the entry had when it was loaded or deleted. It is compared with the current name
        /// to detect a rename, and it keeps the profile's own domains out of the cross-profile
        /// duplicate check.
        /// </summary>
        public string SelectVpnItem { get; private set; }
        public string CurrentVpnItem { get { return m_name.Text; } }
        public bool IsItemPerAppVpn { get { return m_appVpn.Checked; } }

        public VpnProfileDialog()
        {

            // Must run first, because every Register call below takes controls that it creates.
            InitializeComponent();

            RegisterColumn(Resources.POLICY_VPN_COLUMN_NAME, m_name);
            RegisterColumn(Resources.POLICY_VPN_COLUMN_HOST, m_host);

            // Name is the primary value, with "VPN" as its default.
            RegisterPrimary(VALUE_NAME, m_name, "VPN");
            Register(VALUE_HOST, m_host, "");

            Register(VALUE_VPN_UUID, m_vpnUUID, "");
            // Default position 0 selects the device radio, matching the designer's checked state.
            Register(VALUE_PER_APP_VPN, PER_APP_VPN_SELECTION, new RadioButton[] { m_deviceVpn, m_appVpn }, 0);
            Register(VALUE_AUTO_CONNECT, m_autoConnect, CheckState.Checked);
            Register(VALUE_SAFARI_DOMAINS, m_safariDomains, "");

            // Security
            Register(VALUE_VPN_TYPE, VPN_TYPE_SELECTION, m_vpnType, 0);
            Register(VALUE_AUTH, AUTH_SELECTION, new RadioButton[] { m_authPassword, m_authSecurId }, 0);
            Register(VALUE_ENCRYPT, ENCRYPT_SELECTION, m_encrypt, 0);
            Register(VALUE_SEND_ALL_TRAFFIC, m_sendAllTraffic, CheckState.Unchecked);

            Register(VALUE_IPSEC_AUTH, IPSEC_AUTH_SELECTION, m_ipsecAuth, 0);
            // Hidden at start to match default position 0 (certificate).
            // m_ipsecAuth_SelectedIndexChanged toggles it afterwards.
            m_ipsecSharedSecretPanel.Visible = false;
            Register(VALUE_IPSEC_PROMPT_FOR_PIN, m_ipsecPromptForPIN, CheckState.Unchecked);
            Register(VALUE_IPSEC_GROUP_NAME, m_ipsecGroupName, "");
            RegisterEncrypted(VALUE_IPSEC_SHARED_SECRET, m_ipsecSharedSecret, "");
            Register(VALUE_IPSEC_HYBRID_AUTHENTICATION, m_ipsecHybridAuthentication, CheckState.Unchecked);
            Register(VALUE_IPSEC_PROMPT_FOR_PASSWORD, m_ipsecPromptForPassword, CheckState.Unchecked);

            Register(VALUE_OTHER_CONNECTION_TYPE, OTHER_CONNECTION_TYPE_SELECTION, m_connectionType, 0);
            Register(VALUE_OTHER_AUTHENTICATION_TYPE, OTHER_AUTHENTICATION_TYPE_SELECTION, new RadioButton[] { m_otherAuthenticationPassword, m_otherAuthenticationCertificate }, 0);
            Register(VALUE_ANY_CONNECT_GROUP, m_anyConnectGroup, "");
            Register(VALUE_JUNIPER_REALM, m_juniperRealm, "");
            Register(VALUE_JUNIPER_ROLE, m_juniperRole, "");
            Register(VALUE_SONICWALL_LOGIN, m_sonicWallLogin, "");
            // All three stay hidden until m_connectionType_SelectedIndexChanged shows the one for
            // the chosen type.
            m_anyConnectPanel.Visible = false;
            m_juniperPanel.Visible = false;
            m_sonicWallPanel.Visible = false;

            // Proxies
            Register(VALUE_PROXY, PROXY_SELECTION, m_proxy, 0);
            Register(VALUE_PROXY_HOST, m_proxyHost, string.Empty);
            // The default 80 falls inside the designer's range of 1 to 65535.
            Register(VALUE_PROXY_PORT, m_proxyPort, 80);
            Register(VALUE_PROXY_USERNAME, m_proxyUserName, string.Empty);
            RegisterEncrypted(VALUE_PROXY_PASSWORD, m_proxyPassword, string.Empty);
            Register(VALUE_PROXY_URL, m_proxyUrl, string.Empty);

            // Created once and kept for the dialog's lifetime, so the same instance serves every
            // add and edit.
            m_dialog = new SafariDomainDialog
            {
                IsValidData = (domain) => CheckDomainDuplicated(domain)
            };
        }

        /// <summary>
        /// Returns false and shows an error when the domain already exists in this profile's list
        /// or in another profile. Example: editing the selected row "a.com" to "A.com" skips that
        /// row, lowercases the input, finds no other match and passes.
        /// </summary>
        private bool CheckDomainDuplicated(string domain)
        {
            // The selected row is the one being edited, so it is skipped and cannot match itself.
            ListViewItem target = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            foreach(ListViewItem item in m_list.Items)
            {
                if(item != target && item.Tag.ToString().Equals(domain.ToLower()))
                {
                    MessageBox.ShowError(Resources.POLICY_IOS_VPN_DOMAIN_DUPLICATED_MSG);
                    return false;
                }
            }
            // The cross-profile check compares without regard to case.
            if(IsDomainNameAlreadyAdded(domain))
            {
                MessageBox.ShowError(Resources.POLICY_IOS_VPN_DOMAIN_DUPLICATED_ACROSS_PROFILE_MSG);
                return false;
            }
            return true;
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            // The base call fills the controls first, so the name and domain text are only read
            // afterwards.
            base.ParseEncodedValue(encodedValue);
            
            // Every load opens on the first tab.
            m_tabControl.SelectedIndex = 0;
            SelectVpnItem = m_name.Text;

            ParseDomainItem();
        }

        public override void DeleteData(ListViewItem item)
        { 
            // ToList takes a snapshot of the decoded pairs. Only the name pair matters: it is
            // recorded in SelectVpnItem, the name box is cleared, and listeners are told the name
            // changed.
            foreach (var kvp in DecodeValues(item.Tag as string).ToList())
            {
                if (kvp.Key.Equals(VALUE_NAME))
                {
                    SelectVpnItem = kvp.Value;
                    m_name.Text = ""; 
                    ItemNameChanged(this, null);
                }
            }
        }

        protected override bool ValidateData()
        {
            // Checks run in order, and the first failure focuses the control, shows its message
            // and returns false.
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

            if (!Validator.IsValidVpnHost(m_host.Text))
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_INVALID);

                return false;
            }

            // Manual proxy requires a host that is a valid domain name or IP, and a port.
            if (m_proxy.SelectedIndex == 1)
            {
                if (m_proxyHost.Text.Length == 0)
                {
                    Focus(m_proxyHost);
                    MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_PROXY_HOST_EMPTY);

                    return false;
                }

                if (!IsValidDomainNameOrIP(m_proxyHost.Text))
                {
                    Focus(m_proxyHost);
                    MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_PROXY_HOST_INVALID);

                    return false;
                }

                // The port box's text can be empty even though the control holds a numeric value,
                // so the text is checked.
                if (m_proxyPort.Text.Length == 0)
                {
                    Focus(m_proxyPort);
                    MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_PROXY_PORT_EMPTY);

                    return false;
                }
            }

            // Automatic proxy requires a configuration URL.
            if (m_proxy.SelectedIndex == 2 && m_proxyUrl.Text.Length == 0)
            {
                Focus(m_proxyUrl);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_PROXY_URL_EMPTY);

                return false;
            }

            // The name must be unique among the other list entries; ListItem, the entry being
            // edited, is excluded. The comparison is case-sensitive under the current culture.
            if (GetListItems().Any(i => i != ListItem && string.Equals(i.Text, m_name.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_HOST_DUPLICATE);
                
                return false;
            }

            // A shared secret is required only for IPSec (position 1) with shared-secret
            // authentication (position 1).
            if (m_vpnType.SelectedIndex == 1)
            {
                // IPSec
                if (m_ipsecAuth.SelectedIndex == 1)
                {
                    // Shared secret
                    if (m_ipsecSharedSecret.Text.Length == 0)
                    {
                        Focus(m_ipsecSharedSecret);
                        MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_IPSEC_SHARED_SECRET);

                        return false;
                    }
                }
            }

            // Counts as a rename only when an entry was loaded with a name that now differs. A new
            // entry has no stored name, so it never raises this event.
            if (!string.IsNullOrWhiteSpace(SelectVpnItem) && !SelectVpnItem.Equals(m_name.Text))
            {
                ItemNameChanged(this, null);
            }
            // Raised only after every check above has passed.
            VpnTypeChanged(this, null);
            
            return true;
        }

        /// <summary>
        /// The lazy dictionary is read only when a manual proxy is selected, so other settings
        /// never force its values. Example: the password "a:b" is rejected.
        /// </summary>
        protected override bool ValidateEncryptedData(Lazy<Dictionary<string, string>> data)
        {
            if (m_proxy.SelectedIndex == 1)
            {
                if(data.Value[VALUE_PROXY_PASSWORD].IndexOfAny(new [] {VALUE_NAME_SEPARATOR, VALUES_SEPARATOR}) >= 0)
                {
                   Focus(m_proxyPassword);
                   MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_PROXY_PASSWORD_SPECIAL_CHARACTER);
                
                   return false;
                }
                // A non-empty password with no user name is rejected only if the password was
                // changed. A stored password left untouched does not trigger this.
                if (m_proxyUserName.Text.Length == 0 && IsEncryptedControlChanged(m_proxyPassword) && m_proxyPassword.Text.Length != 0)
                {
                    Focus(m_proxyPassword);
                    MessageBox.ShowError(Resources.POLICY_VPN_VALIDATE_PROXY_PASSWORD_EMPTY_USER);

                    return false;
                }
            }

            return true;
        }

        private void Proxy_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each panel gets both Visible and Enabled. Position 0 (none) hides both panels.
            m_proxyManualPanel.Visible = m_proxyManualPanel.Enabled = (m_proxy.SelectedIndex == 1);
            m_proxyAutoPanel.Visible = m_proxyAutoPanel.Enabled = (m_proxy.SelectedIndex == 2);
        }

        private void m_vpnType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Focus is captured before the page switch and restored after it, so keyboard focus
            // stays where it was.
            Control keepFocus = ActiveControl;

            m_vpnTypeControl.SelectTab(m_vpnType.SelectedIndex);

            if (keepFocus != null)
            {
                keepFocus.Focus();
            }
        }

        private void m_ipsecAuth_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both panels sit in the same table cell (0, 2), so the choice decides which one fills
            // it.
            m_ipsecCertificatePanel.Visible = m_ipsecCertificatePanel.Enabled = (m_ipsecAuth.SelectedIndex == 0);
            m_ipsecSharedSecretPanel.Visible = m_ipsecSharedSecretPanel.Enabled = (m_ipsecAuth.SelectedIndex == 1);
        }

        private void m_ipsecGroupName_TextChanged(object sender, EventArgs e)
        {
            // The hybrid and prompt-for-password boxes are enabled only while a group name is
            // entered.
            bool enable = (m_ipsecGroupName.Text.Length > 0);
            UpdateEnable(enable, m_ipsecHybridAuthentication, m_ipsecPromptForPassword);
        }

        private void m_connectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Positions 2 and 4 leave all three panels hidden.
            m_anyConnectPanel.Visible = m_connectionType.SelectedIndex == 0;
            m_juniperPanel.Visible = m_connectionType.SelectedIndex == 1;
            m_sonicWallPanel.Visible = m_connectionType.SelectedIndex == 3;
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Wired only to m_appVpn, but the paired device radio unchecks it, so this runs on
            // every switch between the two modes.
            m_vpnUUID.Enabled = m_appVpn.Checked;
            if (m_appVpn.Checked)
            {
                m_vpnUUID.Enabled = true;
                if (string.IsNullOrWhiteSpace(m_vpnUUID.Text))
                {
                    // A new GUID is made only when the box is blank, so a loaded UUID is kept.
                    m_vpnUUID.Text = Guid.NewGuid().ToString();
                }
                // Per-app mode fixes the type at position 2 and the connection at position 2 with
                // certificate authentication. It shows read-only type text instead of the combo
                // box and turns on the domain controls.
                m_vpnType.Visible = false;
                m_vpnType.SelectedIndex = 2;
                m_connectionType.SelectedIndex = 2; //F5 Type
                m_otherAuthenticationCertificate.Checked = true;

                m_vpnTypeText.Visible = true;
                m_autoConnect.Visible = true;
                m_autoConnect.Enabled = true;
                m_safariDomains.Enabled = true;
                m_listPanel.Visible = true;

                // The Contains guards let this handler run repeatedly without removing or
                // inserting the page twice.
                if (m_tabControl.TabPages.Contains(m_securityPage))
                    m_tabControl.TabPages.Remove(m_securityPage);
            }
            else
            {
                m_vpnUUID.Enabled = false;

                m_vpnType.Visible = true;
                m_vpnTypeText.Visible = false;
                m_autoConnect.Visible = false;
                m_autoConnect.Enabled = false;
                m_safariDomains.Enabled = false;
                m_listPanel.Visible = false;

                if (!m_tabControl.TabPages.Contains(m_securityPage))
                {
                    // Reading Handle makes the native tab control exist before Insert, so the page
                    // can be put back at position 1, after the general page.
                    IntPtr handle = m_tabControl.Handle;
                    m_tabControl.TabPages.Insert(1, m_securityPage);
                }

            }
        }

        private void UpdateDomainItem(string domain)
        {
            // Empty strings are skipped. Tag holds the domain that UpdateDomainsText and the
            // duplicate checks read.
            if (!string.IsNullOrEmpty(domain))
            {
                ListViewItem listItem = new ListViewItem();
                listItem.Text = domain;
                listItem.Tag = domain;
                m_list.Items.Add(listItem);
            }
        }

        private void ParseDomainItem()
        {
            string value = m_safariDomains.Text;
            m_list.Items.Clear();
            // Parses only when the domain box is enabled, which happens in per-app mode; in device
            // mode the list stays empty. Example: "a.com;;b.com" gives two rows.
            if (m_safariDomains.Enabled && !string.IsNullOrEmpty(value))
            {
                var domains = value.Split(new[] { DOMAINS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string domain in domains)
                {
                    UpdateDomainItem(domain);
                }
            }

            // Nothing is selected after a rebuild, so edit and remove start disabled.
            m_edit.Enabled = m_remove.Enabled = false;
        }

        private void UpdateDomainsText()
        {
            string value = "";
            foreach (ListViewItem item in m_list.Items)
            {
                // Every domain is followed by the separator, and an empty list gives an empty
                // string.
                value += item.Tag.ToString() + DOMAINS_SEPARATOR;
            }

            m_safariDomains.Text = value;
        }

        /// <summary>
        /// Collects the stored domains of every list entry except the one named like SelectVpnItem,
        /// then matches without regard to case. If no entry carries that name, all entries are
        /// searched.
        /// </summary>
        private bool IsDomainNameAlreadyAdded(string newDomain)
        {
            List<string> domains = new List<string>();
            var allItems = GetListItems();
            foreach (var item in allItems)
            {
                IEnumerable<KeyValuePair<string, string>> vpnData = DecodeValues(item.Tag as string);

                if (!vpnData.Where(v => v.Key == VALUE_NAME && v.Value.Equals(SelectVpnItem)).Any())
                {
                    foreach (var savedDomains in vpnData.Where(v => v.Key == VALUE_SAFARI_DOMAINS)
                        .Select(v => v.Value.Split(new[] { DOMAINS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)))
                    {
                        domains.AddRange(savedDomains);
                    }
                }
            }

            return domains.Where(d => d.Equals(newDomain, StringComparison.OrdinalIgnoreCase)).Any();
        }
        
        private void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool isSelected = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault() != null;
            m_edit.Enabled = m_remove.Enabled = isSelected;
        }

        private void OnAdd_Click(object sender, EventArgs e)
        {
            // Add starts the dialog with an empty value.
            m_dialog.LoadData(string.Empty);
            if (m_dialog.ShowDialog() == DialogResult.OK)
            {
                string newDomain = m_dialog.DomainValue;
                
                // Lowercased on add, matching the lowercased input in CheckDomainDuplicated's
                // local comparison.
                UpdateDomainItem(newDomain.ToLower());
                UpdateDomainsText();
            }
        }

        private void OnEdit_Click(object sender, EventArgs e)
        {
            ListViewItem item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item != null)
            {
                m_dialog.LoadData(item.Tag.ToString());
                if (m_dialog.ShowDialog() == DialogResult.OK)
                {
                    // Text and Tag both take the returned value, and the joined text is then
                    // rebuilt.
                    item.Text = m_dialog.DomainValue;
                    item.Tag = m_dialog.DomainValue;
                    UpdateDomainsText();
                }
            }
        }

        private void OnRemove_Click(object sender, EventArgs e)
        {
            ListViewItem item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item != null)
            {
                // SelectedItems[0] is the same row found above.
                m_list.SelectedItems[0].Remove();
                UpdateDomainsText();
            }
        }

        private void List_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click edits the selected row just as the edit button does.
            OnEdit_Click(sender, e);
        }
    }
}
