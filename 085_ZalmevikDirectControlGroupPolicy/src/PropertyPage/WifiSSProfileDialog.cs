/*
 * A Windows Forms dialog that edits one Wi-Fi profile in a list. The profile holds the SSID, the
 * security type, a password or four WEP keys, EAP settings and fixed IP address settings. The
 * constructor binds each control to a key of an encoded value through the base class's Register
 * and RegisterEncrypted. ParseEncodedValue clears the controls, picks which security list
 * m_security shows, and then lets the base class fill the controls. SecurityTypeChanged and
 * EapTypeChanged enable, hide or clear controls as the selection changes. ValidateData checks the
 * visible fields, and ValidateEncryptedData checks the secret values. Every method reads
 * m_security's index the same way: 0 None, 1 WEP, 2 WPA, above 2 enterprise.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class WifiSSProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Keys under which each setting is stored in the encoded value, paired with a control in
        /// the constructor.
        /// </summary>
        private const string VALUE_SSID = "SSID_STR";
        private const string VALUE_HIDDEN_NETWORK = "HIDDEN_NETWORK";
        private const string VALUE_ENCRYPTION = "EncryptionType";
        private const string VALUE_PASSWORD = "Password";
        private const string VALUE_WEP_DEFAULT_KEY_1 = "WEPDefaultKey1";
        private const string VALUE_WEP_DEFAULT_KEY_2 = "WEPDefaultKey2";
        private const string VALUE_WEP_DEFAULT_KEY_3 = "WEPDefaultKey3";
        private const string VALUE_WEP_DEFAULT_KEY_4 = "WEPDefaultKey4";

        private const string VALUE_WEP_KEY_1 = "WEPKey1";
        private const string VALUE_WEP_KEY_2 = "WEPKey2";
        private const string VALUE_WEP_KEY_3 = "WEPKey3";
        private const string VALUE_WEP_KEY_4 = "WEPKey4";

        /// <summary>
        /// Stored values, matched by index to TYPEALL_ENCRYPTION_DISPLAY; for example, index 2
        /// shows "WPA/WPA2" and stores "WPA".
        /// </summary>
        private static readonly string[] TYPEALL_ENCRYPTION_SELECTIONS= new string[]
        {
            "None", "WEP", "WPA", "WEPEnterprise", "WPAEnterprise"
        };
        private static readonly object[] TYPEALL_ENCRYPTION_DISPLAY = new object[]
        {
            "None", "WEP", "WPA/WPA2", "WEP Enterprise", "WPA/WPA2 Enterprise",
        };

        /// <summary>
        /// The iOS list inserts "Any" at index 3, which moves the enterprise entries to 4 and 5 and
        /// adds "AnyEnterprise" at 6. Because CheckIsEnterprise treats every index above 2 as
        /// enterprise, index 3 counts as enterprise under this list.
        /// </summary>
        private static readonly string[] IOS_ENCRYPTION_SELECTIONS = new string[]
        {
            "None", "WEP", "WPA", "Any", "WEPEnterprise", "WPAEnterprise", "AnyEnterprise"
        };
        private static readonly object[] IOS_ENCRYPTION_DISPLAY = new object[]
        {
            "None", "WEP", "WPA/WPA2", "Any (Personal)",  "WEP Enterprise", "WPA/WPA2 Enterprise", "Any (Enterprise)"
        };

        private static readonly string[] ANDROID_ENCRYPTION_SELECTIONS = new string[]
        {
            "None", "WEP", "WPA", "WEPEnterprise", "WPAEnterprise"
        };
        private static readonly object[] ANDROID_ENCRYPTION_DISPLAY = new object[]
        {
            "None", "WEP", "WPA/WPA2", "WEP Enterprise", "WPA/WPA2 Enterprise"
        };

        /// <summary>
        /// True only when the encoded value has no DeviceType and its encryption is Any or
        /// AnyEnterprise; ParseEncodedValue then shows the iOS list instead of the common one.
        /// </summary>
        private bool m_isUsingAnyForAllDevices = false;

        // EAPTypes
        private const string VALUE_TLS = "AcceptEAPTypesTLS";
        private const string VALUE_EAP_FAST = "AcceptEAPTypesEAPFAST";
        private const string VALUE_TTLS = "AcceptEAPTypesTTLS";
        private const string VALUE_PEAP = "AcceptEAPTypesPEAP";
        private const string VALUE_INNER_IDENTITY = "TTLSInnerAuthentication";
        private const string VALUE_OUTER_IDENTITY = "OuterIdentity";
        private const string VALUE_EAP_PASSWORD = "EAPPassword";

        /// <summary>
        /// Index 3, DEFAULT_INNER_IDENTITY, selects "MSCHAPv2".
        /// </summary>
        private static readonly string[] INNER_IDENTITY_SELECTIONS = new string[]
        {
            "None", "PAP", "MSCHAP" ,"MSCHAPv2" , "GTC"
        };

        private static readonly string[] PROXY_SELECIONS = new string[] { "none", "manual", "automatic" };
        private static readonly string[] DEVICE_TYPE_SELECTION = new string[] { "", "A", "I" };
        private const string VALUE_DEVICE_TYPE = "DeviceType";
        // default value of staff
        private const int DEFAULT_INNER_IDENTITY = 3;
        /// <summary>
        /// Index of "WPA" in the common list, and also the boundary used by CheckIsEnterprise and
        /// CheckIsNotEnterprise: indices 1 and 2 are personal, anything higher is enterprise.
        /// </summary>
        private const int DEFAULT_SECURITY_ALL = 2;

        private const int DEFAULT_SECURITY_ANDROID = 2;

        /// <summary>
        /// Index of "Any" in the iOS list, selected when the "Any" case is detected.
        /// </summary>
        private const int DEFAULT_SECURITY_IOS = 3;

        private const string VALUE_USER_NAME = "UserName";

        // DHCP
        private const string VALUE_DHCP = "Dhcp";
        private const string VALUE_DHCP_IP = "DhcpIp";
        private const string VALUE_DHCP_SUBNET = "DhcpSubnet";
        private const string VALUE_DHCP_GATEWAY = "DhcpGateway";
        private const string VALUE_DHCP_PRIMARY_DNS= "DhcpPrimaryDns";
        private const string VALUE_DHCP_SECONDARY_DNS = "DhcpSecondaryDns";

        /// <summary>
        /// The stored-value array behind m_security's current items. It is replaced only by
        /// UpdateSecuritySelections and read by GetSecurityTypeValue, so a list must be set before
        /// the security value is read, as ParseEncodedValue does.
        /// </summary>
        string[] m_securityValues;

        #region Constructor

        /// <summary>
        /// Registration order follows the encoded keys. Each call links a key, a control and a
        /// default value for the base class to load and save.
        /// </summary>
        public WifiSSProfileDialog()
        {
            InitializeComponent();

            // Column registration
            //
            RegisterColumn(Properties.Resources.POLICY_WIFI_COLUMN_SSID, m_ssid);
            // Only SSID and security appear as list columns for this profile.
            RegisterColumn(Properties.Resources.POLICY_WIFI_COLUMN_SECURITY, m_security);

            // Formatting strings
            //
            Register(VALUE_SSID, m_ssid, "");
            // The security value is stored through GetSecurityTypeValue, which turns the selected
            // index into a string from m_securityValues; the default index is 2 (WPA).
            Register(VALUE_ENCRYPTION, GetSecurityTypeValue, m_security, DEFAULT_SECURITY_ALL);
            // The password and the WEP keys go through RegisterEncrypted; ValidateEncryptedData
            // later looks them up by these same keys.
            RegisterEncrypted(VALUE_PASSWORD, m_password, string.Empty);
            Register(VALUE_HIDDEN_NETWORK, m_hiddenNetwork, CheckState.Unchecked);

            // Key 1 is the default WEP key unless the value says otherwise, matching the reset in
            // ParseEncodedValue.
            Register(VALUE_WEP_DEFAULT_KEY_1, m_WEPdefault1, true);
            Register(VALUE_WEP_DEFAULT_KEY_2, m_WEPdefault2, false);
            Register(VALUE_WEP_DEFAULT_KEY_3, m_WEPdefault3, false);
            Register(VALUE_WEP_DEFAULT_KEY_4, m_WEPdefault4, false);

            RegisterEncrypted(VALUE_WEP_KEY_1, m_generalWEPKey1, string.Empty);
            RegisterEncrypted(VALUE_WEP_KEY_2, m_generalWEPKey2, string.Empty);
            RegisterEncrypted(VALUE_WEP_KEY_3, m_generalWEPKey3, string.Empty);
            RegisterEncrypted(VALUE_WEP_KEY_4, m_generalWEPKey4, string.Empty);

            // EAPTypes
            Register(VALUE_TLS, m_tls, CheckState.Unchecked);
            Register(VALUE_TTLS, m_ttls, CheckState.Unchecked);
            Register(VALUE_PEAP, m_peap, CheckState.Unchecked);
            // The inner identity is stored as a string from INNER_IDENTITY_SELECTIONS, chosen by
            // the combo index.
            Register(VALUE_INNER_IDENTITY, INNER_IDENTITY_SELECTIONS,  m_innerIdentity, DEFAULT_INNER_IDENTITY);
            Register(VALUE_OUTER_IDENTITY, m_outerIdentity, string.Empty);
            RegisterEncrypted(VALUE_EAP_PASSWORD, m_eapPassword, string.Empty);

            // user name
            Register(VALUE_USER_NAME, m_username, "%{samAccountName}");

            //DHCP
            Register(VALUE_DHCP, m_dhcp, CheckState.Unchecked);
            Register(VALUE_DHCP_IP, m_defaultIP, string.Empty);
            Register(VALUE_DHCP_SUBNET, m_subnetMask, string.Empty);
            Register(VALUE_DHCP_GATEWAY, m_defaultGateway, string.Empty);
            Register(VALUE_DHCP_PRIMARY_DNS, m_primaryDNS, string.Empty);
            Register(VALUE_DHCP_SECONDARY_DNS, m_secondaryDNS, string.Empty);
        }
        #endregion

        #region Input handling

        protected override void ParseEncodedValue(string encodedValue)
        {
            // Reset the state
            m_ssid.Text = string.Empty;
            m_hiddenNetwork.CheckState = CheckState.Unchecked;
            m_password.Text = string.Empty;

            m_WEPdefault1.Checked = true;
            m_WEPdefault2.Checked = false;
            m_WEPdefault3.Checked = false;
            m_WEPdefault4.Checked = false;

            m_generalWEPKey1.Text = string.Empty;
            m_generalWEPKey2.Text = string.Empty;
            m_generalWEPKey3.Text = string.Empty;
            m_generalWEPKey4.Text = string.Empty;

            m_tls.CheckState = CheckState.Unchecked;
            m_ttls.CheckState = CheckState.Unchecked;
            m_peap.CheckState = CheckState.Unchecked;

            m_innerIdentity.SelectedIndex = DEFAULT_INNER_IDENTITY;
            m_outerIdentity.Text = string.Empty;

            m_dhcp.CheckState = CheckState.Checked;
            m_defaultIP.Text = string.Empty;
            m_defaultGateway.Text = string.Empty;
            m_primaryDNS.Text = string.Empty;
            m_secondaryDNS.Text = string.Empty;

            // Missing keys give an empty string, so an absent DeviceType counts as "no device
            // type".
            var deviceType = GetKeyValue(encodedValue, VALUE_DEVICE_TYPE, "");
            var securityType = GetKeyValue(encodedValue, VALUE_ENCRYPTION, "");
            var isAny = securityType.Equals("Any", StringComparison.OrdinalIgnoreCase)
                || securityType.Equals("AnyEnterprise", StringComparison.OrdinalIgnoreCase);
            // Both sides are plain bools, so the non-short-circuit & gives the same result as &&.
            m_isUsingAnyForAllDevices = string.IsNullOrEmpty(deviceType) & isAny;
            if (m_isUsingAnyForAllDevices)
            {
                // The security list must be chosen before base.ParseEncodedValue so the stored
                // security value is resolved against the list that will be shown.
                UpdateSecuritySelections(IOS_ENCRYPTION_SELECTIONS, IOS_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_IOS);
                m_security.SelectedIndex = DEFAULT_SECURITY_IOS;
            }
            else
            {
                UpdateSecuritySelections(TYPEALL_ENCRYPTION_SELECTIONS, TYPEALL_ENCRYPTION_DISPLAY, DEFAULT_SECURITY_ALL);
                m_security.SelectedIndex = DEFAULT_SECURITY_ALL;
            }

            
            // The base class now overwrites the reset values above with whatever the encoded value
            // holds.
            base.ParseEncodedValue(encodedValue);

            // Each edit opens on the first tab.
            m_tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Checks run in a fixed order. The first failure focuses the bad control, shows a message
        /// and returns false, so only one error is shown at a time.
        /// </summary>
        protected override bool ValidateData()
        {
            if (m_ssid.Text.Length == 0 )
            {
                Focus(m_ssid);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SSID_EMPTY);
                return false;
            }
            // Applies only to WPA (index 2) while the password box is enabled; SecurityTypeChanged
            // enables it only at index 2.
            if (m_security.SelectedIndex == 2 && m_password.Enabled && !Validation.VerifyWPA2Password(m_password.Text))
            {
                Focus(m_password);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH);
                return false;
            }
            // An enterprise type needs at least one of TLS, TTLS or PEAP checked.
            if (CheckIsEnterprise() && (!m_tls.Checked && !m_ttls.Checked && !m_peap.Checked))
            {
                Focus(m_tls);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_EAP_TYPE);
                return false;
            }

            // check if password is empty for personal security types
            if ((CheckIsNotEnterprise()) && m_password.Enabled && m_password.Text.Length == 0)
            {
                Focus(m_password);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_PASSWORD_EMPTY);
                return false;
            }

            // check SSID duplication
            if (GetListItems().Any(i => i != ListItem && string.Equals(i.Text, m_ssid.Text, StringComparison.CurrentCulture)))
            {
                // Reached when some other list item, not the one being edited, has the same Text.
                // The comparison is case-sensitive under the current culture, so "Office" and
                // "office" are both allowed.
                Focus(m_ssid);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SSID_DUPLICATE);
                return false;
            }
            // DHCP page
            if (m_dhcp.Checked && m_defaultIP.TextLength == 0)
            {
                // While the checkbox is checked, the IP address and subnet mask are required and
                // must pass IsValidIpAddress.
                Focus(m_defaultIP);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_DHCP_IP);
                return false;
            }

            if (m_dhcp.Checked && !Validator.IsValidIpAddress(m_defaultIP.Text))
            {
                Focus(m_defaultIP);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_DHCP_IP_INVALID);
                return false;
            }

            if (m_dhcp.Checked && m_subnetMask.TextLength == 0)
            {
                Focus(m_subnetMask);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SUBNET_MASK);
                return false;
            }

            if (m_dhcp.Checked && !Validator.IsValidIpAddress(m_subnetMask.Text))
            {
                Focus(m_subnetMask);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_DHCP_SUBNET_MASK_INVALID);
                return false;
            }

            // The gateway and both DNS fields are optional; they are validated only when not
            // empty.
            if (m_dhcp.Checked && m_defaultGateway.TextLength != 0 && !Validator.IsValidIpAddress(m_defaultGateway.Text))
            {
                Focus(m_defaultGateway);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_DHCP_DEFAULT_GATEWAY_INVALID);
                return false;
            }

            if (m_dhcp.Checked && m_primaryDNS.TextLength != 0 && !Validator.IsValidIpAddress(m_primaryDNS.Text))
            {
                Focus(m_primaryDNS);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_DHCP_PRIMARY_DNS_INVALID);
                return false;
            }

            if (m_dhcp.Checked && m_secondaryDNS.TextLength != 0 && !Validator.IsValidIpAddress(m_secondaryDNS.Text))
            {
                Focus(m_secondaryDNS);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_DHCP_SENCODARY_DNS_INVALID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every check tests the security index before touching data.Value, so the lazy dictionary
        /// is built only for WEP (1) or WPA (2). The order of checks is: short WEP keys, WPA
        /// password, long WEP keys, then forbidden characters.
        /// </summary>
        protected override bool ValidateEncryptedData(Lazy<Dictionary<string, string>> data)
        {
            // A WEP key shorter than 5 characters fails if it is the chosen default key, even when
            // empty, or if it is non-empty. For example, an empty key 1 with default 1 selected
            // fails, an empty key 2 that is not the default passes, and "abc" fails wherever it
            // is.
            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_1].Length < 5)
            {
                if (m_WEPdefault1.Checked || data.Value[VALUE_WEP_KEY_1].Length != 0)
                {
                    Focus(m_generalWEPKey1);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT);
                    return false;
                }
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_2].Length < 5)
            {
                if (m_WEPdefault2.Checked || data.Value[VALUE_WEP_KEY_2].Length != 0)
                {
                    Focus(m_generalWEPKey2);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT);
                    return false;
                }
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_3].Length < 5)
            {
                if (m_WEPdefault3.Checked || data.Value[VALUE_WEP_KEY_3].Length != 0)
                {
                    Focus(m_generalWEPKey3);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT);
                    return false;
                }
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_4].Length < 5)
            {
                if (m_WEPdefault4.Checked || data.Value[VALUE_WEP_KEY_4].Length != 0)
                {
                    Focus(m_generalWEPKey4);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT);
                    return false;
                }
            }
            // Unlike the other checks, this one shows its message without moving focus.
            if (m_security.SelectedIndex == 2 && !Validation.VerifyWPA2Password(data.Value[VALUE_PASSWORD]))
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH);
                return false;
            }

            // WEP keys longer than 64 characters are rejected; exactly 64 is allowed.
            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_1].Length > 64)
            {
                Focus(m_generalWEPKey1);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH);
                return false;
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_2].Length > 64)
            {
                Focus(m_generalWEPKey2);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH);
                return false;
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_3].Length > 64)
            {
                Focus(m_generalWEPKey3);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH);
                return false;
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_4].Length > 64)
            {
                Focus(m_generalWEPKey4);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH);
                return false;
            }

            // A colon or comma in the WPA password is rejected; "pa:ss" gives IndexOfAny 2, which
            // fails the check.
            if (m_security.SelectedIndex == 2 && data.Value[VALUE_PASSWORD].IndexOfAny(new char[]{ ':', ',' }) >=0 )
            {
                Focus(m_password);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER);
                return false;
            }

            // The same colon and comma rule applies to each WEP key, checked in key order.
            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_1].IndexOfAny(new char[] { ':', ',' }) >= 0)
            {
                Focus(m_generalWEPKey1);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER);
                return false;
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_2].IndexOfAny(new char[] { ':', ',' }) >= 0)
            {
                Focus(m_generalWEPKey2);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER);
                return false;
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_3].IndexOfAny(new char[] { ':', ',' }) >= 0)
            {
                Focus(m_generalWEPKey3);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER);
                return false;
            }

            if (m_security.SelectedIndex == 1 && data.Value[VALUE_WEP_KEY_4].IndexOfAny(new char[] { ':', ',' }) >= 0)
            {
                Focus(m_generalWEPKey4);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER);
                return false;
            }

            return true;
        }
        #endregion

        #region Value Dictionaries
        /// <summary>
        /// Maps a combo index to its stored value. With the common list, index 2 gives "WPA" and
        /// index 5 or higher gives null.
        /// </summary>
        private string GetSecurityTypeValue(int index)
        {
            if (index >= m_securityValues.Length)
                return null;

            return m_securityValues[index];
        }
        #endregion

        /// <summary>
        /// True for WEP (1) and WPA (2); false for None (0) and any enterprise index.
        /// </summary>
        private bool CheckIsNotEnterprise()
        {
            int enterpriseIndex = DEFAULT_SECURITY_ALL;
            return m_security.SelectedIndex >= 1 && m_security.SelectedIndex <= enterpriseIndex;
        }

        /// <summary>
        /// True for every index above 2, whichever list is shown.
        /// </summary>
        private bool CheckIsEnterprise()
        {
            int enterpriseIndex = DEFAULT_SECURITY_ALL;
            return m_security.SelectedIndex > enterpriseIndex;
        }

        /// <summary>
        /// Replaces the items in m_security with another list. The reference check skips the work
        /// when the same array is already set.
        /// </summary>
        private void UpdateSecuritySelections(string[] values, object[] displayValues, int defaultValue)
        {
            if (m_securityValues == values)
                return;

            // The previous selection is kept by object reference. Identical string literals in the
            // display arrays are interned, so "WPA/WPA2" stays selected when switching between
            // lists. Items loaded from resources never match, so the default index is used
            // instead.
            object lastSelected = m_security.SelectedItem;

            m_security.Items.Clear();
            m_securityValues = values;
            m_security.Items.AddRange(displayValues);

            bool found = false;
            foreach (var itemValue in m_security.Items)
            {
                if (object.ReferenceEquals(itemValue, lastSelected))
                {
                    m_security.SelectedItem = itemValue;
                    found = true;
                    break;
                }
            }
            if (!found)
                m_security.SelectedIndex = defaultValue;
        }

        /// <summary>
        /// Runs on every change of the security selection. It also calls EapTypeChanged so the
        /// EAP-dependent fields follow the new type.
        /// </summary>
        private void SecurityTypeChanged(object sender, EventArgs e)
        {
            // Enabled logic
            var isEnterprise =CheckIsEnterprise();
            m_tls.Enabled = isEnterprise;
            m_ttls.Enabled = isEnterprise;
            m_peap.Enabled = isEnterprise;
            m_description.Enabled = isEnterprise;
            EapTypeChanged(sender, e);

            // This value is overwritten below; the assignment after the index-2 test is the one
            // that takes effect.
            m_password.Enabled = CheckIsNotEnterprise();

            var WEPKeyEnabled = false;
            if (m_security.SelectedIndex == 1)
            {
                WEPKeyEnabled = true;
            }
            m_WEPdefault1.Enabled = WEPKeyEnabled;
            m_WEPdefault2.Enabled = WEPKeyEnabled;
            m_WEPdefault3.Enabled = WEPKeyEnabled;
            m_WEPdefault4.Enabled = WEPKeyEnabled;

            m_generalWEPKey1.Enabled = WEPKeyEnabled;
            m_generalWEPKey2.Enabled = WEPKeyEnabled;
            m_generalWEPKey3.Enabled = WEPKeyEnabled;
            m_generalWEPKey4.Enabled = WEPKeyEnabled;

            // The WEP panel and the password panel are mutually exclusive: WEP (1) shows the keys,
            // and every other type shows the password panel.
            m_generalPasswordPanel.Visible = !WEPKeyEnabled;
            m_password.Enabled = !WEPKeyEnabled;

            m_generalWEPPanel.Visible = WEPKeyEnabled;
            // Final rule: the password is enabled only for WPA (2). Every other type clears it, so
            // a leftover password is not saved with, for example, None or WEP.
            if (m_security.SelectedIndex == 2)
            {
                m_password.Enabled = true;
            }
            else
            {
                m_password.Enabled = false;
                m_password.Text = string.Empty;
            }

            // user name
            m_username.Enabled = isEnterprise && (m_ttls.Checked || m_peap.Checked);
        }

        /// <summary>
        /// Handles changes to the TLS, TTLS and PEAP checkboxes and is also called from
        /// SecurityTypeChanged. Inner identity and EAP password need any EAP type; outer identity
        /// and user name need TTLS or PEAP.
        /// </summary>
        private void EapTypeChanged(object sender, EventArgs e)
        {
            // Enabled logic
            var isEnterprise = CheckIsEnterprise();
            m_innerIdentity.Enabled = isEnterprise && (m_ttls.Checked || m_peap.Checked || m_tls.Checked);
            m_outerIdentity.Enabled = isEnterprise && (m_ttls.Checked || m_peap.Checked);
            m_eapPassword.Enabled = isEnterprise && (m_ttls.Checked || m_peap.Checked || m_tls.Checked);

            m_username.Enabled = isEnterprise && (m_ttls.Checked || m_peap.Checked);

            // Reset to defaults if necessary
            //
            if (!m_innerIdentity.Enabled)
            {
                // A disabled inner identity loses its selection (-1). When it is enabled again, it
                // falls back to index 3, MSCHAPv2.
                m_innerIdentity.SelectedIndex = -1;
            }
            else if (m_innerIdentity.SelectedIndex < 0)
            {
                m_innerIdentity.SelectedIndex = DEFAULT_INNER_IDENTITY;
            }
            
            // The description label changes only when the TLS checkbox itself raised the event;
            // calls from SecurityTypeChanged pass m_security and leave it unchanged.
            if(sender == m_tls && m_tls.Checked)
            {
                m_description.Visible = true;
            }
            else if (sender == m_tls && m_tls.Checked == false)
            {
                m_description.Visible = false;
            }
        }

        /// <summary>
        /// Checking the box enables the five address fields, which ValidateData then requires or
        /// checks. Unchecking disables them and clears their text, so empty values are saved.
        /// </summary>
        private void m_dhcp_CheckedChanged(object sender, EventArgs e)
        {
            if (m_dhcp.Checked)
            {
                m_defaultIP.Enabled = true;
                m_subnetMask.Enabled = true;
                m_defaultGateway.Enabled= true;
                m_primaryDNS.Enabled = true;
                m_secondaryDNS.Enabled = true;
            }
            else
            {
                m_defaultIP.Enabled = false;
                m_subnetMask.Enabled = false;
                m_defaultGateway.Enabled = false;
                m_primaryDNS.Enabled = false;
                m_secondaryDNS.Enabled = false;

                m_defaultIP.Text = string.Empty;
                m_subnetMask.Text = string.Empty;
                m_defaultGateway.Text = string.Empty;
                m_primaryDNS.Text = string.Empty;
                m_secondaryDNS.Text = string.Empty;
            }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container, if any, before the base class disposes the form and its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three tabs: general, protocol and address settings. It also wires the handlers
        /// that keep control states in step. The resource-loaded items in m_security are replaced
        /// once UpdateSecuritySelections runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WifiSSProfileDialog));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_generalPage = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_generalPasswordPanel = new System.Windows.Forms.Panel();
            this.m_password = new System.Windows.Forms.TextBox();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_generalWEPPanel = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_WEPdefault3 = new System.Windows.Forms.RadioButton();
            this.m_WEPdefault4 = new System.Windows.Forms.RadioButton();
            this.m_WEPdefault2 = new System.Windows.Forms.RadioButton();
            this.m_WEPdefault1 = new System.Windows.Forms.RadioButton();
            this.m_generalWEPKey4 = new System.Windows.Forms.TextBox();
            this.m_generalWEPKey4Label = new System.Windows.Forms.Label();
            this.m_generalWEPKey3 = new System.Windows.Forms.TextBox();
            this.m_generalWEPKey3Label = new System.Windows.Forms.Label();
            this.m_generalWEPKey2 = new System.Windows.Forms.TextBox();
            this.m_generalWEPKey2Label = new System.Windows.Forms.Label();
            this.m_generalWEPKey1 = new System.Windows.Forms.TextBox();
            this.m_generalWEPKeyIDLabel = new System.Windows.Forms.Label();
            this.m_generalWEPKey1Label = new System.Windows.Forms.Label();
            this.m_security = new System.Windows.Forms.ComboBox();
            this.m_securityLabel = new System.Windows.Forms.Label();
            this.m_hiddenNetwork = new System.Windows.Forms.CheckBox();
            this.m_ssid = new System.Windows.Forms.TextBox();
            this.m_ssidLabel = new System.Windows.Forms.Label();
            this.m_protocolPage = new System.Windows.Forms.TabPage();
            this.m_description = new System.Windows.Forms.Label();
            this.m_eapPassword = new System.Windows.Forms.TextBox();
            this.m_eapPasswordLabel = new System.Windows.Forms.Label();
            this.m_outerIdentity = new System.Windows.Forms.TextBox();
            this.m_outerIdentityLabel = new System.Windows.Forms.Label();
            this.m_innerIdentity = new System.Windows.Forms.ComboBox();
            this.m_innerIdentityLabel = new System.Windows.Forms.Label();
            this.m_peap = new System.Windows.Forms.CheckBox();
            this.m_ttls = new System.Windows.Forms.CheckBox();
            this.m_tls = new System.Windows.Forms.CheckBox();
            this.m_eapTypesLabel = new System.Windows.Forms.Label();
            this.m_DHCPPage = new System.Windows.Forms.TabPage();
            this.m_dhcpPanel = new System.Windows.Forms.Panel();
            this.m_subnetMask = new System.Windows.Forms.TextBox();
            this.m_subnetMaskLabel = new System.Windows.Forms.Label();
            this.m_secondaryDNS = new System.Windows.Forms.TextBox();
            this.m_secondaryDNSLabel = new System.Windows.Forms.Label();
            this.m_primaryDNS = new System.Windows.Forms.TextBox();
            this.m_primaryDNSLabel = new System.Windows.Forms.Label();
            this.m_defaultGateway = new System.Windows.Forms.TextBox();
            this.m_defaultGatewayLabel = new System.Windows.Forms.Label();
            this.m_defaultIP = new System.Windows.Forms.TextBox();
            this.m_defaultIPLabel = new System.Windows.Forms.Label();
            this.m_dhcp = new System.Windows.Forms.CheckBox();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_usernameLabel = new System.Windows.Forms.Label();
            this.m_tabControl.SuspendLayout();
            this.m_generalPage.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.m_generalPasswordPanel.SuspendLayout();
            this.m_generalWEPPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.m_protocolPage.SuspendLayout();
            this.m_DHCPPage.SuspendLayout();
            this.m_dhcpPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Controls.Add(this.m_generalPage);
            this.m_tabControl.Controls.Add(this.m_protocolPage);
            this.m_tabControl.Controls.Add(this.m_DHCPPage);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.tableLayoutPanel1);
            this.m_generalPage.Controls.Add(this.m_security);
            this.m_generalPage.Controls.Add(this.m_securityLabel);
            this.m_generalPage.Controls.Add(this.m_hiddenNetwork);
            this.m_generalPage.Controls.Add(this.m_ssid);
            this.m_generalPage.Controls.Add(this.m_ssidLabel);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Name = "m_generalPage";
            this.m_generalPage.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_generalPasswordPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_generalWEPPanel, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_generalPasswordPanel
            // 
            this.m_generalPasswordPanel.Controls.Add(this.m_password);
            this.m_generalPasswordPanel.Controls.Add(this.m_passwordLabel);
            resources.ApplyResources(this.m_generalPasswordPanel, "m_generalPasswordPanel");
            this.m_generalPasswordPanel.Name = "m_generalPasswordPanel";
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
            // m_generalWEPPanel
            // 
            this.m_generalWEPPanel.Controls.Add(this.panel2);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey4);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey4Label);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey3);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey3Label);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey2);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey2Label);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey1);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKeyIDLabel);
            this.m_generalWEPPanel.Controls.Add(this.m_generalWEPKey1Label);
            resources.ApplyResources(this.m_generalWEPPanel, "m_generalWEPPanel");
            this.m_generalWEPPanel.Name = "m_generalWEPPanel";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.m_WEPdefault3);
            this.panel2.Controls.Add(this.m_WEPdefault4);
            this.panel2.Controls.Add(this.m_WEPdefault2);
            this.panel2.Controls.Add(this.m_WEPdefault1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // m_WEPdefault3
            // 
            resources.ApplyResources(this.m_WEPdefault3, "m_WEPdefault3");
            this.m_WEPdefault3.Name = "m_WEPdefault3";
            this.m_WEPdefault3.TabStop = true;
            this.m_WEPdefault3.UseVisualStyleBackColor = true;
            // 
            // m_WEPdefault4
            // 
            resources.ApplyResources(this.m_WEPdefault4, "m_WEPdefault4");
            this.m_WEPdefault4.Name = "m_WEPdefault4";
            this.m_WEPdefault4.TabStop = true;
            this.m_WEPdefault4.UseVisualStyleBackColor = true;
            // 
            // m_WEPdefault2
            // 
            resources.ApplyResources(this.m_WEPdefault2, "m_WEPdefault2");
            this.m_WEPdefault2.Name = "m_WEPdefault2";
            this.m_WEPdefault2.TabStop = true;
            this.m_WEPdefault2.UseVisualStyleBackColor = true;
            // 
            // m_WEPdefault1
            // 
            resources.ApplyResources(this.m_WEPdefault1, "m_WEPdefault1");
            this.m_WEPdefault1.Name = "m_WEPdefault1";
            this.m_WEPdefault1.TabStop = true;
            this.m_WEPdefault1.UseVisualStyleBackColor = true;
            // 
            // m_generalWEPKey4
            // 
            resources.ApplyResources(this.m_generalWEPKey4, "m_generalWEPKey4");
            this.m_generalWEPKey4.Name = "m_generalWEPKey4";
            // 
            // m_generalWEPKey4Label
            // 
            resources.ApplyResources(this.m_generalWEPKey4Label, "m_generalWEPKey4Label");
            this.m_generalWEPKey4Label.Name = "m_generalWEPKey4Label";
            // 
            // m_generalWEPKey3
            // 
            resources.ApplyResources(this.m_generalWEPKey3, "m_generalWEPKey3");
            this.m_generalWEPKey3.Name = "m_generalWEPKey3";
            // 
            // m_generalWEPKey3Label
            // 
            resources.ApplyResources(this.m_generalWEPKey3Label, "m_generalWEPKey3Label");
            this.m_generalWEPKey3Label.Name = "m_generalWEPKey3Label";
            // 
            // m_generalWEPKey2
            // 
            resources.ApplyResources(this.m_generalWEPKey2, "m_generalWEPKey2");
            this.m_generalWEPKey2.Name = "m_generalWEPKey2";
            // 
            // m_generalWEPKey2Label
            // 
            resources.ApplyResources(this.m_generalWEPKey2Label, "m_generalWEPKey2Label");
            this.m_generalWEPKey2Label.Name = "m_generalWEPKey2Label";
            // 
            // m_generalWEPKey1
            // 
            resources.ApplyResources(this.m_generalWEPKey1, "m_generalWEPKey1");
            this.m_generalWEPKey1.Name = "m_generalWEPKey1";
            // 
            // m_generalWEPKeyIDLabel
            // 
            resources.ApplyResources(this.m_generalWEPKeyIDLabel, "m_generalWEPKeyIDLabel");
            this.m_generalWEPKeyIDLabel.Name = "m_generalWEPKeyIDLabel";
            // 
            // m_generalWEPKey1Label
            // 
            resources.ApplyResources(this.m_generalWEPKey1Label, "m_generalWEPKey1Label");
            this.m_generalWEPKey1Label.Name = "m_generalWEPKey1Label";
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
            this.m_protocolPage.Controls.Add(this.m_username);
            this.m_protocolPage.Controls.Add(this.m_usernameLabel);
            this.m_protocolPage.Controls.Add(this.m_description);
            this.m_protocolPage.Controls.Add(this.m_eapPassword);
            this.m_protocolPage.Controls.Add(this.m_eapPasswordLabel);
            this.m_protocolPage.Controls.Add(this.m_outerIdentity);
            this.m_protocolPage.Controls.Add(this.m_outerIdentityLabel);
            this.m_protocolPage.Controls.Add(this.m_innerIdentity);
            this.m_protocolPage.Controls.Add(this.m_innerIdentityLabel);
            this.m_protocolPage.Controls.Add(this.m_peap);
            this.m_protocolPage.Controls.Add(this.m_ttls);
            this.m_protocolPage.Controls.Add(this.m_tls);
            this.m_protocolPage.Controls.Add(this.m_eapTypesLabel);
            resources.ApplyResources(this.m_protocolPage, "m_protocolPage");
            this.m_protocolPage.Name = "m_protocolPage";
            this.m_protocolPage.UseVisualStyleBackColor = true;
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // m_eapPassword
            // 
            resources.ApplyResources(this.m_eapPassword, "m_eapPassword");
            this.m_eapPassword.Name = "m_eapPassword";
            // 
            // m_eapPasswordLabel
            // 
            resources.ApplyResources(this.m_eapPasswordLabel, "m_eapPasswordLabel");
            this.m_eapPasswordLabel.Name = "m_eapPasswordLabel";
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
            resources.GetString("m_innerIdentity.Items3"),
            resources.GetString("m_innerIdentity.Items4")});
            resources.ApplyResources(this.m_innerIdentity, "m_innerIdentity");
            this.m_innerIdentity.Name = "m_innerIdentity";
            // 
            // m_innerIdentityLabel
            // 
            resources.ApplyResources(this.m_innerIdentityLabel, "m_innerIdentityLabel");
            this.m_innerIdentityLabel.Name = "m_innerIdentityLabel";
            // 
            // m_peap
            // 
            resources.ApplyResources(this.m_peap, "m_peap");
            this.m_peap.Name = "m_peap";
            this.m_peap.UseVisualStyleBackColor = true;
            this.m_peap.CheckedChanged += new System.EventHandler(this.EapTypeChanged);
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
            // m_DHCPPage
            // 
            this.m_DHCPPage.Controls.Add(this.m_dhcpPanel);
            this.m_DHCPPage.Controls.Add(this.m_dhcp);
            resources.ApplyResources(this.m_DHCPPage, "m_DHCPPage");
            this.m_DHCPPage.Name = "m_DHCPPage";
            this.m_DHCPPage.UseVisualStyleBackColor = true;
            // 
            // m_dhcpPanel
            // 
            this.m_dhcpPanel.Controls.Add(this.m_subnetMask);
            this.m_dhcpPanel.Controls.Add(this.m_subnetMaskLabel);
            this.m_dhcpPanel.Controls.Add(this.m_secondaryDNS);
            this.m_dhcpPanel.Controls.Add(this.m_secondaryDNSLabel);
            this.m_dhcpPanel.Controls.Add(this.m_primaryDNS);
            this.m_dhcpPanel.Controls.Add(this.m_primaryDNSLabel);
            this.m_dhcpPanel.Controls.Add(this.m_defaultGateway);
            this.m_dhcpPanel.Controls.Add(this.m_defaultGatewayLabel);
            this.m_dhcpPanel.Controls.Add(this.m_defaultIP);
            this.m_dhcpPanel.Controls.Add(this.m_defaultIPLabel);
            resources.ApplyResources(this.m_dhcpPanel, "m_dhcpPanel");
            this.m_dhcpPanel.Name = "m_dhcpPanel";
            // 
            // m_subnetMask
            // 
            resources.ApplyResources(this.m_subnetMask, "m_subnetMask");
            this.m_subnetMask.Name = "m_subnetMask";
            // 
            // m_subnetMaskLabel
            // 
            resources.ApplyResources(this.m_subnetMaskLabel, "m_subnetMaskLabel");
            this.m_subnetMaskLabel.Name = "m_subnetMaskLabel";
            // 
            // m_secondaryDNS
            // 
            resources.ApplyResources(this.m_secondaryDNS, "m_secondaryDNS");
            this.m_secondaryDNS.Name = "m_secondaryDNS";
            // 
            // m_secondaryDNSLabel
            // 
            resources.ApplyResources(this.m_secondaryDNSLabel, "m_secondaryDNSLabel");
            this.m_secondaryDNSLabel.Name = "m_secondaryDNSLabel";
            // 
            // m_primaryDNS
            // 
            resources.ApplyResources(this.m_primaryDNS, "m_primaryDNS");
            this.m_primaryDNS.Name = "m_primaryDNS";
            // 
            // m_primaryDNSLabel
            // 
            resources.ApplyResources(this.m_primaryDNSLabel, "m_primaryDNSLabel");
            this.m_primaryDNSLabel.Name = "m_primaryDNSLabel";
            // 
            // m_defaultGateway
            // 
            resources.ApplyResources(this.m_defaultGateway, "m_defaultGateway");
            this.m_defaultGateway.Name = "m_defaultGateway";
            // 
            // m_defaultGatewayLabel
            // 
            resources.ApplyResources(this.m_defaultGatewayLabel, "m_defaultGatewayLabel");
            this.m_defaultGatewayLabel.Name = "m_defaultGatewayLabel";
            // 
            // m_defaultIP
            // 
            resources.ApplyResources(this.m_defaultIP, "m_defaultIP");
            this.m_defaultIP.Name = "m_defaultIP";
            // 
            // m_defaultIPLabel
            // 
            resources.ApplyResources(this.m_defaultIPLabel, "m_defaultIPLabel");
            this.m_defaultIPLabel.Name = "m_defaultIPLabel";
            // 
            // m_dhcp
            // 
            resources.ApplyResources(this.m_dhcp, "m_dhcp");
            this.m_dhcp.Name = "m_dhcp";
            this.m_dhcp.UseVisualStyleBackColor = true;
            this.m_dhcp.CheckedChanged += new System.EventHandler(this.m_dhcp_CheckedChanged);
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            // 
            // m_usernameLabel
            // 
            resources.ApplyResources(this.m_usernameLabel, "m_usernameLabel");
            this.m_usernameLabel.Name = "m_usernameLabel";
            // 
            // WifiSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Name = "WifiSSProfileDialog";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.m_tabControl.ResumeLayout(false);
            this.m_generalPage.ResumeLayout(false);
            this.m_generalPage.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.m_generalPasswordPanel.ResumeLayout(false);
            this.m_generalPasswordPanel.PerformLayout();
            this.m_generalWEPPanel.ResumeLayout(false);
            this.m_generalWEPPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.m_protocolPage.ResumeLayout(false);
            this.m_protocolPage.PerformLayout();
            this.m_DHCPPage.ResumeLayout(false);
            this.m_DHCPPage.PerformLayout();
            this.m_dhcpPanel.ResumeLayout(false);
            this.m_dhcpPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_generalPage;
        private System.Windows.Forms.TabPage m_protocolPage;
        private System.Windows.Forms.TextBox m_ssid;
        private System.Windows.Forms.Label m_ssidLabel;
        private System.Windows.Forms.CheckBox m_hiddenNetwork;
        private System.Windows.Forms.Label m_securityLabel;
        /// <summary>
        /// Its item order defines the index rules used throughout the class, so reordering a
        /// display array changes validation and enabling.
        /// </summary>
        private System.Windows.Forms.ComboBox m_security;
        private System.Windows.Forms.TextBox m_password;
        private System.Windows.Forms.Label m_passwordLabel;
        private System.Windows.Forms.Label m_eapTypesLabel;
        private System.Windows.Forms.CheckBox m_peap;
        private System.Windows.Forms.CheckBox m_ttls;
        private System.Windows.Forms.CheckBox m_tls;
        /// <summary>
        /// Its index selects from INNER_IDENTITY_SELECTIONS, so its resource items must stay in
        /// that order.
        /// </summary>
        private System.Windows.Forms.ComboBox m_innerIdentity;
        private System.Windows.Forms.Label m_innerIdentityLabel;
        private System.Windows.Forms.TextBox m_outerIdentity;
        private System.Windows.Forms.Label m_outerIdentityLabel;
        /// <summary>
        /// Shown for every security type except WEP.
        /// </summary>
        private System.Windows.Forms.Panel m_generalPasswordPanel;
        /// <summary>
        /// Shown only for WEP, index 1.
        /// </summary>
        private System.Windows.Forms.Panel m_generalWEPPanel;
        private System.Windows.Forms.TextBox m_generalWEPKey1;
        private System.Windows.Forms.RadioButton m_WEPdefault4;
        private System.Windows.Forms.RadioButton m_WEPdefault3;
        private System.Windows.Forms.RadioButton m_WEPdefault2;
        private System.Windows.Forms.RadioButton m_WEPdefault1;
        private System.Windows.Forms.Label m_generalWEPKeyIDLabel;
        private System.Windows.Forms.Label m_generalWEPKey1Label;
        private System.Windows.Forms.TextBox m_generalWEPKey4;
        private System.Windows.Forms.Label m_generalWEPKey4Label;
        private System.Windows.Forms.TextBox m_generalWEPKey3;
        private System.Windows.Forms.Label m_generalWEPKey3Label;
        private System.Windows.Forms.TextBox m_generalWEPKey2;
        private System.Windows.Forms.Label m_generalWEPKey2Label;
        private System.Windows.Forms.TabPage m_DHCPPage;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox m_eapPassword;
        private System.Windows.Forms.Label m_eapPasswordLabel;
        private System.Windows.Forms.Panel m_dhcpPanel;
        private System.Windows.Forms.TextBox m_secondaryDNS;
        private System.Windows.Forms.Label m_secondaryDNSLabel;
        private System.Windows.Forms.TextBox m_primaryDNS;
        private System.Windows.Forms.Label m_primaryDNSLabel;
        private System.Windows.Forms.TextBox m_defaultGateway;
        private System.Windows.Forms.Label m_defaultGatewayLabel;
        private System.Windows.Forms.TextBox m_defaultIP;
        private System.Windows.Forms.Label m_defaultIPLabel;
        /// <summary>
        /// Its CheckedChanged handler enables or clears the five address fields.
        /// </summary>
        private System.Windows.Forms.CheckBox m_dhcp;
        private System.Windows.Forms.TextBox m_subnetMask;
        private System.Windows.Forms.Label m_subnetMaskLabel;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.TextBox m_username;
        private System.Windows.Forms.Label m_usernameLabel;

        #endregion
    }
}
