/*
 * Edits one Wi-Fi profile entry for a list-based policy page. The constructor binds each encoded
 * key to a control through the base dialog's Register calls. ParseEncodedValue resets every
 * control to a default and installs a security list before the base class reads the stored values,
 * and ValidateData then ValidateEncryptedData check the input before it is kept. The security
 * combo box is rebuilt per device type by UpdateSecuritySelections, with m_securityValues holding
 * the encoded strings parallel to the displayed items. The change handlers for device type,
 * security type, EAP type and PAC cascade enable states, so the chosen device and security index
 * decide which protocol controls can be used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;
using static Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Relies on PluginListItemDialog for Register, RegisterEncrypted, RegisterColumn, GetKeyValue,
    /// UpdateEnable, Focus, GetListItems and ListItem, which this class calls but does not define.
    /// </summary>
    public class WifiProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Key names inside the encoded value string; each is passed as the key to a Register call
        /// or to GetKeyValue, so renaming one changes which stored entry is read or written.
        /// </summary>
        const string VALUE_SSID = "SSID_STR";
        const string VALUE_AUTO_JOIN = "AutoJoin";
        const string VALUE_HIDDEN_NETWORK = "HIDDEN_NETWORK";
        const string VALUE_ENCRYPTION = "EncryptionType";
        const string VALUE_PASSWORD = "Password";
        const string VALUE_TLS = "AcceptEAPTypesTLS";
        const string VALUE_LEAP = "AcceptEAPTypesLEAP";
        const string VALUE_EAP_FAST = "AcceptEAPTypesEAPFAST";
        const string VALUE_TTLS = "AcceptEAPTypesTTLS";
        const string VALUE_PEAP = "AcceptEAPTypesPEAP";
        const string VALUE_EAP_SIM = "AcceptEAPTypesEAPSIM";
        const string VALUE_PAC = "EAPFASTUsePAC";
        const string VALUE_PAC_PROVISION = "EAPFASTProvisionPAC";
        const string VALUE_PAC_PROVISION_ANONYMOUS = "EAPFASTProvisionPACAnonymously";
        const string VALUE_INNER_IDENTITY = "TTLSInnerAuthentication";
        const string VALUE_OUTER_IDENTITY = "OuterIdentity";
        const string VALUE_USER_NAME = "UserName";
        const string VALUE_PROXY = "Proxies";
        const string VALUE_PROXY_HOST = "Proxy";
        const string VALUE_PROXY_PORT = "Port";
        const string VALUE_PROXY_USERNAME = "ProxyUsername";
        const string VALUE_PROXY_PASSWORD = "ProxyPassword";
        const string VALUE_PROXY_URL = "ProxyAutoConfigURLString";
        const string VALUE_DEVICE_TYPE = "DeviceType";
        const string VALUE_LOGIN_WINDOW_CONFIGURATION = "UseLoginWindowConfiguration";
        const string VALUE_AUTOENROLL_CERT = "AutoEnrollCertificateFor";
        const string VALUE_ROAMING_STRING = "RoamingConsortiumOIs";
        const string VALUE_REALMNAME_STRING = "NAIRealmNames";
        const string VALUE_MCCANDMNC_STRING = "MCCAndMNCs";
        const string VALUE_PRIORITY = "Priority";
        const string VALUE_IS_ROAMING_ENABLED = "IsRoamingEnabled";
        const string VALUE_HESSID = "Hessid";
        const string VALUE_DOMAIN_NAME = "DomainName";
        const string VALUE_IS_HOT_SPOT = "IsHotSpot";
        const string VALUE_DISPLAYED_OPERATOR_NAME = "DisplayedOperatorName";
        const string VALUE_TLS_CERTIFICATE_IS_REQUIRED = "TLSCertificateIsRequired";
        const string VALUE_TLS_ALLOW_TRUST_EXCEPTIONS = "TLSAllowTrustExceptions";
        const string VALUE_TLS_TRUSTED_SERVER_NAMES = "TLSTrustedServerNames";

        /// <summary>
        /// Index into INNER_IDENTITY_SELECTIONS, so 3 picks the fourth entry, "MSCHAPv2".
        /// </summary>
        const int DEFAULT_INNER_IDENTITY = 3;
        /// <summary>
        /// Index 2 is "WPA" in the five-entry lists and also the last non-enterprise index there,
        /// which CheckIsEnterprise relies on: indices 0 to 2 are personal and 3 to 4 are
        /// Enterprise.
        /// </summary>
        const int DEFAULT_SECURITY_ALL = 2;
        const int DEFAULT_SECURITY_ANDROID = 2;
        /// <summary>
        /// Index 3 is "Any" in the seven-entry lists and the last personal index there: indices 0
        /// to 3 are personal and 4 to 6 are Enterprise.
        /// </summary>
        const int DEFAULT_SECURITY_IOS = 3;
        const int DEFAULT_SECURITY_OSX = 3;

        // https://developer.apple.com/library/content/featuredarticles/iPhoneConfigurationProfileRef/Introduction/Introduction.html
        static readonly string[] TYPEALL_ENCRYPTION_SELECTIONS = new[] { "None", "WEP", "WPA", "WEPEnterprise", "WPAEnterprise" };
        /// <summary>
        /// Each display array runs parallel to the selection array above it, with the same length
        /// and order; the combo box shows the display entry and GetSecurityTypeValue stores the
        /// selection string at the same index.
        /// </summary>
        static readonly object[] TYPEALL_ENCRYPTION_DISPLAY = new object[] { "None", "WEP", "WPA/WPA2", "WEP Enterprise", "WPA/WPA2 Enterprise" };
        /// <summary>
        /// The iOS and OSX lists insert "Any" at index 3, which pushes every Enterprise entry one
        /// index later than in the five-entry lists, for example "WEPEnterprise" moves from 3 to 4.
        /// </summary>
        static readonly string[] IOS_ENCRYPTION_SELECTIONS = new[] { "None", "WEP", "WPA", "Any", "WEPEnterprise", "WPAEnterprise", "AnyEnterprise" };
        static readonly object[] IOS_ENCRYPTION_DISPLAY = new object[] { "None", "WEP", "WPA/WPA2", "Any (Personal)", "WEP Enterprise", "WPA/WPA2 Enterprise", "Any (Enterprise)" };
        static readonly string[] OSX_ENCRYPTION_SELECTIONS = new[] { "None", "WEP", "WPA", "Any", "WEPEnterprise", "WPAEnterprise", "AnyEnterprise" };
        static readonly object[] OSX_ENCRYPTION_DISPLAY = new object[] { "None", "WEP", "WPA/WPA2", "Any (Personal)", "WEP Enterprise", "WPA/WPA2 Enterprise", "Any (Enterprise)" };
        static readonly string[] ANDROID_ENCRYPTION_SELECTIONS = new[] { "None", "WEP", "WPA", "WEPEnterprise", "WPAEnterprise" };
        static readonly object[] ANDROID_ENCRYPTION_DISPLAY = new object[] { "None", "WEP", "WPA/WPA2", "WEP Enterprise", "WPA/WPA2 Enterprise" };
        static readonly string[] INNER_IDENTITY_SELECTIONS = new[] { "PAP", "CHAP", "MSCHAP", "MSCHAPv2" };
        static readonly string[] PROXY_SELECIONS = new[] { "none", "manual", "automatic" };
        /// <summary>
        /// Paired by position with the four radio buttons registered in the constructor: All,
        /// Android, iOS, OSX.
        /// </summary>
        static readonly string[] DEVICE_TYPE_SELECTION = new[] { "", "A", "I", "M" };
        static readonly string[] CERT_TYPE_SELECTION = new[] { "Computer", "User" };

        /// <summary>
        /// Set by ParseEncodedValue when the stored entry has no device type and its encryption is
        /// Any or AnyEnterprise; while true, the All option keeps the seven-entry list so that
        /// stored value stays selectable.
        /// </summary>
        bool m_isUsingAnyForAllDevices;
        /// <summary>
        /// Set by ParseEncodedValue when there is no device type but an AutoJoin key is present; it
        /// is read right away there to enable m_autoJoin and m_proxy.
        /// </summary>
        bool m_isUsingAutoJoinForAlldevices;
        /// <summary>
        /// Security text for which the password was last cleared; SecurityTypeChanged compares it
        /// with the current text so the password is cleared only when the type actually changes.
        /// </summary>
        string m_oldSecurityTypeName;
        /// <summary>
        /// Encoded strings currently behind m_security. UpdateSecuritySelections compares them by
        /// reference to skip a rebuild when the same array is already installed.
        /// </summary>
        string[] m_securityValues;

        /// <summary>
        /// Builds the controls, detaches the parts the dialog does not show, and registers each
        /// control with its key and default so the base class can load and save it.
        /// </summary>
        public WifiProfileDialog()
        {
            InitializeComponent();
            // The hotspot tab is detached here, so its controls are never shown, yet
            // ParseEncodedValue and DeviceTypeChanged still reset and toggle them.
            m_tabControl.Controls.Remove(m_hotspotPage);

            // The TLS trust controls are removed from the protocol page, and the login-window
            // checkbox and dialog size are then set to fixed values.
            m_protocolPage.Controls.Remove(m_TLSALlowTrustExceptions);
            m_protocolPage.Controls.Remove(m_TLSCertificateIsRequire);
            m_protocolPage.Controls.Remove(m_TLSServerChange);
            m_protocolPage.Controls.Remove(m_TLSServerLabel);
            m_protocolPage.Controls.Remove(m_TLSServerStrings);
            m_loginWindowConfiguration.Location = new System.Drawing.Point(9, 253);
            Size = new System.Drawing.Size(345, 400);

            // Ties the SSID and security controls to list columns; ValidateData's duplicate check
            // compares the list items' Text with the SSID.
            RegisterColumn(POLICY_WIFI_COLUMN_SSID, m_ssid);
            RegisterColumn(POLICY_WIFI_COLUMN_SECURITY, m_security);

            Register(VALUE_SSID, m_ssid, "");
            Register(VALUE_DEVICE_TYPE, DEVICE_TYPE_SELECTION, new[] { m_deviceTypeAll, m_deviceTypeAndroid, m_deviceTypeiOS, m_deviceTypeOSX });
            Register(VALUE_AUTO_JOIN, m_autoJoin, CheckState.Checked);
            // Passes GetSecurityTypeValue as the converter, so the combo box index is stored as
            // the encoded string at that index of m_securityValues rather than as a number.
            Register(VALUE_ENCRYPTION, GetSecurityTypeValue, m_security, DEFAULT_SECURITY_ALL);
            // Encrypted registrations feed the dictionary that ValidateEncryptedData reads by
            // these same keys.
            RegisterEncrypted(VALUE_PASSWORD, m_password, "");
            Register(VALUE_HIDDEN_NETWORK, m_hiddenNetwork, CheckState.Unchecked);

            Register(VALUE_TLS, m_tls, CheckState.Unchecked);
            Register(VALUE_LEAP, m_leap, CheckState.Unchecked);
            Register(VALUE_EAP_FAST, m_eapFast, CheckState.Unchecked);
            Register(VALUE_TTLS, m_ttls, CheckState.Unchecked);
            Register(VALUE_PEAP, m_peap, CheckState.Unchecked);
            Register(VALUE_EAP_SIM, m_eapSim, CheckState.Unchecked);
            Register(VALUE_PAC, m_pac, CheckState.Unchecked);
            Register(VALUE_PAC_PROVISION, m_pacProvision, CheckState.Unchecked);
            Register(VALUE_PAC_PROVISION_ANONYMOUS, m_pacProvisionAnonymous, CheckState.Unchecked);
            Register(VALUE_INNER_IDENTITY, INNER_IDENTITY_SELECTIONS, m_innerIdentity, DEFAULT_INNER_IDENTITY);
            Register(VALUE_OUTER_IDENTITY, m_outerIdentity, string.Empty);
            Register(VALUE_USER_NAME, m_userName, "%{samAccountName}");

            Register(VALUE_LOGIN_WINDOW_CONFIGURATION, m_loginWindowConfiguration, CheckState.Unchecked);
            Register(VALUE_AUTOENROLL_CERT, CERT_TYPE_SELECTION, new[] { m_certTypeComputer, m_certTypeUser });

            // Index 0 of PROXY_SELECIONS is "none", which leaves both proxy panels hidden; the
            // port default is 80.
            Register(VALUE_PROXY, PROXY_SELECIONS, m_proxy, 0);
            Register(VALUE_PROXY_HOST, m_proxyHost, string.Empty);
            Register(VALUE_PROXY_PORT, m_proxyPort, 80);
            Register(VALUE_PROXY_USERNAME, m_proxyUserName, string.Empty);
            RegisterEncrypted(VALUE_PROXY_PASSWORD, m_proxyPassword, string.Empty);
            Register(VALUE_PROXY_URL, m_proxyUrl, string.Empty);
        }


        /// <summary>
        /// Resets every control, including hotspot and TLS controls that have no registered key,
        /// then decides which security list applies before handing the stored string to the base
        /// parser.
        /// </summary>
        protected override void ParseEncodedValue(string encodedValue)
        {
            m_ssid.Text = string.Empty;
            m_autoJoin.CheckState = CheckState.Checked;
            // Auto-join starts checked only for a new, empty entry; any existing encoded value
            // starts it unchecked.
            if (!string.IsNullOrEmpty(encodedValue)) m_autoJoin.CheckState = CheckState.Unchecked;
            m_hiddenNetwork.CheckState = CheckState.Unchecked;
            m_password.Text = string.Empty;
            m_deviceTypeAll.Checked = true;
            m_tls.CheckState = CheckState.Unchecked;
            m_leap.CheckState = CheckState.Unchecked;
            m_eapFast.CheckState = CheckState.Unchecked;
            m_ttls.CheckState = CheckState.Unchecked;
            m_peap.CheckState = CheckState.Unchecked;
            m_eapSim.CheckState = CheckState.Unchecked;
            m_pac.CheckState = CheckState.Unchecked;
            m_pacProvision.CheckState = CheckState.Unchecked;
            m_pacProvisionAnonymous.CheckState = CheckState.Unchecked;
            m_innerIdentity.SelectedIndex = DEFAULT_INNER_IDENTITY;
            m_outerIdentity.Text = string.Empty;

            m_proxy.SelectedIndex = 0;
            m_proxyHost.Text = string.Empty;
            m_proxyPort.Value = 80;
            m_proxyUserName.Text = string.Empty;
            m_proxyPassword.Text = string.Empty;
            m_proxyUrl.Text = string.Empty;

            m_TLSALlowTrustExceptions.CheckState = CheckState.Checked;
            m_TLSCertificateIsRequire.CheckState = CheckState.Unchecked;

            m_isHotSpot.CheckState = CheckState.Unchecked;
            m_isRoamingEnabled.CheckState = CheckState.Unchecked;
            m_priority.Value = 0;

            // The device-type value is what the "encoding" variable holds. An empty result means
            // the entry was saved for all devices.
            var encoding = GetKeyValue(encodedValue, VALUE_DEVICE_TYPE, "");
            var encryption = GetKeyValue(encodedValue, VALUE_ENCRYPTION, "");
            var autoJoin = GetKeyValue(encodedValue, VALUE_AUTO_JOIN, "");
            
            // Any and AnyEnterprise are matched ignoring case. For example, no DeviceType key with
            // EncryptionType "anyenterprise" sets m_isUsingAnyForAllDevices, so the seven-entry
            // list is installed at index 3.
            bool isAnyEncryption = encryption.Equals("Any", StringComparison.OrdinalIgnoreCase)
                || encryption.Equals("AnyEnterprise", StringComparison.OrdinalIgnoreCase);
            m_isUsingAnyForAllDevices = string.IsNullOrEmpty(encoding) && isAnyEncryption;
            m_isUsingAutoJoinForAlldevices = string.IsNullOrEmpty(encoding) && !string.IsNullOrEmpty(autoJoin);
            if (m_isUsingAutoJoinForAlldevices) UpdateEnable(true, m_autoJoin, m_proxy);

            // default for device type All
            if (m_isUsingAnyForAllDevices)
            {
                UpdateSecuritySelections(IOS_ENCRYPTION_SELECTIONS, IOS_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_IOS);
                m_security.SelectedIndex = DEFAULT_SECURITY_IOS;
            }
            else
            {
                UpdateSecuritySelections(TYPEALL_ENCRYPTION_SELECTIONS, TYPEALL_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_ALL);
                m_security.SelectedIndex = DEFAULT_SECURITY_ALL;
            }

            base.ParseEncodedValue(encodedValue);
            // Always reopens on the first tab, whatever tab was showing before.
            m_tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Validate user input before setingt value to collections
        /// </summary>
        /// <returns>validate result of user input</returns>
        protected override bool ValidateData()
        {
            // check SSID
            if (m_ssid.Text.Length == 0)
            {
                Focus(m_ssid);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_SSID_EMPTY);
                return false;
            }

            // check password
            if ((m_security.SelectedIndex == 2) && (!Validation.VerifyWPA2Password(m_password.Text)))
            {
                Focus(m_password);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH);
                return false;
            }

            // For Enterprise types, TLS, TTLS or PEAP must be ticked unless iOS or OSX is chosen.
            // For example, Android with WPA Enterprise (index 4) and nothing ticked fails here.
            if (CheckIsEnterprise() && !m_tls.Checked && !m_ttls.Checked && !m_peap.Checked && !m_deviceTypeiOS.Checked && !m_deviceTypeOSX.Checked)
            {
                Focus(m_tls);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_EAP_TYPE);
                return false;
            }

            // there will have one check be enable when security is Enterprise
            //  validate one of TLS/Leap/EAP-FAST/TTLS/PEAP/EAP-SIM must be checked
            if (CheckIsEnterprise() && !(m_tls.Enabled && m_tls.Checked || m_leap.Enabled && m_leap.Checked 
                || m_eapFast.Enabled && m_eapFast.Checked || m_ttls.Enabled && m_ttls.Checked
                || m_peap.Enabled && m_peap.Checked || m_eapSim.Enabled && m_eapSim.Checked))
            {
                Focus(m_tls);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_EAP_TYPE);
                return false;
            }
         
            // CheckIsNotEnterprise is false at index 0, so security None needs no password.
            if (CheckIsNotEnterprise() && m_password.Text.Length == 0)
            {
                Focus(m_password);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_PASSWORD_EMPTY);
                return false;
            }

            // check proxy
            if (m_proxy.SelectedIndex == 1)
            {
                if (m_proxyHost.Text.Length == 0)
                {
                    Focus(m_proxyHost);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_PROXY_HOST_EMPTY);
                    return false;
                }
                if (!IsValidDomainNameOrIP(m_proxyHost.Text))
                {
                    Focus(m_proxyHost);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_PROXY_HOST_INVALID);
                    return false;
                }
                // Checks the port's typed text rather than its Value, so a box the user cleared is
                // caught here.
                if (m_proxyPort.Text.Length == 0)
                {
                    Focus(m_proxyPort);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_PROXY_PORT_EMPTY);
                    return false;
                }
            }
            if (m_proxy.SelectedIndex == 2 && m_proxyUrl.Text.Length == 0)
            {
                Focus(m_proxyUrl);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_PROXY_URL_EMPTY);
                return false;
            }

            // check duplicated SSID
            if (GetListItems().Any(i => !ReferenceEquals(i, ListItem) && string.Equals(i.Text, m_ssid.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_ssid);
                MessageBox.ShowError(POLICY_WIFI_VALIDATE_SSID_DUPLICATE);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the values of the encrypted controls, keyed by their registered names. The Lazy
        /// is evaluated only when a branch reads .Value, so with security None and proxy none it is
        /// never built.
        /// </summary>
        protected override bool ValidateEncryptedData(Lazy<Dictionary<string, string>> data)
        {
            // ':' and ',' are rejected in the password for WEP (1), WPA (2) and, with iOS, Any
            // (3).
            if (m_security.SelectedIndex == 1 || m_security.SelectedIndex == 2 
                || (m_deviceTypeiOS.Checked && m_security.SelectedIndex == 3))
            {
                if (data.Value[VALUE_PASSWORD].IndexOfAny(new[] { ':', ',' }) >= 0)
                {
                    Focus(m_password);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER);
                    return false;
                }
            }

            // WEP password length check
            if (m_security.SelectedIndex == 1)
            {
                // A WEP password must be 5 to 64 characters long inclusive: 4 characters gets the
                // short message and 65 gets the long one.
                if (data.Value[VALUE_PASSWORD].Length > 64)
                {
                    Focus(m_password);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH);
                    return false;
                }
                if (data.Value[VALUE_PASSWORD].Length < 5)
                {
                    Focus(m_password);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT);
                    return false;
                }
            }

            // WPA/WPA2 password length check
            if (m_security.SelectedIndex == 2 )
            {
                // Repeats ValidateData's WPA check on the value from the dictionary rather than on
                // the text box.
                if (!Validation.VerifyWPA2Password(data.Value[VALUE_PASSWORD]))
                {
                    Focus(m_password);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH);
                    return false;
                }
            }

            // validate that the Password field is 64 chars or less.
            if (m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked)
            {
                if (m_security.SelectedIndex == 3 && data.Value[VALUE_PASSWORD].Length > 64)
                {
                    Focus(m_password);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_ANY_PASSWORD_LENGTH);
                    return false;
                }
            }

            // check proxy
            if (m_proxy.SelectedIndex == 1)
            {
                if (data.Value[VALUE_PROXY_PASSWORD].IndexOfAny(new[] { ':', ',' }) >= 0)
                {
                    Focus(m_proxyPassword);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_PROXY_PASSWORD_SPECIAL_CHARACTER);
                    return false;
                }
                // Rejects a proxy password without a user name only when the password control was
                // changed and is not empty, so an unchanged stored password does not trip it.
                if (m_proxyUserName.Text.Length == 0 && IsEncryptedControlChanged(m_proxyPassword) && m_proxyPassword.Text.Length != 0)
                {
                    Focus(m_proxyPassword);
                    MessageBox.ShowError(POLICY_WIFI_VALIDATE_PROXY_PASSWORD_EMPTY_USER);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converter registered for m_security: maps an index to the encoded string, or null when
        /// the index is past the end of the installed list.
        /// </summary>
        string GetSecurityTypeValue(int index)
        {
            if (index >= m_securityValues.Length) return null;
            return m_securityValues[index];
        }

        /// <summary>
        /// True for the personal types that need a password. With Android, index 2 (WPA) gives true
        /// and index 3 (WEPEnterprise) gives false; with iOS, index 3 (Any) gives true. Index 0
        /// (None) is false here and in CheckIsEnterprise, and both methods must compute isUsingAny
        /// the same way.
        /// </summary>
        bool CheckIsNotEnterprise()
        {
            var isUsingAny = (m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked || (m_isUsingAnyForAllDevices && m_deviceTypeAll.Checked));
            var minEnterpriseIndex = isUsingAny ? DEFAULT_SECURITY_IOS : DEFAULT_SECURITY_ALL;
            return (m_security.SelectedIndex >= 1 && m_security.SelectedIndex <= minEnterpriseIndex);
        }

        bool CheckIsEnterprise()
        {
            var isUsingAny = (m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked || (m_isUsingAnyForAllDevices && m_deviceTypeAll.Checked));
            var minEnterpriseIndex = isUsingAny ? DEFAULT_SECURITY_IOS : DEFAULT_SECURITY_ALL;
            return (m_security.SelectedIndex > minEnterpriseIndex);
        }

        /// <summary>
        /// Replaces the combo box items with a new list, keeping the current selection if the same
        /// item object is in the new list and otherwise falling back to defaultValue.
        /// </summary>
        void UpdateSecuritySelections(string[] values, object[] displayValues, int defaultValue)
        {
            if (m_securityValues == values) return;

            var currentItem = m_security.SelectedItem;
            m_security.Items.Clear();

            m_securityValues = values;
            m_security.Items.AddRange(displayValues);
            bool selected = false;
            // Items are compared by reference. Equal string literals are interned, so "WPA/WPA2"
            // carries over at index 2, while "WEP Enterprise" carries over but moves from index 3
            // to index 4.
            foreach (var obj in m_security.Items)
            {
                if (obj == currentItem)
                {
                    m_security.SelectedItem = obj;
                    selected = true;
                    break;
                }
            }
            if (!selected)
                m_security.SelectedIndex = defaultValue;
        }

        /// <summary>
        /// Wired to CheckedChanged on all four device radio buttons, so one switch fires for both
        /// the old and the new button; the reference check in UpdateSecuritySelections makes the
        /// second pass rebuild nothing.
        /// </summary>
        void DeviceTypeChanged(object sender, EventArgs e)
        {
            var isMac = m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked;
            // Auto-join and proxy are usable only for iOS or OSX, and the hotspot controls only
            // for iOS.
            UpdateEnable(isMac, m_autoJoin, m_proxy);

            foreach (Control ctrl in m_hotspotPage.Controls)
            {
                ctrl.Enabled = m_deviceTypeiOS.Checked ? true : false;
            }

            if (m_deviceTypeiOS.Checked)
            {
                UpdateSecuritySelections(IOS_ENCRYPTION_SELECTIONS, IOS_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_IOS);
            }
            else if (m_deviceTypeOSX.Checked)
            {
                UpdateSecuritySelections(OSX_ENCRYPTION_SELECTIONS, OSX_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_OSX);
            }
            else if (m_deviceTypeAndroid.Checked)
            {
                UpdateSecuritySelections(ANDROID_ENCRYPTION_SELECTIONS, ANDROID_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_ANDROID);
            }
            else
            {
                // All devices: an entry loaded with Any keeps the seven-entry list and the
                // auto-join and proxy controls; otherwise it uses the five-entry list and
                // auto-join is forced on.
                if (m_isUsingAnyForAllDevices)
                {
                    UpdateSecuritySelections(IOS_ENCRYPTION_SELECTIONS, IOS_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_IOS);
                    UpdateEnable(true, m_autoJoin, m_proxy);
                }
                else
                {
                    UpdateSecuritySelections(TYPEALL_ENCRYPTION_SELECTIONS, TYPEALL_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_ALL);
                    m_autoJoin.Checked = true;
                }
            }

            // Sets a disabled proxy combo back to none, which also fires ProxyChanged and hides
            // both proxy panels.
            if (!m_proxy.Enabled && m_proxy.SelectedIndex > 0)
                m_proxy.SelectedIndex = 0;
        }
        /// <summary>
        /// Shows and enables only the panel for the chosen proxy mode, so fields of the other mode
        /// stay disabled.
        /// </summary>
        void ProxyChanged(object sender, EventArgs e)
        {
            var isManual = m_proxy.SelectedIndex == 1;
            var isAutomatic = m_proxy.SelectedIndex == 2;

            m_proxyManualPanel.Visible = isManual;
            UpdateEnable(isManual, m_proxyHost, m_proxyPort, m_proxyUserName, m_proxyPassword);

            m_proxyAutoPanel.Visible = isAutomatic;
            UpdateEnable(isAutomatic, m_proxyUrl);
        }

        /// <summary>
        /// Recomputes all protocol control states for the new security index. PEAP is enabled for
        /// any Enterprise type, while the other EAP types need iOS or OSX as well.
        /// </summary>
        void SecurityTypeChanged(object sender, EventArgs e)
        {
            var isEnterprise = CheckIsEnterprise();
            UpdateEnable(isEnterprise, m_peap);
            UpdateEnable(isEnterprise && (m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked), m_tls, m_ttls, m_leap, m_eapFast, m_eapSim);
            UpdateEnable(isEnterprise && (m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked) && m_eapFast.Checked, m_pac);
            UpdateEnable(isEnterprise && !m_tls.Checked && (m_ttls.Checked || m_peap.Checked || m_eapFast.Checked || m_eapSim.Checked || m_leap.Checked), m_userName);

            // PacChanged runs first and EapTypeChanged last, so EapTypeChanged's rule for m_pac
            // (EAP-FAST enabled and ticked) is the one that remains.
            PacChanged(sender, e);
            EapTypeChanged(sender, e);

            UpdateEnable(isEnterprise && m_deviceTypeOSX.Checked, m_loginWindowConfiguration);

            // The password field is enabled only for personal types. When it is enabled and the
            // security text differs from the last recorded one, it is emptied, so switching WEP to
            // WPA clears the old key.
            UpdateEnable(CheckIsNotEnterprise(), m_passwordLabel, m_password);
            if (m_password.Enabled && m_oldSecurityTypeName != m_security.Text)
            {
                m_password.Text = string.Empty;
                m_oldSecurityTypeName = m_security.Text;
            }
        }

        /// <summary>
        /// Wired to each EAP-type checkbox and called from SecurityTypeChanged. Inner identity
        /// needs TTLS, outer identity needs TTLS, PEAP or EAP-FAST, and user name needs another
        /// type without TLS: PEAP alone enables it, PEAP with TLS does not.
        /// </summary>
        void EapTypeChanged(object sender, EventArgs e)
        {
            var isEnterprise = CheckIsEnterprise();
            UpdateEnable(isEnterprise && m_ttls.Checked, m_innerIdentity);
            UpdateEnable(isEnterprise && (m_ttls.Checked || m_peap.Checked || m_eapFast.Checked), m_outerIdentity);
            UpdateEnable(m_eapFast.Enabled && m_eapFast.Checked, m_pac);
            UpdateEnable(isEnterprise && !m_tls.Checked && (m_ttls.Checked || m_peap.Checked || m_eapFast.Checked 
                || m_eapSim.Checked || m_leap.Checked), m_userName);

            // Disabling inner identity clears its selection to -1; enabling it again restores
            // MSCHAPv2 only when nothing is selected, so an existing choice is kept.
            if (!m_innerIdentity.Enabled)
                m_innerIdentity.SelectedIndex = -1;
            else if (m_innerIdentity.SelectedIndex < 0)
                m_innerIdentity.SelectedIndex = DEFAULT_INNER_IDENTITY;

            // enable and disable certificate
            if (isEnterprise)
            {
                if (m_ttls.Checked || m_tls.Checked)
                {
                    m_certTypeUser.Enabled = true;
                    m_certTypeComputer.Enabled = true;
                    UpdateEnable((m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked), m_TLSALlowTrustExceptions, m_TLSCertificateIsRequire);
                    m_TLSServerChange.Enabled = (m_deviceTypeiOS.Checked || m_deviceTypeOSX.Checked) ? true : false;
                }
                else
                {
                    m_certTypeUser.Enabled = false;
                    m_certTypeComputer.Enabled = false;
                    UpdateEnable(false, m_TLSALlowTrustExceptions, m_TLSCertificateIsRequire);
                    m_TLSServerChange.Enabled = false;
                }               
            }
            else
            {
                m_certTypeUser.Enabled = false;
                m_certTypeComputer.Enabled = false;
                UpdateEnable(false, m_TLSALlowTrustExceptions, m_TLSCertificateIsRequire);
                m_TLSServerChange.Enabled = false;
            }
        }

        /// <summary>
        /// A strict chain: PAC needs Enterprise, provisioning needs PAC ticked, and anonymous
        /// provisioning needs provisioning ticked. It is wired to both m_pac and m_pacProvision.
        /// </summary>
        void PacChanged(object sender, EventArgs e)
        {
            var isEnterprise = CheckIsEnterprise();
            UpdateEnable(isEnterprise, m_pac);
            UpdateEnable(isEnterprise && m_pac.Checked, m_pacProvision);
            UpdateEnable(isEnterprise && m_pac.Checked && m_pacProvision.Checked, m_pacProvisionAnonymous);
        }

        /// <summary>
        /// Opens the settings dialog seeded with the current encoded text and replaces the
        /// read-only text box only on OK; the using block disposes the dialog either way.
        /// </summary>
        private void m_roamingChange_Click(object sender, EventArgs e)
        {
            using (var dialog = new WifiHSSettingDialog(WifiHSSettingDialog.DialogType.RoamingDialog, m_roamingStrings.Text))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_roamingStrings.Text = dialog.EncodedString;
                }
            }
        }

        /// <summary>
        /// Same pattern as the roaming button, for realm names.
        /// </summary>
        private void m_realmNameChange_Click(object sender, EventArgs e)
        {
            using (var dialog = new WifiHSSettingDialog(WifiHSSettingDialog.DialogType.RealmNameDialog, m_realmNameStrings.Text))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_realmNameStrings.Text = dialog.EncodedString;
                }
            }
        }

        /// <summary>
        /// Same pattern as the roaming button, for the MCC/MNC list.
        /// </summary>
        private void m_mccAndMncChange_Click(object sender, EventArgs e)
        {
            using (var dialog = new WifiHSSettingDialog(WifiHSSettingDialog.DialogType.MccAndMncDialog, m_mccAndMncStrings.Text))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_mccAndMncStrings.Text = dialog.EncodedString;
                }
            }
        }

        /// <summary>
        /// Same pattern as the roaming button, for TLS server names; its controls are removed from
        /// the page in the constructor.
        /// </summary>
        private void m_TLSServerChange_Click(object sender, EventArgs e)
        {
            using (var dialog = new WifiHSSettingDialog(WifiHSSettingDialog.DialogType.TLSServerDialog, m_TLSServerStrings.Text))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_TLSServerStrings.Text = dialog.EncodedString;
                }
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        /// <summary>
        /// Lays out the four tab pages, applies text and positions from the resource manager, and
        /// wires the event handlers that drive the enable cascades. The proxy port is limited to 1
        /// to 65535. The constructor detaches the hotspot page and TLS controls after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WifiProfileDialog));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_generalPage = new System.Windows.Forms.TabPage();
            this.m_devicePanel = new System.Windows.Forms.Panel();
            this.m_deviceTypeOSX = new System.Windows.Forms.RadioButton();
            this.m_deviceTypeAndroid = new System.Windows.Forms.RadioButton();
            this.m_deviceTypeAll = new System.Windows.Forms.RadioButton();
            this.m_deviceTypeiOS = new System.Windows.Forms.RadioButton();
            this.m_deviceTypeLabel = new System.Windows.Forms.Label();
            this.m_password = new System.Windows.Forms.TextBox();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_security = new System.Windows.Forms.ComboBox();
            this.m_securityLabel = new System.Windows.Forms.Label();
            this.m_hiddenNetwork = new System.Windows.Forms.CheckBox();
            this.m_autoJoin = new System.Windows.Forms.CheckBox();
            this.m_ssid = new System.Windows.Forms.TextBox();
            this.m_ssidLabel = new System.Windows.Forms.Label();
            this.m_protocolPage = new System.Windows.Forms.TabPage();
            this.m_userName = new System.Windows.Forms.TextBox();
            this.m_userNameLabel = new System.Windows.Forms.Label();
            this.m_certTypeComputer = new System.Windows.Forms.RadioButton();
            this.m_TLSServerChange = new System.Windows.Forms.Button();
            this.m_certTypeUser = new System.Windows.Forms.RadioButton();
            this.m_TLSServerLabel = new System.Windows.Forms.Label();
            this.m_TLSServerStrings = new System.Windows.Forms.TextBox();
            this.m_TLSCertificateIsRequire = new System.Windows.Forms.CheckBox();
            this.m_TLSALlowTrustExceptions = new System.Windows.Forms.CheckBox();
            this.m_autoenrollCertLabel = new System.Windows.Forms.Label();
            this.m_loginWindowConfiguration = new System.Windows.Forms.CheckBox();
            this.m_outerIdentity = new System.Windows.Forms.TextBox();
            this.m_outerIdentityLabel = new System.Windows.Forms.Label();
            this.m_innerIdentity = new System.Windows.Forms.ComboBox();
            this.m_innerIdentityLabel = new System.Windows.Forms.Label();
            this.m_pacProvisionAnonymous = new System.Windows.Forms.CheckBox();
            this.m_pacProvision = new System.Windows.Forms.CheckBox();
            this.m_pac = new System.Windows.Forms.CheckBox();
            this.m_eapFastLabel = new System.Windows.Forms.Label();
            this.m_eapSim = new System.Windows.Forms.CheckBox();
            this.m_eapFast = new System.Windows.Forms.CheckBox();
            this.m_peap = new System.Windows.Forms.CheckBox();
            this.m_leap = new System.Windows.Forms.CheckBox();
            this.m_ttls = new System.Windows.Forms.CheckBox();
            this.m_tls = new System.Windows.Forms.CheckBox();
            this.m_eapTypesLabel = new System.Windows.Forms.Label();
            this.m_proxyPage = new System.Windows.Forms.TabPage();
            this.m_proxyPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_proxyAutoPanel = new System.Windows.Forms.Panel();
            this.m_proxyUrlLabel = new System.Windows.Forms.Label();
            this.m_proxyUrl = new System.Windows.Forms.TextBox();
            this.m_proxyManualPanel = new System.Windows.Forms.Panel();
            this.m_proxyPort = new EnhancedNumericUpDown();
            this.m_proxyPassword = new System.Windows.Forms.TextBox();
            this.m_proxyPasswordLabel = new System.Windows.Forms.Label();
            this.m_proxyUserName = new System.Windows.Forms.TextBox();
            this.m_proxyUserNameLabel = new System.Windows.Forms.Label();
            this.m_proxyPortLabel = new System.Windows.Forms.Label();
            this.m_proxyHost = new System.Windows.Forms.TextBox();
            this.m_proxyHostLabel = new System.Windows.Forms.Label();
            this.m_proxy = new System.Windows.Forms.ComboBox();
            this.m_proxyLabel = new System.Windows.Forms.Label();
            this.m_hotspotPage = new System.Windows.Forms.TabPage();
            this.m_priority = new EnhancedNumericUpDown();
            this.m_roamingStrings = new System.Windows.Forms.TextBox();
            this.m_mccAndMncChange = new System.Windows.Forms.Button();
            this.m_realmNameChange = new System.Windows.Forms.Button();
            this.m_displayedOperatorName = new System.Windows.Forms.TextBox();
            this.m_mccAndMncLabel = new System.Windows.Forms.Label();
            this.m_roamingChange = new System.Windows.Forms.Button();
            this.m_realmNameLabel = new System.Windows.Forms.Label();
            this.m_mccAndMncStrings = new System.Windows.Forms.TextBox();
            this.m_operatorNameLabel = new System.Windows.Forms.Label();
            this.m_realmNameStrings = new System.Windows.Forms.TextBox();
            this.m_roamingLabel = new System.Windows.Forms.Label();
            this.m_priorityLabel = new System.Windows.Forms.Label();
            this.m_isRoamingEnabled = new System.Windows.Forms.CheckBox();
            this.m_hessidLabel = new System.Windows.Forms.Label();
            this.m_hessid = new System.Windows.Forms.TextBox();
            this.m_domainNameLabel = new System.Windows.Forms.Label();
            this.m_domainName = new System.Windows.Forms.TextBox();
            this.m_isHotSpot = new System.Windows.Forms.CheckBox();
            this.m_tabControl.SuspendLayout();
            this.m_generalPage.SuspendLayout();
            this.m_devicePanel.SuspendLayout();
            this.m_protocolPage.SuspendLayout();
            this.m_proxyPage.SuspendLayout();
            this.m_proxyPanel.SuspendLayout();
            this.m_proxyAutoPanel.SuspendLayout();
            this.m_proxyManualPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_proxyPort)).BeginInit();
            this.m_hotspotPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_priority)).BeginInit();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Controls.Add(this.m_generalPage);
            this.m_tabControl.Controls.Add(this.m_protocolPage);
            this.m_tabControl.Controls.Add(this.m_proxyPage);
            this.m_tabControl.Controls.Add(this.m_hotspotPage);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.m_devicePanel);
            this.m_generalPage.Controls.Add(this.m_deviceTypeLabel);
            this.m_generalPage.Controls.Add(this.m_password);
            this.m_generalPage.Controls.Add(this.m_passwordLabel);
            this.m_generalPage.Controls.Add(this.m_security);
            this.m_generalPage.Controls.Add(this.m_securityLabel);
            this.m_generalPage.Controls.Add(this.m_hiddenNetwork);
            this.m_generalPage.Controls.Add(this.m_autoJoin);
            this.m_generalPage.Controls.Add(this.m_ssid);
            this.m_generalPage.Controls.Add(this.m_ssidLabel);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Name = "m_generalPage";
            this.m_generalPage.UseVisualStyleBackColor = true;
            // 
            // m_devicePanel
            // 
            this.m_devicePanel.Controls.Add(this.m_deviceTypeOSX);
            this.m_devicePanel.Controls.Add(this.m_deviceTypeAndroid);
            this.m_devicePanel.Controls.Add(this.m_deviceTypeAll);
            this.m_devicePanel.Controls.Add(this.m_deviceTypeiOS);
            resources.ApplyResources(this.m_devicePanel, "m_devicePanel");
            this.m_devicePanel.Name = "m_devicePanel";
            // 
            // m_deviceTypeOSX
            // 
            resources.ApplyResources(this.m_deviceTypeOSX, "m_deviceTypeOSX");
            this.m_deviceTypeOSX.Name = "m_deviceTypeOSX";
            this.m_deviceTypeOSX.TabStop = true;
            this.m_deviceTypeOSX.UseVisualStyleBackColor = true;
            this.m_deviceTypeOSX.CheckedChanged += new System.EventHandler(this.DeviceTypeChanged);
            // 
            // m_deviceTypeAndroid
            // 
            resources.ApplyResources(this.m_deviceTypeAndroid, "m_deviceTypeAndroid");
            this.m_deviceTypeAndroid.Name = "m_deviceTypeAndroid";
            this.m_deviceTypeAndroid.TabStop = true;
            this.m_deviceTypeAndroid.UseVisualStyleBackColor = true;
            this.m_deviceTypeAndroid.CheckedChanged += new System.EventHandler(this.DeviceTypeChanged);
            // 
            // m_deviceTypeAll
            // 
            resources.ApplyResources(this.m_deviceTypeAll, "m_deviceTypeAll");
            this.m_deviceTypeAll.Name = "m_deviceTypeAll";
            this.m_deviceTypeAll.TabStop = true;
            this.m_deviceTypeAll.UseVisualStyleBackColor = true;
            this.m_deviceTypeAll.CheckedChanged += new System.EventHandler(this.DeviceTypeChanged);
            // 
            // m_deviceTypeiOS
            // 
            resources.ApplyResources(this.m_deviceTypeiOS, "m_deviceTypeiOS");
            this.m_deviceTypeiOS.Name = "m_deviceTypeiOS";
            this.m_deviceTypeiOS.TabStop = true;
            this.m_deviceTypeiOS.UseVisualStyleBackColor = true;
            this.m_deviceTypeiOS.CheckedChanged += new System.EventHandler(this.DeviceTypeChanged);
            // 
            // m_deviceTypeLabel
            // 
            resources.ApplyResources(this.m_deviceTypeLabel, "m_deviceTypeLabel");
            this.m_deviceTypeLabel.Name = "m_deviceTypeLabel";
            // 
            // m_password
            // 
            resources.ApplyResources(this.m_password, "m_password");
            this.m_password.Name = "m_password";
            // 
            // m_passwordLabel
            // 
            resources.ApplyResources(this.m_passwordLabel, "m_passwordLabel");
            this.m_passwordLabel.Name = "m_passwordLabel";
            // 
            // m_security
            // 
            this.m_security.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_security.FormattingEnabled = true;
            this.m_security.Items.AddRange(new object[] {
            resources.GetString("m_security.Items"),
            resources.GetString("m_security.Items1"),
            resources.GetString("m_security.Items2"),
            resources.GetString("m_security.Items3"),
            resources.GetString("m_security.Items4")});
            resources.ApplyResources(this.m_security, "m_security");
            this.m_security.Name = "m_security";
            this.m_security.SelectedIndexChanged += new System.EventHandler(this.SecurityTypeChanged);
            // 
            // m_securityLabel
            // 
            resources.ApplyResources(this.m_securityLabel, "m_securityLabel");
            this.m_securityLabel.Name = "m_securityLabel";
            // 
            // m_hiddenNetwork
            // 
            resources.ApplyResources(this.m_hiddenNetwork, "m_hiddenNetwork");
            this.m_hiddenNetwork.Name = "m_hiddenNetwork";
            this.m_hiddenNetwork.UseVisualStyleBackColor = true;
            // 
            // m_autoJoin
            // 
            resources.ApplyResources(this.m_autoJoin, "m_autoJoin");
            this.m_autoJoin.Name = "m_autoJoin";
            this.m_autoJoin.UseVisualStyleBackColor = true;
            // 
            // m_ssid
            // 
            resources.ApplyResources(this.m_ssid, "m_ssid");
            this.m_ssid.Name = "m_ssid";
            // 
            // m_ssidLabel
            // 
            resources.ApplyResources(this.m_ssidLabel, "m_ssidLabel");
            this.m_ssidLabel.Name = "m_ssidLabel";
            // 
            // m_protocolPage
            // 
            this.m_protocolPage.Controls.Add(this.m_userName);
            this.m_protocolPage.Controls.Add(this.m_userNameLabel);
            this.m_protocolPage.Controls.Add(this.m_certTypeComputer);
            this.m_protocolPage.Controls.Add(this.m_TLSServerChange);
            this.m_protocolPage.Controls.Add(this.m_certTypeUser);
            this.m_protocolPage.Controls.Add(this.m_TLSServerLabel);
            this.m_protocolPage.Controls.Add(this.m_TLSServerStrings);
            this.m_protocolPage.Controls.Add(this.m_TLSCertificateIsRequire);
            this.m_protocolPage.Controls.Add(this.m_TLSALlowTrustExceptions);
            this.m_protocolPage.Controls.Add(this.m_autoenrollCertLabel);
            this.m_protocolPage.Controls.Add(this.m_loginWindowConfiguration);
            this.m_protocolPage.Controls.Add(this.m_outerIdentity);
            this.m_protocolPage.Controls.Add(this.m_outerIdentityLabel);
            this.m_protocolPage.Controls.Add(this.m_innerIdentity);
            this.m_protocolPage.Controls.Add(this.m_innerIdentityLabel);
            this.m_protocolPage.Controls.Add(this.m_pacProvisionAnonymous);
            this.m_protocolPage.Controls.Add(this.m_pacProvision);
            this.m_protocolPage.Controls.Add(this.m_pac);
            this.m_protocolPage.Controls.Add(this.m_eapFastLabel);
            this.m_protocolPage.Controls.Add(this.m_eapSim);
            this.m_protocolPage.Controls.Add(this.m_eapFast);
            this.m_protocolPage.Controls.Add(this.m_peap);
            this.m_protocolPage.Controls.Add(this.m_leap);
            this.m_protocolPage.Controls.Add(this.m_ttls);
            this.m_protocolPage.Controls.Add(this.m_tls);
            this.m_protocolPage.Controls.Add(this.m_eapTypesLabel);
            resources.ApplyResources(this.m_protocolPage, "m_protocolPage");
            this.m_protocolPage.Name = "m_protocolPage";
            this.m_protocolPage.UseVisualStyleBackColor = true;
            // 
            // m_userName
            // 
            resources.ApplyResources(this.m_userName, "m_userName");
            this.m_userName.Name = "m_userName";
            // 
            // m_userNameLabel
            // 
            resources.ApplyResources(this.m_userNameLabel, "m_userNameLabel");
            this.m_userNameLabel.Name = "m_userNameLabel";
            // 
            // m_certTypeComputer
            // 
            resources.ApplyResources(this.m_certTypeComputer, "m_certTypeComputer");
            this.m_certTypeComputer.Name = "m_certTypeComputer";
            this.m_certTypeComputer.UseVisualStyleBackColor = true;
            // 
            // m_TLSServerChange
            // 
            resources.ApplyResources(this.m_TLSServerChange, "m_TLSServerChange");
            this.m_TLSServerChange.Name = "m_TLSServerChange";
            this.m_TLSServerChange.UseVisualStyleBackColor = true;
            this.m_TLSServerChange.Click += new System.EventHandler(this.m_TLSServerChange_Click);
            // 
            // m_certTypeUser
            // 
            resources.ApplyResources(this.m_certTypeUser, "m_certTypeUser");
            this.m_certTypeUser.Name = "m_certTypeUser";
            this.m_certTypeUser.UseVisualStyleBackColor = true;
            // 
            // m_TLSServerLabel
            // 
            resources.ApplyResources(this.m_TLSServerLabel, "m_TLSServerLabel");
            this.m_TLSServerLabel.Name = "m_TLSServerLabel";
            // 
            // m_TLSServerStrings
            // 
            resources.ApplyResources(this.m_TLSServerStrings, "m_TLSServerStrings");
            this.m_TLSServerStrings.Name = "m_TLSServerStrings";
            this.m_TLSServerStrings.ReadOnly = true;
            // 
            // m_TLSCertificateIsRequire
            // 
            resources.ApplyResources(this.m_TLSCertificateIsRequire, "m_TLSCertificateIsRequire");
            this.m_TLSCertificateIsRequire.Name = "m_TLSCertificateIsRequire";
            this.m_TLSCertificateIsRequire.UseVisualStyleBackColor = true;
            // 
            // m_TLSALlowTrustExceptions
            // 
            resources.ApplyResources(this.m_TLSALlowTrustExceptions, "m_TLSALlowTrustExceptions");
            this.m_TLSALlowTrustExceptions.Name = "m_TLSALlowTrustExceptions";
            this.m_TLSALlowTrustExceptions.UseVisualStyleBackColor = true;
            // 
            // m_autoenrollCertLabel
            // 
            resources.ApplyResources(this.m_autoenrollCertLabel, "m_autoenrollCertLabel");
            this.m_autoenrollCertLabel.Name = "m_autoenrollCertLabel";
            // 
            // m_loginWindowConfiguration
            // 
            resources.ApplyResources(this.m_loginWindowConfiguration, "m_loginWindowConfiguration");
            this.m_loginWindowConfiguration.Name = "m_loginWindowConfiguration";
            this.m_loginWindowConfiguration.UseVisualStyleBackColor = true;
            // 
            // m_outerIdentity
            // 
            resources.ApplyResources(this.m_outerIdentity, "m_outerIdentity");
            this.m_outerIdentity.Name = "m_outerIdentity";
            // 
            // m_outerIdentityLabel
            // 
            resources.ApplyResources(this.m_outerIdentityLabel, "m_outerIdentityLabel");
            this.m_outerIdentityLabel.Name = "m_outerIdentityLabel";
            // 
            // m_innerIdentity
            // 
            this.m_innerIdentity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_innerIdentity.FormattingEnabled = true;
            this.m_innerIdentity.Items.AddRange(new object[] {
            resources.GetString("m_innerIdentity.Items"),
            resources.GetString("m_innerIdentity.Items1"),
            resources.GetString("m_innerIdentity.Items2"),
            resources.GetString("m_innerIdentity.Items3")});
            resources.ApplyResources(this.m_innerIdentity, "m_innerIdentity");
            this.m_innerIdentity.Name = "m_innerIdentity";
            // 
            // m_innerIdentityLabel
            // 
            resources.ApplyResources(this.m_innerIdentityLabel, "m_innerIdentityLabel");
            this.m_innerIdentityLabel.Name = "m_innerIdentityLabel";
            // 
            // m_pacProvisionAnonymous
            // 
            resources.ApplyResources(this.m_pacProvisionAnonymous, "m_pacProvisionAnonymous");
            this.m_pacProvisionAnonymous.Name = "m_pacProvisionAnonymous";
            this.m_pacProvisionAnonymous.UseVisualStyleBackColor = true;
            // 
            // m_pacProvision
            // 
            resources.ApplyResources(this.m_pacProvision, "m_pacProvision");
            this.m_pacProvision.Name = "m_pacProvision";
            this.m_pacProvision.UseVisualStyleBackColor = true;
            this.m_pacProvision.CheckedChanged += new System.EventHandler(this.PacChanged);
            // 
            // m_pac
            // 
            resources.ApplyResources(this.m_pac, "m_pac");
            this.m_pac.Name = "m_pac";
            this.m_pac.UseVisualStyleBackColor = true;
            this.m_pac.CheckedChanged += new System.EventHandler(this.PacChanged);
            // 
            // m_eapFastLabel
            // 
            resources.ApplyResources(this.m_eapFastLabel, "m_eapFastLabel");
            this.m_eapFastLabel.Name = "m_eapFastLabel";
            // 
            // m_eapSim
            // 
            resources.ApplyResources(this.m_eapSim, "m_eapSim");
            this.m_eapSim.Name = "m_eapSim";
            this.m_eapSim.UseVisualStyleBackColor = true;
            this.m_eapSim.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
            // 
            // m_eapFast
            // 
            resources.ApplyResources(this.m_eapFast, "m_eapFast");
            this.m_eapFast.Name = "m_eapFast";
            this.m_eapFast.UseVisualStyleBackColor = true;
            this.m_eapFast.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
            // 
            // m_peap
            // 
            resources.ApplyResources(this.m_peap, "m_peap");
            this.m_peap.Name = "m_peap";
            this.m_peap.UseVisualStyleBackColor = true;
            this.m_peap.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
            // 
            // m_leap
            // 
            resources.ApplyResources(this.m_leap, "m_leap");
            this.m_leap.Name = "m_leap";
            this.m_leap.UseVisualStyleBackColor = true;
            this.m_leap.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
            // 
            // m_ttls
            // 
            resources.ApplyResources(this.m_ttls, "m_ttls");
            this.m_ttls.Name = "m_ttls";
            this.m_ttls.UseVisualStyleBackColor = true;
            this.m_ttls.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
            // 
            // m_tls
            // 
            resources.ApplyResources(this.m_tls, "m_tls");
            this.m_tls.Name = "m_tls";
            this.m_tls.UseVisualStyleBackColor = true;
            this.m_tls.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
            // 
            // m_eapTypesLabel
            // 
            resources.ApplyResources(this.m_eapTypesLabel, "m_eapTypesLabel");
            this.m_eapTypesLabel.Name = "m_eapTypesLabel";
            // 
            // m_proxyPage
            // 
            this.m_proxyPage.Controls.Add(this.m_proxyPanel);
            this.m_proxyPage.Controls.Add(this.m_proxy);
            this.m_proxyPage.Controls.Add(this.m_proxyLabel);
            resources.ApplyResources(this.m_proxyPage, "m_proxyPage");
            this.m_proxyPage.Name = "m_proxyPage";
            this.m_proxyPage.UseVisualStyleBackColor = true;
            // 
            // m_proxyPanel
            // 
            resources.ApplyResources(this.m_proxyPanel, "m_proxyPanel");
            this.m_proxyPanel.Controls.Add(this.m_proxyAutoPanel, 0, 1);
            this.m_proxyPanel.Controls.Add(this.m_proxyManualPanel, 0, 0);
            this.m_proxyPanel.Name = "m_proxyPanel";
            // 
            // m_proxyAutoPanel
            // 
            this.m_proxyAutoPanel.Controls.Add(this.m_proxyUrlLabel);
            this.m_proxyAutoPanel.Controls.Add(this.m_proxyUrl);
            resources.ApplyResources(this.m_proxyAutoPanel, "m_proxyAutoPanel");
            this.m_proxyAutoPanel.Name = "m_proxyAutoPanel";
            // 
            // m_proxyUrlLabel
            // 
            resources.ApplyResources(this.m_proxyUrlLabel, "m_proxyUrlLabel");
            this.m_proxyUrlLabel.Name = "m_proxyUrlLabel";
            // 
            // m_proxyUrl
            // 
            resources.ApplyResources(this.m_proxyUrl, "m_proxyUrl");
            this.m_proxyUrl.Name = "m_proxyUrl";
            // 
            // m_proxyManualPanel
            // 
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPort);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPassword);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPasswordLabel);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyUserName);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyUserNameLabel);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPortLabel);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyHost);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyHostLabel);
            resources.ApplyResources(this.m_proxyManualPanel, "m_proxyManualPanel");
            this.m_proxyManualPanel.Name = "m_proxyManualPanel";
            // 
            // m_proxyPort
            // 
            resources.ApplyResources(this.m_proxyPort, "m_proxyPort");
            this.m_proxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_proxyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_proxyPort.Name = "m_proxyPort";
            this.m_proxyPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // m_proxyPassword
            // 
            resources.ApplyResources(this.m_proxyPassword, "m_proxyPassword");
            this.m_proxyPassword.Name = "m_proxyPassword";
            // 
            // m_proxyPasswordLabel
            // 
            resources.ApplyResources(this.m_proxyPasswordLabel, "m_proxyPasswordLabel");
            this.m_proxyPasswordLabel.Name = "m_proxyPasswordLabel";
            // 
            // m_proxyUserName
            // 
            resources.ApplyResources(this.m_proxyUserName, "m_proxyUserName");
            this.m_proxyUserName.Name = "m_proxyUserName";
            // 
            // m_proxyUserNameLabel
            // 
            resources.ApplyResources(this.m_proxyUserNameLabel, "m_proxyUserNameLabel");
            this.m_proxyUserNameLabel.Name = "m_proxyUserNameLabel";
            // 
            // m_proxyPortLabel
            // 
            resources.ApplyResources(this.m_proxyPortLabel, "m_proxyPortLabel");
            this.m_proxyPortLabel.Name = "m_proxyPortLabel";
            // 
            // m_proxyHost
            // 
            resources.ApplyResources(this.m_proxyHost, "m_proxyHost");
            this.m_proxyHost.Name = "m_proxyHost";
            // 
            // m_proxyHostLabel
            // 
            resources.ApplyResources(this.m_proxyHostLabel, "m_proxyHostLabel");
            this.m_proxyHostLabel.Name = "m_proxyHostLabel";
            // 
            // m_proxy
            // 
            this.m_proxy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_proxy.FormattingEnabled = true;
            this.m_proxy.Items.AddRange(new object[] {
            resources.GetString("m_proxy.Items"),
            resources.GetString("m_proxy.Items1"),
            resources.GetString("m_proxy.Items2")});
            resources.ApplyResources(this.m_proxy, "m_proxy");
            this.m_proxy.Name = "m_proxy";
            this.m_proxy.SelectedIndexChanged += new System.EventHandler(this.ProxyChanged);
            // 
            // m_proxyLabel
            // 
            resources.ApplyResources(this.m_proxyLabel, "m_proxyLabel");
            this.m_proxyLabel.Name = "m_proxyLabel";
            // 
            // m_hotspotPage
            // 
            this.m_hotspotPage.Controls.Add(this.m_priority);
            this.m_hotspotPage.Controls.Add(this.m_roamingStrings);
            this.m_hotspotPage.Controls.Add(this.m_mccAndMncChange);
            this.m_hotspotPage.Controls.Add(this.m_realmNameChange);
            this.m_hotspotPage.Controls.Add(this.m_displayedOperatorName);
            this.m_hotspotPage.Controls.Add(this.m_mccAndMncLabel);
            this.m_hotspotPage.Controls.Add(this.m_roamingChange);
            this.m_hotspotPage.Controls.Add(this.m_realmNameLabel);
            this.m_hotspotPage.Controls.Add(this.m_mccAndMncStrings);
            this.m_hotspotPage.Controls.Add(this.m_operatorNameLabel);
            this.m_hotspotPage.Controls.Add(this.m_realmNameStrings);
            this.m_hotspotPage.Controls.Add(this.m_roamingLabel);
            this.m_hotspotPage.Controls.Add(this.m_priorityLabel);
            this.m_hotspotPage.Controls.Add(this.m_isRoamingEnabled);
            this.m_hotspotPage.Controls.Add(this.m_hessidLabel);
            this.m_hotspotPage.Controls.Add(this.m_hessid);
            this.m_hotspotPage.Controls.Add(this.m_domainNameLabel);
            this.m_hotspotPage.Controls.Add(this.m_domainName);
            this.m_hotspotPage.Controls.Add(this.m_isHotSpot);
            resources.ApplyResources(this.m_hotspotPage, "m_hotspotPage");
            this.m_hotspotPage.Name = "m_hotspotPage";
            this.m_hotspotPage.UseVisualStyleBackColor = true;
            // 
            // m_priority
            // 
            resources.ApplyResources(this.m_priority, "m_priority");
            this.m_priority.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.m_priority.Name = "m_priority";
            // 
            // m_roamingStrings
            // 
            resources.ApplyResources(this.m_roamingStrings, "m_roamingStrings");
            this.m_roamingStrings.Name = "m_roamingStrings";
            this.m_roamingStrings.ReadOnly = true;
            // 
            // m_mccAndMncChange
            // 
            resources.ApplyResources(this.m_mccAndMncChange, "m_mccAndMncChange");
            this.m_mccAndMncChange.Name = "m_mccAndMncChange";
            this.m_mccAndMncChange.UseVisualStyleBackColor = true;
            this.m_mccAndMncChange.Click += new System.EventHandler(this.m_mccAndMncChange_Click);
            // 
            // m_realmNameChange
            // 
            resources.ApplyResources(this.m_realmNameChange, "m_realmNameChange");
            this.m_realmNameChange.Name = "m_realmNameChange";
            this.m_realmNameChange.UseVisualStyleBackColor = true;
            this.m_realmNameChange.Click += new System.EventHandler(this.m_realmNameChange_Click);
            // 
            // m_displayedOperatorName
            // 
            resources.ApplyResources(this.m_displayedOperatorName, "m_displayedOperatorName");
            this.m_displayedOperatorName.Name = "m_displayedOperatorName";
            // 
            // m_mccAndMncLabel
            // 
            resources.ApplyResources(this.m_mccAndMncLabel, "m_mccAndMncLabel");
            this.m_mccAndMncLabel.Name = "m_mccAndMncLabel";
            // 
            // m_roamingChange
            // 
            resources.ApplyResources(this.m_roamingChange, "m_roamingChange");
            this.m_roamingChange.Name = "m_roamingChange";
            this.m_roamingChange.UseVisualStyleBackColor = true;
            this.m_roamingChange.Click += new System.EventHandler(this.m_roamingChange_Click);
            // 
            // m_realmNameLabel
            // 
            resources.ApplyResources(this.m_realmNameLabel, "m_realmNameLabel");
            this.m_realmNameLabel.Name = "m_realmNameLabel";
            // 
            // m_mccAndMncStrings
            // 
            resources.ApplyResources(this.m_mccAndMncStrings, "m_mccAndMncStrings");
            this.m_mccAndMncStrings.Name = "m_mccAndMncStrings";
            this.m_mccAndMncStrings.ReadOnly = true;
            // 
            // m_operatorNameLabel
            // 
            resources.ApplyResources(this.m_operatorNameLabel, "m_operatorNameLabel");
            this.m_operatorNameLabel.Name = "m_operatorNameLabel";
            // 
            // m_realmNameStrings
            // 
            resources.ApplyResources(this.m_realmNameStrings, "m_realmNameStrings");
            this.m_realmNameStrings.Name = "m_realmNameStrings";
            this.m_realmNameStrings.ReadOnly = true;
            // 
            // m_roamingLabel
            // 
            resources.ApplyResources(this.m_roamingLabel, "m_roamingLabel");
            this.m_roamingLabel.Name = "m_roamingLabel";
            // 
            // m_priorityLabel
            // 
            resources.ApplyResources(this.m_priorityLabel, "m_priorityLabel");
            this.m_priorityLabel.Name = "m_priorityLabel";
            // 
            // m_isRoamingEnabled
            // 
            resources.ApplyResources(this.m_isRoamingEnabled, "m_isRoamingEnabled");
            this.m_isRoamingEnabled.Name = "m_isRoamingEnabled";
            this.m_isRoamingEnabled.UseVisualStyleBackColor = true;
            // 
            // m_hessidLabel
            // 
            resources.ApplyResources(this.m_hessidLabel, "m_hessidLabel");
            this.m_hessidLabel.Name = "m_hessidLabel";
            // 
            // m_hessid
            // 
            resources.ApplyResources(this.m_hessid, "m_hessid");
            this.m_hessid.Name = "m_hessid";
            // 
            // m_domainNameLabel
            // 
            resources.ApplyResources(this.m_domainNameLabel, "m_domainNameLabel");
            this.m_domainNameLabel.Name = "m_domainNameLabel";
            // 
            // m_domainName
            // 
            resources.ApplyResources(this.m_domainName, "m_domainName");
            this.m_domainName.Name = "m_domainName";
            // 
            // m_isHotSpot
            // 
            resources.ApplyResources(this.m_isHotSpot, "m_isHotSpot");
            this.m_isHotSpot.Name = "m_isHotSpot";
            this.m_isHotSpot.UseVisualStyleBackColor = true;
            // 
            // WifiProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Name = "WifiProfileDialog";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.m_tabControl.ResumeLayout(false);
            this.m_generalPage.ResumeLayout(false);
            this.m_generalPage.PerformLayout();
            this.m_devicePanel.ResumeLayout(false);
            this.m_devicePanel.PerformLayout();
            this.m_protocolPage.ResumeLayout(false);
            this.m_protocolPage.PerformLayout();
            this.m_proxyPage.ResumeLayout(false);
            this.m_proxyPage.PerformLayout();
            this.m_proxyPanel.ResumeLayout(false);
            this.m_proxyAutoPanel.ResumeLayout(false);
            this.m_proxyAutoPanel.PerformLayout();
            this.m_proxyManualPanel.ResumeLayout(false);
            this.m_proxyManualPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_proxyPort)).EndInit();
            this.m_hotspotPage.ResumeLayout(false);
            this.m_hotspotPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_priority)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_generalPage;
        private System.Windows.Forms.TabPage m_protocolPage;
        private System.Windows.Forms.TabPage m_proxyPage;
        private System.Windows.Forms.TableLayoutPanel m_proxyPanel;
        private System.Windows.Forms.Panel m_proxyAutoPanel;
        private System.Windows.Forms.Label m_proxyUrlLabel;
        private System.Windows.Forms.TextBox m_proxyUrl;
        private System.Windows.Forms.Panel m_proxyManualPanel;
        private System.Windows.Forms.TextBox m_proxyPassword;
        private System.Windows.Forms.Label m_proxyPasswordLabel;
        private System.Windows.Forms.TextBox m_proxyUserName;
        private System.Windows.Forms.Label m_proxyUserNameLabel;
        private System.Windows.Forms.Label m_proxyPortLabel;
        private System.Windows.Forms.TextBox m_proxyHost;
        private System.Windows.Forms.Label m_proxyHostLabel;
        /// <summary>
        /// Item order matches PROXY_SELECIONS: none, manual, automatic.
        /// </summary>
        private System.Windows.Forms.ComboBox m_proxy;
        private System.Windows.Forms.Label m_proxyLabel;
        private System.Windows.Forms.TextBox m_ssid;
        private System.Windows.Forms.Label m_ssidLabel;
        private System.Windows.Forms.CheckBox m_hiddenNetwork;
        private System.Windows.Forms.CheckBox m_autoJoin;
        private System.Windows.Forms.Label m_securityLabel;
        /// <summary>
        /// Its designer items are replaced by UpdateSecuritySelections, and which list is installed
        /// depends on the device type.
        /// </summary>
        private System.Windows.Forms.ComboBox m_security;
        private System.Windows.Forms.TextBox m_password;
        private System.Windows.Forms.Label m_passwordLabel;
        private System.Windows.Forms.Label m_eapTypesLabel;
        private System.Windows.Forms.CheckBox m_eapSim;
        private System.Windows.Forms.CheckBox m_eapFast;
        private System.Windows.Forms.CheckBox m_peap;
        private System.Windows.Forms.CheckBox m_leap;
        private System.Windows.Forms.CheckBox m_ttls;
        private System.Windows.Forms.CheckBox m_tls;
        private System.Windows.Forms.Label m_eapFastLabel;
        private System.Windows.Forms.CheckBox m_pac;
        private System.Windows.Forms.CheckBox m_pacProvisionAnonymous;
        private System.Windows.Forms.CheckBox m_pacProvision;
        /// <summary>
        /// Item order matches INNER_IDENTITY_SELECTIONS, so index 3 is the default MSCHAPv2.
        /// </summary>
        private System.Windows.Forms.ComboBox m_innerIdentity;
        private System.Windows.Forms.Label m_innerIdentityLabel;
        private System.Windows.Forms.TextBox m_outerIdentity;
        private System.Windows.Forms.Label m_outerIdentityLabel;
        private System.Windows.Forms.RadioButton m_deviceTypeAll;
        private System.Windows.Forms.RadioButton m_deviceTypeiOS;
        private System.Windows.Forms.Label m_deviceTypeLabel;
        private System.Windows.Forms.Panel m_devicePanel;
        private System.Windows.Forms.RadioButton m_deviceTypeAndroid;
        private System.Windows.Forms.RadioButton m_deviceTypeOSX;
        private System.Windows.Forms.CheckBox m_loginWindowConfiguration;
        private System.Windows.Forms.Label m_autoenrollCertLabel;
        private System.Windows.Forms.RadioButton m_certTypeComputer;
        private System.Windows.Forms.RadioButton m_certTypeUser;
        /// <summary>
        /// Detached from m_tabControl in the constructor; its child controls are still enabled or
        /// disabled by DeviceTypeChanged.
        /// </summary>
        private System.Windows.Forms.TabPage m_hotspotPage;
        private System.Windows.Forms.Label m_hessidLabel;
        private System.Windows.Forms.TextBox m_hessid;
        private System.Windows.Forms.Label m_domainNameLabel;
        private System.Windows.Forms.TextBox m_domainName;
        private System.Windows.Forms.CheckBox m_isHotSpot;
        private System.Windows.Forms.Label m_priorityLabel;
        private System.Windows.Forms.CheckBox m_isRoamingEnabled;
        private System.Windows.Forms.TextBox m_roamingStrings;
        private System.Windows.Forms.TextBox m_mccAndMncStrings;
        private System.Windows.Forms.TextBox m_realmNameStrings;
        private System.Windows.Forms.TextBox m_displayedOperatorName;
        private System.Windows.Forms.Label m_operatorNameLabel;
        private System.Windows.Forms.CheckBox m_TLSCertificateIsRequire;
        private System.Windows.Forms.CheckBox m_TLSALlowTrustExceptions;
        private System.Windows.Forms.TextBox m_TLSServerStrings;
        private System.Windows.Forms.Label m_TLSServerLabel;
        private System.Windows.Forms.Label m_realmNameLabel;
        private System.Windows.Forms.Label m_mccAndMncLabel;
        private System.Windows.Forms.Label m_roamingLabel;
        private System.Windows.Forms.Button m_TLSServerChange;
        private System.Windows.Forms.Button m_mccAndMncChange;
        private System.Windows.Forms.Button m_realmNameChange;
        private System.Windows.Forms.Button m_roamingChange;
        private System.Windows.Forms.TextBox m_userName;
        private System.Windows.Forms.Label m_userNameLabel;
        /// <summary>
        /// Registered with default 80 and bounded 1 to 65535 in InitializeComponent; ValidateData
        /// checks its Text for emptiness when the proxy is manual.
        /// </summary>
        private EnhancedNumericUpDown m_proxyPort;
        private EnhancedNumericUpDown m_priority;
    }
}
