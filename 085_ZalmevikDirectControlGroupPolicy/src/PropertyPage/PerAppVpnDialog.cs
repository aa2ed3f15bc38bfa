/*
 * Edits one per-app VPN list entry: a package name or iOS bundle ID paired with a VPN connection
 * name, or only the VPN name when the package field is hidden. The base dialog is told about the
 * fields under the keys "package" and "vpn". The m_vpn text box holds the stored name, while two
 * radio buttons choose between a drop-down of connection names and a free-text box.
 * UpdateVpnDefined copies m_vpn into those controls after SetItemString or ParseEncodedValue, and
 * ValidateData copies the active choice back into m_vpn. SetConnectionNames has to fill the
 * drop-down before a value is loaded, or no stored name can match it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PerAppVpnDialog : PluginListItemDialog
    {
        /// <summary>
        /// Set once in the constructor; when false, ValidateData skips all three package-name
        /// checks.
        /// </summary>
        readonly bool m_packageNameVisible;

        const string VALUE_PKG = "package";
        public const string VALUE_VPN = "vpn";

        const int IOS_DIALOG_SIZE_WIDTH = 240;
        const int ALL_APP_DIALOG_SIZE_WIDTH = 206;
        const int ALL_APP_DIALOG_SIZE_HEIGHT = 202;

        public IEnumerable<string> AllAppVpns { get; set; }

        public Func<string, bool> ValidatePackageName { get; set; }

        /// <summary>
        /// In package mode the package field is registered before the VPN field; the VPN field is
        /// registered in both modes.
        /// </summary>
        public PerAppVpnDialog(bool packageNameVisible = true, bool isiOS = false)
        {
            InitializeComponent();
            m_packageNameVisible = packageNameVisible;
            if (packageNameVisible)
            {
                string pkgColumnText = isiOS
                    ? Resources.POLICY_PER_APP_VPN_COLUMN_LABEL_BUNDLE_ID
                    : Resources.POLICY_PER_APP_VPN_COLUMN_LABEL_PACKAGE_NAME;
                if (isiOS)
                {
                    m_pkgLabel.Text = Resources.POLICY_PER_APP_VPN_LABEL_BUNDLE_ID;
                    Width = IOS_DIALOG_SIZE_WIDTH;
                }
                RegisterColumn(pkgColumnText, m_pkg);
                Register(VALUE_PKG, m_pkg, string.Empty);
            }
            else
            {
                // Do not configure package name for "All App VPN Profile configuration"
                m_pkgLabel.Visible = false;
                m_pkg.Visible = false;
                m_vpnPanel.Visible = false;
                Text = Resources.POLICY_KNOX_PER_APP_VPN_DIALOG_TITLE;
                Width = ALL_APP_DIALOG_SIZE_WIDTH;
                Height = ALL_APP_DIALOG_SIZE_HEIGHT;
            }
            RegisterColumn(Resources.POLICY_PER_APP_VPN_COLUMN_LABEL_VPN, m_vpn);
            Register(VALUE_VPN, m_vpn, string.Empty);
        }

        public override string GetItemString()
        {
            return m_vpn.Text;
        }

        void UpdateVpnDefined()
        {
            // Chooses drop-down mode when the stored name is in the list, or when the list has
            // items and no name is stored; with items {"A","B"}, an empty name or "A" selects the
            // drop-down, while "C" goes to the free-text box.
            if (m_vpnDefined.Items.Contains(m_vpn.Text) || (m_vpnDefined.Items.Count > 0 && string.IsNullOrEmpty(m_vpn.Text)))
            {
                m_vpnSameGPLabel.Checked = true;
                m_vpnOthersLabel.Checked = false;
                m_vpnDefined.Enabled = true;
                m_vpnDefined.Text = m_vpn.Text;
                m_vpnOthers.Text = string.Empty;
                m_vpnOthers.Enabled = false;
            }
            else
            {
                m_vpnSameGPLabel.Checked = false;
                m_vpnOthersLabel.Checked = true;
                m_vpnOthers.Enabled = true;
                m_vpnOthers.Text = m_vpn.Text;
                m_vpnDefined.Enabled = false;
            }
        }

        public void SetItemString(string vpn)
        {
            m_vpn.Text = vpn;
            UpdateVpnDefined();
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            // Runs before the base parse and UpdateVpnDefined, which may then overwrite this
            // selection.
            if (m_vpnDefined.Items.Count > 0)
            {
                // Select the first item in the drop-down list in advance
                m_vpnDefined.SelectedIndex = 0;
            }
            base.ParseEncodedValue(encodedValue);
            UpdateVpnDefined();
        }

        public static IEnumerable<KeyValuePair<string, string>> Decode(string raw)
        {
            return DecodeValues(raw);
        }

        public static string Encode(IEnumerable<KeyValuePair<string, string>> values)
        {
            return EncodeValues(values);
        }

        protected override bool ValidateData()
        {
            if (m_packageNameVisible && m_pkg.Text.Length == 0)
            {
                Focus(m_pkg);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_PER_APP_VPN_VALIDATE_APP_EMPTY);
                return false;
            }

            // A caller-supplied ValidatePackageName takes precedence; IsValidPackageName runs only
            // when none is set.
            if (m_packageNameVisible && !(ValidatePackageName?.Invoke(m_pkg.Text) ?? IsValidPackageName(m_pkg.Text)))
            {
                Focus(m_pkg);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID);
                return false;
            }

            // Leaves out ListItem so that re-saving an existing entry does not match itself; the
            // comparison is culture-aware and case-sensitive.
            if (m_packageNameVisible &&
                GetListItems().Where(i => i != ListItem).Any(
                    item => string.Equals(item.Text, m_pkg.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_pkg);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_PER_APP_VPN_VALIDATE_APP_DUPLICATE);
                return false;
            }

            // Overwrites m_vpn from the active radio choice, so the saved value comes from the
            // drop-down text or the trimmed free text, not from what m_vpn held before.
            if (m_vpnSameGPLabel.Checked)
            {
                m_vpn.Text = m_vpnDefined.Text;
            }
            else
            {
                m_vpn.Text = m_vpnOthers.Text.Trim();
            }
            if (m_vpn.Text.Length == 0)
            {
                // Focus goes to whichever input is active, so the user lands on the empty field.
                if (m_vpnOthersLabel.Checked)
                {
                    Focus(m_vpnOthers);
                }
                else
                {
                    Focus(m_vpnDefined);
                }
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_PER_APP_VPN_VALIDATE_VPN_EMPTY);
                return false;
            }

            // Only free-text names are checked against AllAppVpns; a name picked from the
            // drop-down is not. A null AllAppVpns gives null, which is not true, so the check is
            // skipped.
            if (m_vpnOthersLabel.Checked &&
                (AllAppVpns?.Contains(m_vpn.Text) == true))
            {
                // A VPN name used by the "all app VPN profile configuration" cannot be entered here
                Focus(m_vpnOthers);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_NO_ALL_APP);
                return false;
            }
            return base.ValidateData();
        }

        internal void SetConnectionNames(IEnumerable<string> vpnNames)
        {
            string[] values = vpnNames.ToArray();
            // An unchanged list returns early and leaves the current selection alone; otherwise
            // the list is rebuilt and the earlier text is restored only if it is still present.
            if (values.SequenceEqual(m_vpnDefined.Items.Cast<string>()))
            {
                return;
            }
            string text = m_vpnDefined.Text;
            m_vpnDefined.Items.Clear();
            foreach (string value in values)
            {
                m_vpnDefined.Items.Add(value);
            }
            if (values.Contains(text))
            {
                m_vpnDefined.Text = text;
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, which runs on both checking and unchecking, so
        /// the two inputs are always enabled in step with the radio buttons.
        /// </summary>
        void m_vpnProfileType_CheckedChanged(object sender, EventArgs e)
        {
            m_vpnDefined.Enabled = m_vpnSameGPLabel.Checked;
            m_vpnOthers.Enabled = m_vpnOthersLabel.Checked;
        }
    }
}
