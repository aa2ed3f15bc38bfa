/*
 * Edits one APN profile entry of a list. The constructor binds each control to a stored value key
 * with a default, and ValidateData decides whether the entered values are accepted. The profile
 * name and the APN also fill the list's two visible columns, and ValidateData reads those columns
 * back to reject duplicates. Each combo box is bound through a string array ordered to line up
 * with the items the designer adds to it.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System;
using System.Linq;
using static Zalmevik.DirectControl.GroupPolicy.UI.Validator;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class APNSettingsDialog : PluginListItemDialog
    {
        #region Values

        private const string VALUE_PROFILE_NAME = "name";
        private const string VALUE_APN_NAME = "apn";
        private const string VALUE_APN_TYPE = "type";
        private const string VALUE_MCC = "MCC";
        private const string VALUE_MNC = "MNC";
        private const string VALUE_USER = "user";
        private const string VALUE_PASSWORD = "password";
        private const string VALUE_AUTH_TYPE = "authType";
        private const string VALUE_PROXY = "proxy";
        private const string VALUE_PORT = "port";
        private const string VALUE_SERVER = "server";
        private const string VALUE_MMSC = "mmsc";
        private const string VALUE_MMSC_PROXY = "mmsProxy";
        private const string VALUE_MMSC_PORT = "mmsPort";
        

        #endregion

        #region Selection

        /// <summary>
        /// Five codes in the same order as the five m_authType items: the blank first item pairs
        /// with "-1", and None, PAP, CHAP and "PAP or CHAP" pair with "0" to "3".
        /// </summary>
        private static readonly string[] AUTH_TYPE_SELECTION = { "-1", "0", "1", "2", "3" };

        /// <summary>
        /// Seven entries in the same order as the m_apnType items, as the trailing comments show.
        /// Adding an item to one list without the other shifts every later pairing.
        /// </summary>
        private static readonly string[] APN_TYPE_SELECTION = { 
            "default,supl,mms,dun",    // "Internet, MMS and DUN"
            "default,supl,mms",        // "Internet and MMS"
            "default,supl,dun",        // "Internet and DUN"
            "default,supl",            // "Internet"
            "mms",                     // "MMS"
            "dun",                     // "DUN"
            "ims",                     // "IMS"
        };

        #endregion

        public APNSettingsDialog() : base()
        {
            InitializeComponent();

            // Column order matters: the profile name fills the first column and the APN the
            // second, and ValidateData relies on this when it reads SubItems[1].
            RegisterColumn(Resources.POLICY_APN_DIALOG_COLNM_PROFILE, m_profileName);
            RegisterColumn(Resources.POLICY_APN_DIALOG_COLNM_APN, m_apn);

            // The profile name is the primary value and defaults to "APN Settings". The other text
            // fields default to empty strings.
            RegisterPrimary(VALUE_PROFILE_NAME, m_profileName, "APN Settings");
            Register(VALUE_APN_NAME, m_apn, "");
            // Both combos default to index 0: "Internet, MMS and DUN" for the type, and the blank
            // item ("-1") for authentication.
            Register(VALUE_APN_TYPE, APN_TYPE_SELECTION, m_apnType, 0);
            Register(VALUE_AUTH_TYPE, AUTH_TYPE_SELECTION, m_authType, 0);
            Register(VALUE_MCC, m_mcc, "");
            Register(VALUE_MNC, m_mnc, "");
            Register(VALUE_PROXY, m_proxy, "");
            // Both port boxes default to 0, which lies within the 0 to 65535 range the designer
            // sets.
            Register(VALUE_PORT, m_port, 0);
            Register(VALUE_USER, m_user, "");
            // The password is the only value registered through RegisterEncrypted; every other
            // field uses plain Register.
            RegisterEncrypted(VALUE_PASSWORD, m_password, "");
            Register(VALUE_SERVER, m_server, "");
            Register(VALUE_MMSC, m_mmsc, "");
            Register(VALUE_MMSC_PROXY, m_mmscProxy, "");
            Register(VALUE_MMSC_PORT, m_mmscPort, 0);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows its message,
        /// moves focus to the offending control and returns false. The order is: profile name, APN
        /// and MCC must not be blank, MCC must be digits, MNC must not be blank, MNC must be
        /// digits, then both uniqueness checks.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrWhiteSpace(m_profileName.Text))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_PROFILE_EMPTY);
                Focus(m_profileName);
                return false;
            }

            if (string.IsNullOrWhiteSpace(m_apn.Text))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_APN_EMPTY);
                Focus(m_apn);
                return false;
            }

            if (string.IsNullOrWhiteSpace(m_mcc.Text))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_MCC_EMPTY);
                Focus(m_mcc);
                return false;
            }

            // Blankness is tested first, so a blank MCC gets its own message rather than the
            // digit-format one.
            if (!IsDigitalInput(m_mcc.Text))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_MCC_INVALID);
                Focus(m_mcc);
                return false;
            }


            if (string.IsNullOrWhiteSpace(m_mnc.Text))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_MNC_EMPTY);
                Focus(m_mnc);
                return false;
            }

            if (!IsDigitalInput(m_mnc.Text))
            {
                MessageBox.ShowError(Resources.POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_INVALID_MNC);
                Focus(m_mnc);
                return false;
            }

            // The entry being edited (ListItem) is skipped, so saving it unchanged is not counted
            // as a duplicate of itself. The comparison is case-sensitive, so "Home" and "home"
            // count as different profiles.
            if (GetListItems().Any(i => i != ListItem && string.Equals(i.Text, m_profileName.Text, StringComparison.CurrentCulture)))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_PROFILE_DUPLICATED);
                Focus(m_profileName);
                return false;
            }

            // The same rule applies to the APN, read from the second column filled by the
            // RegisterColumn call.
            if (GetListItems().Any(i => i != ListItem && string.Equals(i.SubItems[1].Text, m_apn.Text, StringComparison.CurrentCulture)))
            {
                MessageBox.ShowError(Resources.POLICY_APN_DIALOG_VALIDATE_APN_DUPLICATED);
                Focus(m_apn);
                return false;
            }

            return true;
        }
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
    }
}
