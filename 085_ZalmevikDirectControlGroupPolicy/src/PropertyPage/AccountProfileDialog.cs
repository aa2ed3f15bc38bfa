/*
 * Edits one account profile entry in a plugin list. The constructor registers each control under a
 * storage key with a default value, and the base dialog uses these registrations when it loads and
 * saves the entry's encoded value. ValidateData checks the fields in a fixed order and then
 * compares them against the other list items before the entry is accepted. A code-created
 * checkbox, m_advancedMode, holds the mode. Clicking m_advanced flips it, and its CheckedChanged
 * handler swaps the basic host/port/SSL panel for the principal URL panel. In advanced mode, a
 * valid principal URL typed by the user copies its host, scheme and port back into the basic
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public partial class AccountProfileDialog : PluginListItemDialog
    {
        #region Constants

        /// <summary>
        /// Keys under which each field is stored in the entry's encoded value. ValidateData also
        /// reads other items' Host and Username values back by these keys.
        /// </summary>
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        private const string VALUE_HOST = "Host";
        private const string VALUE_PORT = "Port";
        private const string VALUE_PRINCIPAL_URL = "PrincipalURL";
        private const string VALUE_USERNAME = "Username";
        private const string VALUE_SSL = "Ssl";

        /// <summary>
        /// Key for the mode flag. ParseEncodedValue adds it with value "1" to stored values that
        /// lack it.
        /// </summary>
        private const string VALUE_ADVANCED_SETTINGS = "AdvancedSettings";
        private const string PRINCIPAL_URL_FORMAT = "{0}://{1}:{2}/{3}";

        #endregion
        /// <summary>
        /// Holds the advanced-mode state. Only m_advanced_Click changes it directly, and it is
        /// registered so the mode is saved with the entry.
        /// </summary>
        private readonly CheckBox m_advancedMode;
        public AccountProfileDialog(String title, String defaultName = "")
        {
            InitializeComponent();
            m_advancedMode = new CheckBox();
            m_advancedMode.CheckedChanged += m_advance_CheckedChanged;
            Text = title;

            // The name and host texts are the values shown as columns for this entry in the list.
            this.RegisterColumn(Properties.Resources.POLICY_ACCOUNT_COLUMN_NAME, this.m_name);
            this.RegisterColumn(Properties.Resources.POLICY_ACCOUNT_COLUMN_HOST, this.m_host);
            this.RegisterPrimary(VALUE_PROFILE_NAME, this.m_name, defaultName);
            this.Register(VALUE_HOST, this.m_host, "");
            // New entries default to SSL on and port 443.
            this.Register(VALUE_SSL, this.m_ssl, CheckState.Checked);
            this.Register(VALUE_PORT, this.m_port, 443);
            this.Register(VALUE_USERNAME, this.m_username, "");
            //Advanced setting
            this.Register(VALUE_ADVANCED_SETTINGS, this.m_advancedMode, CheckState.Unchecked);
            // Stored in both modes. In basic mode m_advance_CheckedChanged keeps the box disabled.
            this.Register(VALUE_PRINCIPAL_URL, this.m_principalURL, "");
            
        }
        /// <summary>
        /// Each check that fails focuses the offending control, shows its message and returns
        /// false. The host checks are skipped in advanced mode, where the principal URL supplies
        /// the host.
        /// </summary>
        protected override bool ValidateData()
        {
            if (this.m_name.Text.Length == 0)
            {
                Focus(this.m_name);
                MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_NAME_EMPTY);
                return false;
            }
            if (this.m_username.Text.Length == 0)
            {
                Focus(this.m_username);
                MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_USERNAME_EMPTY);
                return false;
            }
            // Rejects unbalanced braces in the username; see ValidateUserName.
            if (!string.IsNullOrEmpty(this.m_username.Text) && !ValidateUserName(this.m_username.Text))
            {
                Focus(this.m_username);
                MessageBox.ShowError(String.Format(Resources.POLICY_ACCOUNT_VALIDATE_USERNAME_INVALID, this.m_username.Text)); 
                return false;
            }
            if (string.IsNullOrEmpty(this.m_port.Text))
            {
                Focus(this.m_port);
                MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_PORT_EMPTY);
                return false;
            }
            if (this.m_host.Text.Length == 0 && !m_advancedMode.Checked)
            {
                Focus(this.m_host);
                MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_HOST_EMPTY);
                return false;
            }
            if (!IsValidDomainNameOrIP(this.m_host.Text) && !m_advancedMode.Checked)
            {
                Focus(this.m_host);
            	MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_HOST_INVALID);
                return false;
            }

            GetListItems();
            // The entry being edited is excluded, so saving it unchanged does not clash with
            // itself. Names are compared case-sensitively under the current culture.
            foreach (var item in GetListItems().Where(i => i != this.ListItem))
            {
                if (String.Equals(item.Text, m_name.Text, StringComparison.CurrentCulture))
                {
                    Focus(this.m_name);
                    MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_NAME_DUPLICATE);
                    return false;
                }
                bool host_flag = false;
                bool username_flag = false;
                // A clash is reported only when another entry has both the same host and the same
                // username. The same host with a different username is allowed.
                foreach(var item_kvp in DecodeValues(item.Tag as string))
                {
                    if (item_kvp.Key == VALUE_HOST && item_kvp.Value == m_host.Text)
                    {
                        host_flag = true;
                    }
                    else if (item_kvp.Key == VALUE_USERNAME && item_kvp.Value == m_username.Text)
                    {
                        username_flag = true;
                    }
                }
                if (host_flag && username_flag)
                {
                    Focus(m_host);
                    MessageBox.ShowError(Resources.POLICY_ACCOUNT_HOST_DUPLICATE);
                    return false;
                }
            }
            // Checked last, with messages shown. It passes at once in basic mode.
            return ValidatePrincipleUrl(isPrompt: true);
        }


        /* When user want to edit existing Principal URL, we will not popup any warning message,
         * so this method has been split.
         */
        private bool ValidatePrincipleUrl(bool isPrompt = true)
        {
            // The trim is written back, so the URL is saved without surrounding spaces. When this
            // is called from the TextChanged handler, a text that changes when trimmed raises that
            // event once more, and then the text is stable.
            m_principalURL.Text = m_principalURL.Text.Trim();
            //No action need to perform when in simple mode.
            if(!m_advancedMode.Checked)
            {
                return true;
            }
            // We have to restrict the input message here.
            if (string.IsNullOrEmpty(this.m_principalURL.Text))
            {
                if (isPrompt)
                {
                    Focus(this.m_principalURL);
                    MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_EMPTY_PRINCIPLE_URL);
                }
                return false;
            }
            
            Uri url;

            if (!Uri.TryCreate(this.m_principalURL.Text, UriKind.Absolute, out url))
            {
                if (isPrompt)
                {
                    Focus(this.m_principalURL);
                    MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_PRINCIPAL_INVALID);
                }
                return false;
            }
            else if (!url.Scheme.Equals("https") && !url.Scheme.Equals("http"))
            {
                if (isPrompt)
                {
                    Focus(this.m_principalURL);
                    MessageBox.ShowError(Resources.POLICY_ACCOUNT_VALIDATE_PRINCIPAL_INVALID_PROTOCOL);
                }
                return false;
            }
            return true;
        }

        /// <summary>Validate {USERNAME} content if there is any.</summary>
        private bool ValidateUserName(string text)
        {
            // Tracks whether the scan is inside a {...} placeholder. A '{' inside one, a '}'
            // outside one, or a placeholder still open at the end all fail. For example,
            // "{USERNAME}@x" passes, "{a{b}}" fails at the second '{', "a}" fails, and "{a" fails
            // at the end. Text outside braces is not restricted.
            bool IN_KV = false;
            foreach(char c in text)
            {
                if(c == '{')
                {
                    if(IN_KV)
                    {
                        return false;
                    }
                    IN_KV = true;
                }
                else if(c == '}')
                {
                    if(!IN_KV)
                    {
                        return false;
                    }
                    IN_KV = false;
                }
            }
            return !IN_KV;
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            
            // Null or empty values go to the base unchanged. Non-empty stored values without the
            // mode key get it prepended as "1", so they open in advanced mode.
            if (!string.IsNullOrEmpty(encodedValue))
            {
                var items = DecodeValues(encodedValue);
                if(0 == items.Where(value => value.Key.Equals(VALUE_ADVANCED_SETTINGS)).Count())
                {
                    encodedValue = EncodeValues(Enumerable.Repeat<KeyValuePair<string, string>>(new KeyValuePair<string, string>(VALUE_ADVANCED_SETTINGS, "1"), 1).Concat(items));
                }
            }
            base.ParseEncodedValue(encodedValue);
        }
     
        private void m_advance_CheckedChanged(object sender, EventArgs e)
        {
            // The dialog shrinks by the SSL checkbox height in advanced mode and grows back by the
            // same amount in basic mode. This balances because the event fires only on an actual
            // change of state.
            int checkBoxHeight = this.m_ssl.Size.Height;
            if(m_advancedMode.Checked)
            {
                m_principalURL.Enabled = true;
                m_advancePanel.Visible = true;
                m_basicPanel.Visible = false;
                m_advanced.Text = Resources.POLICY_CALENDAR_DIALOG_BUTTON_BASIC;
                // The two captions use different button widths, 75 for one and 95 for the other.
                m_advanced.Size = new System.Drawing.Size(75, 23);
                Size = new System.Drawing.Size(Size.Width, this.Size.Height - checkBoxHeight);
            }
            else
            {
                m_principalURL.Enabled = false;
                m_advancePanel.Visible = false;
                m_basicPanel.Visible = true;
                m_advanced.Text = Resources.POLICY_CALENDAR_DIALOG_BUTTON_ADVANCED;
                m_advanced.Size = new System.Drawing.Size(95, 23);
                Size = new System.Drawing.Size(Size.Width, this.Size.Height + checkBoxHeight);
            }
        }
        
        private void m_principalURL_TextChanged(object sender, EventArgs e)
        {
            // Keep host, protocol and port in step with a valid principal URL.
            if(string.IsNullOrWhiteSpace(this.m_principalURL.Text))
            {
                return;
            }
            // In basic mode this returns true without checking anything, and TryCreate below is
            // then the only guard.
            if(!ValidatePrincipleUrl(false))
            {
                return;
            }
            Uri url;
            if (Uri.TryCreate(this.m_principalURL.Text, UriKind.Absolute, out url))
            {
                // Comparing against the trimmed host avoids rewriting a host that differs only by
                // spaces.
                if (!string.IsNullOrWhiteSpace(url.Host) && !url.Host.Equals(this.m_host.Text.Trim()))
                {
                    m_host.Text = url.Host;
                }
                if (url.Scheme.Equals("http") && this.m_ssl.Checked)
                {
                    m_ssl.Checked = false;
                }
                else if (url.Scheme.Equals("https") && !this.m_ssl.Checked)
                {
                    m_ssl.Checked = true;
                }
                if (url.Port <= this.m_port.Maximum && url.Port >= this.m_port.Minimum)
                {
                    if (new Decimal(url.Port) != this.m_port.Value)
                        m_port.Value = new Decimal(url.Port);
                }
            }
        }

        /// <summary>
        /// When leaving advanced mode, the URL the basic fields would produce is rebuilt. If the
        /// current URL is non-blank, differs from it ignoring case, and the user does not answer
        /// Yes, the dialog stays in advanced mode. When entering advanced mode, a URL is generated
        /// from the fields, or cleared if the host is blank.
        /// </summary>
        private void m_advanced_Click(object sender, EventArgs e)
        {
            if (m_advancedMode.Checked)
            {
                var protocal = m_ssl.Checked ? "https" : "http";
                // The username is path-encoded, so a space becomes %20. This keeps the comparison
                // consistent with the URL generated on entry.
                var calulatedUrl = String.Format(PRINCIPAL_URL_FORMAT, protocal, m_host.Text, m_port.Value, HttpUtility.UrlPathEncode(this.m_username.Text));
                // If a custom principal URL does not follow the format, warn that it might be lost.
                if (m_principalURL.Text.Trim().Length > 0 &&
                    !calulatedUrl.Equals(this.m_principalURL.Text, StringComparison.OrdinalIgnoreCase) &&
                    DialogResult.Yes != MessageBox.ShowQuestion(Resources.POLICY_CALENDAR_DIALOG_PRINCIPAL_URL_LOST_WARNING))
                {
                    return;
                }
                m_advancedMode.Checked = false;
            }
            else
            {
                // The mode is set before the URL text, so the TextChanged handler runs with
                // advanced mode on and validates the generated URL before syncing it back.
                m_advancedMode.Checked = true;
                if(!this.m_host.Text.Trim().Equals(""))
                {
                    var protocal = m_ssl.Checked ? "https" : "http";
                    m_principalURL.Text = String.Format(PRINCIPAL_URL_FORMAT, protocal, m_host.Text, m_port.Value, HttpUtility.UrlPathEncode(this.m_username.Text));
                }
                else
                {
                    m_principalURL.Text = "";
                }
            }
        }
    }
}
