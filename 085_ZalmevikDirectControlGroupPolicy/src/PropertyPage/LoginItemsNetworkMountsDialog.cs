/*
 * Edits one network mount login item: a protocol chosen from a fixed list, a server address, an
 * optional volume and a hidden flag, each registered as a named value with the base dialog. The
 * list shows the URL built by GetUrl and the hidden flag as text. Validation needs a non-blank
 * address and a built URL that no other item uses.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using P = Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    // Dialog for entry of a new or edited group of policy settings.
    public partial class LoginItemsNetworkMountsDialog : PluginListItemDialog
    {
        private const string VALUE_PROTOCOL = "protocol";
        private const string VALUE_URL = "url";
        private const string VALUE_VOLUME = "volume";
        private const string VALUE_HIDDEN = "hidden";
        #region Callbacks

        // Callback for validation of item data.
        protected override bool ValidateData()
        {
            if (string.IsNullOrWhiteSpace(this.m_urlTextBox.Text))
            {
                Focus(this.m_urlTextBox);
                MessageBox.ShowError(Resources.POLICY_LOGIN_ITEMS_VALIDATE_URL_EMPTY);
                return false;
            }

            // Duplicates are judged on the full built URL against the Text of the other items,
            // excluding the item being edited. So the same server under a different protocol or
            // volume is allowed.
            if (this.GetListItems().Where(i => i != this.ListItem).Any(item => string.Equals(item.Text, GetUrl(), StringComparison.CurrentCulture)))
            {
                Focus(this.m_urlTextBox);
                MessageBox.ShowError(Resources.POLICY_LOGIN_ITEMS_VALIDATE_URL_DUPLICATE);
                return false;
            }

            return base.ValidateData();
        }

        private string GetUrl()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(this.m_protocolComboBox.Text.ToLower());
            builder.Append("://");
            builder.Append(this.m_urlTextBox.Text);
            if (!string.IsNullOrWhiteSpace(this.m_volumeTextBox.Text))
            {
                builder.Append("/");
                builder.Append(this.m_volumeTextBox.Text);
            }
            return builder.ToString();
        }

        #endregion

        public LoginItemsNetworkMountsDialog()
        {
            this.InitializeComponent();
            this.RegisterColumn(Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_COLUMN_URL, GetUrl);
            // Shown as the bool's text, "True" or "False".
            this.RegisterColumn(Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_COLUMN_HIDE, () => this.m_hiddenCheckBox.Checked.ToString());
            this.Register(VALUE_PROTOCOL, this.m_protocolComboBox, "");
            this.Register(VALUE_URL, this.m_urlTextBox, "");
            this.Register(VALUE_VOLUME, this.m_volumeTextBox, "");
            this.Register(VALUE_HIDDEN, this.m_hiddenCheckBox, CheckState.Unchecked);
            // Selects the first protocol after registration so the URL never starts with an empty
            // scheme.
            this.m_protocolComboBox.SelectedIndex = 0;
        }
    }
}
