/*
 * Edits one incoming/outgoing mail account profile: the constructor binds each stored value name
 * to a control with a default, and ValidateData gates acceptance of the edited values. Checkbox
 * handlers keep dependent controls enabled only while their controlling box is checked. The
 * accept-all-certificates boxes follow the SSL boxes, the signature text follows the add-signature
 * box, and the vibrate options follow the notify box. ParseEncodedValue lets the base class load
 * values and then returns the view to the first tab. The public properties read and write the
 * controls directly, so they always show the current on-screen state.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System;
using System.Linq;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class EmailImapPopKnoxProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Registered with m_inProtocol and a default of 0, so a new profile starts with the first
        /// entry, POP3.
        /// </summary>
        static readonly string[] INCOMING_PROTOCOL_SELECTION = { "POP3" , "IMAP" };
        /// <summary>
        /// These are the names each setting is registered under; changing one changes the name its
        /// value is stored and looked up by.
        /// </summary>
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        private const string VALUE_UPN = "ForceUPN";
        private const string VALUE_SIGNATURE = "Signature";
        private const string VALUE_NOTIFY = "Notify";
        private const string VALUE_SENDER_NAME = "Sender";
        private const string VALUE_DEFAULT_ACCOUNT = "DefaultAccount";
        private const string VALUE_VIBRATE_ALWAYS = "AlwaysVibrateOnEmailNotification";
        private const string VALUE_VIBRATE_SILENT = "SilentVibrateOnEmailNotification";
        private const string VALUE_INCOMING_ADDRESS = "IncomingAddress";
        private const string VALUE_INCOMING_PORT = "IncomingPort";
        private const string VALUE_INCOMING_PROTOCOL = "IncomingProtocol";
        private const string VALUE_INCOMING_LOGIN = "IncomingLogin";
        private const string VALUE_INCOMING_USESSL = "IncomingUseSSL";
        private const string VALUE_INCOMING_USETLS = "IncomingUseTLS";
        private const string VALUE_INCOMING_ACCEPT_ALL_CERTS = "IncomingAcceptAllCerts";
        private const string VALUE_OUTGOING_ADDRESS = "OutgoingAddress";
        private const string VALUE_OUTGOING_PORT = "OutgoingPort";
        private const string VALUE_OUTGOING_LOGIN = "OutgoingLogin";
        private const string VALUE_OUTGOING_USESSL = "OutgoingUseSSL";
        private const string VALUE_OUTGOING_USETLS = "OutgoingUseTLS";
        private const string VALUE_OUTGOING_ACCEPT_ALL_CERTS = "OutgoingAcceptAllCerts";

        public EmailImapPopKnoxProfileDialog()
        {
            // Must run before the Register calls, which read the control fields that it creates;
            // until then those fields are null.
            InitializeComponent();
            RegisterColumn(Resources.POLICY_VPN_COLUMN_NAME, m_name);
            Register(VALUE_PROFILE_NAME, m_name, string.Empty);
            Register(VALUE_UPN, m_upn, CheckState.Checked);
            Register(VALUE_DEFAULT_ACCOUNT, m_default, CheckState.Unchecked);
            Register(VALUE_SENDER_NAME, m_sender, string.Empty);
            // Signature needs custom handlers because it spans two controls: reset clears the box
            // and text, loading checks the box only for a non-null value, and saving yields null
            // while the text box is disabled, so an unchecked signature is not stored.
            Register(VALUE_SIGNATURE, () => { m_addSignature.Checked = false; m_signature.Text = null; },
                value => { m_addSignature.Checked = value != null; m_signature.Text = value; }, 
                () => m_signature.Enabled ? m_signature.Text : null,
                () => m_signature.Enabled);
            Register(VALUE_NOTIFY, m_notify, CheckState.Checked);
            // The two radio buttons share a panel; these defaults select vibrate-always for a new
            // profile.
            Register(VALUE_VIBRATE_ALWAYS, m_vibrateAlways, true);
            Register(VALUE_VIBRATE_SILENT, m_virbrateWhenSilent, false);
            Register(VALUE_INCOMING_ADDRESS, m_inAddress, string.Empty);
            // Defaults follow the standard ports, 143 for IMAP here and 25 for SMTP below; both
            // spinners accept only 1 to 65535.
            Register(VALUE_INCOMING_PORT, m_inPort, 143);
            Register(VALUE_INCOMING_PROTOCOL, INCOMING_PROTOCOL_SELECTION, m_inProtocol, 0);
            Register(VALUE_INCOMING_LOGIN, m_inLogin, string.Empty);
            // SSL starts checked, so the SSL handler leaves the accept-all-certs box enabled for a
            // new profile.
            Register(VALUE_INCOMING_USESSL, m_inSsl, CheckState.Checked);
            Register(VALUE_INCOMING_USETLS, m_inTls, CheckState.Unchecked);
            Register(VALUE_INCOMING_ACCEPT_ALL_CERTS, m_inSslAllCerts, CheckState.Unchecked);
            Register(VALUE_OUTGOING_ADDRESS, m_outAddress, string.Empty);
            Register(VALUE_OUTGOING_PORT, m_outPort, 25);
            Register(VALUE_OUTGOING_LOGIN, m_outLogin, string.Empty);
            Register(VALUE_OUTGOING_USESSL, m_outSsl, CheckState.Checked);
            Register(VALUE_OUTGOING_USETLS, m_outTls, CheckState.Unchecked);
            Register(VALUE_OUTGOING_ACCEPT_ALL_CERTS, m_outSslAllCerts, CheckState.Unchecked);
        }
        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure, focusing that control and
        /// showing one error. The order is name, then incoming host, login and port, then outgoing
        /// host, login, port and login format, then sender, then duplicate name.
        /// </summary>
        protected override bool ValidateData()
        {
            if (m_name.Text.Length == 0)
            {
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_NAME_EMPTY);
                return false;
            }

            if (m_inAddress.Text.Length == 0)
            {
                Focus(m_inAddress);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_EMPTY);
                return false;
            }

            // Runs only after the empty check above, so the host check never sees an empty string.
            if (!IsValidDomainNameOrIP(m_inAddress.Text))
            {
                Focus(m_inAddress);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_INVALID);
                return false;
            }

            if (m_inLogin.Text.Length == 0)
            {
                Focus(m_inLogin);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_LOGIN_NAME_EMPTY);
                return false;
            }

            // ValidateUserName only checks brace pairing, so any login without braces passes.
            if (!string.IsNullOrEmpty(m_inLogin.Text) && !ValidateUserName(m_inLogin.Text))
            {
                Focus(m_inLogin);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_LOGIN_NAME_INVALID);
                return false;
            }

            // The spinner's text can be cleared by the user even though Value stays within its 1
            // to 65535 range, so the text is checked.
            if (m_inPort.Text.Length == 0)
            {
                Focus(m_inPort);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_PORT_EMPTY);
                return false;
            }

            if (m_outAddress.Text.Length == 0)
            {
                Focus(m_outAddress);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_EMPTY);
                return false;
            }

            if (!IsValidDomainNameOrIP(m_outAddress.Text))
            {
                Focus(m_outAddress);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_INVALID);
                return false;
            }

            if (m_outLogin.Text.Length == 0)
            {
                Focus(m_outLogin);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_LOGIN_NAME_EMPTY);
                return false;
            }

            if (m_outPort.Text.Length == 0)
            {
                Focus(m_outPort);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_PORT_EMPTY);
                return false;
            }

            if (!string.IsNullOrEmpty(m_outLogin.Text) && !ValidateUserName(m_outLogin.Text))
            {
                Focus(m_outLogin);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_LOGIN_NAME_INVALID);
                return false;
            }

            // The sender is optional, so its format is checked only when it has text.
            if (!string.IsNullOrEmpty(m_sender.Text) && !ValidateUserName(m_sender.Text))
            {
                Focus(m_sender);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_SENDER_NAME_INVALID);
                return false;
            }

            // ensure the profile name has no duplicates before accepted
            if (GetListItems != null &&
                GetListItems().Any(
                i => i != ListItem &&
                StringComparer.CurrentCulture.Equals(i.Text, m_name.Text)))
            {
                // Reached when another list item, excluding the one being edited (ListItem), has
                // the same text. The comparison is culture-aware and case-sensitive, so "Work" and
                // "work" both pass.
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_KNOX_EMAIL_IMAP_POP_HOST_DUPLICATE);
                return false;
            }

            return true;
        }

        private bool ValidateUserName(string text)
        {
            // device specific tokens, which should be saved as is.
            // {SerialNumber}, {DeviceName}, {IMEI}, {EmailAddress}, {WiFiMAC}, {BluetoothMAC}
            var insideTag = false;
            var len = text.Length;
            for (int i = 0; i < len; i++)
            {
                var c = text[i];
                if (c == '{')
                {
                    if (insideTag)
                    {
                        // A nested '{' is rejected, so tokens cannot contain tokens.
                        return false;
                    }
                    insideTag = true;
                    continue;
                }

                if (c == '}')
                {
                    if (!insideTag)
                    {
                        return false;
                    }
                    insideTag = false;
                    continue;
                }
            }

            // An opening brace left unclosed at the end, such as "{IMEI", gives false.
            return !insideTag;
        }
        /// <summary>
        /// Wired to both m_outSsl and m_outTls, but the all-certs box follows only m_outSsl, so
        /// toggling TLS reapplies the SSL state.
        /// </summary>
        private void OutgoingSslCheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(m_outSsl.Checked, m_outSslAllCerts);
        }

        /// <summary>
        /// Like the outgoing handler, this is fired by both m_inSsl and m_inTls, yet it reads only
        /// the SSL box.
        /// </summary>
        private void IncomingSslCheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(m_inSsl.Checked, m_inSslAllCerts);
        }

        /// <summary>
        /// Disabling the signature box makes the registered signature getter return null, so
        /// unchecking drops the signature on save.
        /// </summary>
        private void SignatureCheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(m_addSignature.Checked, m_signature);
        }
        protected override void ParseEncodedValue(string encodedValue)
        {
            base.ParseEncodedValue(encodedValue);
            // Resets the view to the general tab after the base class loads the values, so the
            // dialog does not open on whichever tab was last shown.
            m_tabControl.SelectedIndex = 0;
        }
        /// <summary>
        /// These properties bypass the registered defaults and read or write the controls as they
        /// stand.
        /// </summary>
        public string ProfileName
        {
            get { return m_name.Text; }
            set { m_name.Text = value; }
        }
        public int IncomingProtocolIndex
        {
            get { return m_inProtocol.SelectedIndex; }
            set { m_inProtocol.SelectedIndex = value; }
        }
        public string IncomingServer
        {
            get { return m_inAddress.Text; }
            set { m_inAddress.Text = value; }
        }
        public decimal IncomingPort
        {
            get { return m_inPort.Value; }
            // The value must lie within the spinner's 1 to 65535 range set in the designer.
            set { m_inPort.Value = value; }
        }
        public string IncomingLogin
        {
            get { return m_inLogin.Text; }
            set { m_inLogin.Text = value; }
        }
        public bool IncomingSsl
        {
            get { return m_inSsl.Checked; }
            set { m_inSsl.Checked = value; }
        }
        public bool IncomingTls
        {
            get { return m_inTls.Checked; }
            set { m_inTls.Checked = value; }
        }
        public bool IncomingAllCerts
        {
            get { return m_inSslAllCerts.Checked; }
            set { m_inSslAllCerts.Checked = value; }
        }
        public string OutgoingServer
        {
            get { return m_outAddress.Text; }
            set { m_outAddress.Text = value; }
        }
        public decimal OutgoingPort
        {
            get { return m_outPort.Value; }
            set { m_outPort.Value = value; }
        }
        public string OutgoingLogin
        {
            get { return m_outLogin.Text; }
            set { m_outLogin.Text = value; }
        }
        public bool OutgoingSsl
        {
            get { return m_outSsl.Checked; }
            set { m_outSsl.Checked = value; }
        }
        public bool OutgoingTls
        {
            get { return m_outTls.Checked; }
            set { m_outTls.Checked = value; }
        }
        public bool OutgoingAllCerts
        {
            get { return m_outSslAllCerts.Checked; }
            set { m_outSslAllCerts.Checked = value; }
        }

        private void m_notify_CheckedChanged(object sender, EventArgs e)
        {
            // The radio buttons keep their selection while disabled; only their enabled state
            // follows the notify box.
            m_vibrateAlways.Enabled = m_virbrateWhenSilent.Enabled = m_notify.Checked;
        }
    }
}
