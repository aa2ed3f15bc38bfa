/*
 * Prompts for one text entry of a Wi-Fi setting list, reconfigured per dialog type with its own
 * title, label and two error messages. The constructor picks those strings by type, preloads an
 * existing entry when one is passed, and points focus at the text box. On OK, ValidateData rejects
 * blank input and any comma. A failure resets the dialog result so the form stays open. After a
 * successful close, the caller reads ListItem.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Properties = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using WifiDialogTypes = Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.WifiHSSettingDialog.DialogType;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class WifiTextSettingDialog : BaseForm
    {
        /// <summary>
        /// Trims on read, so ' abc ' comes back as 'abc'; validation checks the untrimmed text, but
        /// whitespace-only input is already rejected there.
        /// </summary>
        public string ListItem { get { return m_textBox.Text.Trim(); } }
        /// <summary>
        /// Set only in the constructor's switch; an unmatched dialog type leaves both messages
        /// null.
        /// </summary>
        private readonly string m_inputEmptyMsg;
        private readonly string m_inputErrorMsg;

        public WifiTextSettingDialog(WifiHSSettingDialog.DialogType dialogType, string listItem = null)
        {
            InitializeComponent();
            switch (dialogType)
            {
                case WifiHSSettingDialog.DialogType.RoamingDialog:
                    Text = Properties.Resources.POLICY_WIFI_RoamingStringSetting_TITLE;
                    m_label.Text = Properties.Resources.POLICY_WIFI_RoamingStringSetting_VALUE_LABEL;
                    // RoamingDialog draws its two error texts from the ConsortiumOI resources.
                    m_inputEmptyMsg = Properties.Resources.POLICY_WIFI_VALIDATE_ConsortiumOIStringSetting_EMPTY;
                    m_inputErrorMsg = Properties.Resources.POLICY_WIFI_VALIDATE_ConsortiumOIStringSetting_ERROR;
                    break;
                case WifiHSSettingDialog.DialogType.RealmNameDialog:
                    Text = Properties.Resources.POLICY_WIFI_NAIRealmNameStringSetting_TITLE;
                    m_label.Text = Properties.Resources.POLICY_WIFI_NAIRealmNameStringSetting_VALUE_LABEL;
                    m_inputEmptyMsg = Properties.Resources.POLICY_WIFI_VALIDATE_RealmNameStringSetting_EMPTY;
                    m_inputErrorMsg = Properties.Resources.POLICY_WIFI_VALIDATE_RealmNameStringSetting_ERROR;
                    break;
                case WifiHSSettingDialog.DialogType.MccAndMncDialog:
                    Text = Properties.Resources.POLICY_WIFI_MCCMNCPairStringSetting_TITLE;
                    m_label.Text = Properties.Resources.POLICY_WIFI_MCCMNCPairStringSetting_VALUE_LABEL;
                    m_inputEmptyMsg = Properties.Resources.POLICY_WIFI_VALIDATE_MCCMNCPairStringSetting_EMPTY;
                    m_inputErrorMsg = Properties.Resources.POLICY_WIFI_VALIDATE_MCCMNCPairStringSetting_ERROR;
                    break;
                case WifiHSSettingDialog.DialogType.TLSServerDialog:
                    Text = Properties.Resources.POLICY_WIFI_ServerNameStringSetting_TITLE;
                    m_label.Text = Properties.Resources.POLICY_WIFI_ServerNameStringSetting_VALUE_LABEL;
                    m_inputEmptyMsg = Properties.Resources.POLICY_WIFI_VALIDATE_ServerNameStringSetting_EMPTY;
                    m_inputErrorMsg = Properties.Resources.POLICY_WIFI_VALIDATE_ServerNameStringSetting_ERROR;
                    break;
                // Any other type keeps the designer's title and label text.
                default:
                    break;
            }

            // Null means a new entry; any other value, even an empty string, replaces the box text
            // for editing.
            if (null != listItem)
                m_textBox.Text = listItem;

            m_textBox.Focus();
            m_textBox.Select();
        }

        private bool ValidateData()
        {
            // Catches both '' and '   ', showing the type's empty-input message.
            if (string.IsNullOrWhiteSpace(m_textBox.Text))
            {
                m_textBox.Focus();
                Zalmevik.Garratia.Windows.MessageBox.ShowError(m_inputEmptyMsg);
                return false;
            }

            // A comma anywhere fails, e.g. 'a,b', and shows the type's error message rather than
            // the empty one.
            if (m_textBox.Text.Contains(","))
            {
                m_textBox.Focus();
                Zalmevik.Garratia.Windows.MessageBox.ShowError(m_inputErrorMsg);
                return false;
            }

            return true;
        }
        private void m_ok_Click(object sender, EventArgs e)
        {
            // m_ok carries DialogResult.OK, which would close the form after this handler runs.
            // Resetting it to None keeps the dialog open so the text can be corrected; a valid
            // entry simply lets the close proceed.
            if (!ValidateData())
            {
                DialogResult = DialogResult.None; // Prevent closing
                return;
            }
        }
    }
}
