using System;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;

    /// <summary>
    /// Group Policy Preferences Plugin Panel for the iOS HTTP proxy. A manual proxy names a server
    /// and port (and optionally a user and password); an automatic proxy names the PAC file URL.
    /// The values are written in the order of HttpProxy.GetContext: enable flag, type, server,
    /// port, user, password, PAC URL, PAC fallback allowed, captive login allowed.
    /// </summary>
    public class PluginHttpProxyPanel : PluginEnablePanel
    {
        private const string TYPE_MANUAL = "Manual";
        private const string TYPE_AUTO = "Auto";

        private const int INDEX_TYPE = 1;
        private const int INDEX_SERVER = 2;
        private const int INDEX_PORT = 3;
        private const int INDEX_USER = 4;
        private const int INDEX_PASSWORD = 5;
        private const int INDEX_URL = 6;
        private const int INDEX_ALLOW_PAC = 7;
        private const int INDEX_ALLOW_BYPASS = 8;

        private TableLayoutPanel m_table;
        private ComboBox m_type;
        private TextBox m_server;
        private EnhancedNumericUpDown m_port;
        private TextBox m_user;
        private TextBox m_password;
        private TextBox m_url;
        private CheckBox m_allowPac;
        private CheckBox m_allowBypass;

        public PluginHttpProxyPanel()
        {
            InitializeComponent();
            m_type.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            m_table = new TableLayoutPanel();
            m_table.AutoSize = true;
            m_table.ColumnCount = 2;
            m_table.Dock = DockStyle.Fill;

            m_type = new ComboBox();
            m_type.DropDownStyle = ComboBoxStyle.DropDownList;
            m_type.Items.AddRange(new object[] { TYPE_MANUAL, TYPE_AUTO });
            m_type.SelectedIndexChanged += new EventHandler(TypeChanged);

            m_server = NewTextBox();
            m_port = new EnhancedNumericUpDown();
            m_port.Minimum = 0;
            m_port.Maximum = 65535;
            m_port.ValueChanged += new EventHandler(OnChanged);
            m_user = NewTextBox();
            m_password = NewTextBox();
            m_password.UseSystemPasswordChar = true;
            m_url = NewTextBox();
            m_allowPac = NewCheckBox(Resources.POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_CONNECTION);
            m_allowBypass = NewCheckBox(Resources.POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_BYPASS);

            AddRow(Resources.POLICY_IOS_HTTP_PROXY_VALUE_TYPE, m_type);
            AddRow(Resources.POLICY_IOS_HTTP_PROXY_VALUE_SERVER, m_server);
            AddRow(Resources.POLICY_IOS_HTTP_PROXY_VALUE_PORT, m_port);
            AddRow(Resources.POLICY_IOS_HTTP_PROXY_VALUE_USER, m_user);
            AddRow(Resources.POLICY_IOS_HTTP_PROXY_VALUE_PASSWORD, m_password);
            AddRow(Resources.POLICY_IOS_HTTP_PROXY_VALUE_URL, m_url);
            m_table.Controls.Add(m_allowPac);
            m_table.SetColumnSpan(m_allowPac, 2);
            m_table.Controls.Add(m_allowBypass);
            m_table.SetColumnSpan(m_allowBypass, 2);

            Controls.Add(m_table);
            Name = "PluginHttpProxyPanel";
        }

        private TextBox NewTextBox()
        {
            var textBox = new TextBox();
            textBox.Width = 220;
            textBox.TextChanged += new EventHandler(OnChanged);
            return textBox;
        }

        private CheckBox NewCheckBox(string text)
        {
            var checkBox = new CheckBox();
            checkBox.AutoSize = true;
            checkBox.Text = text;
            checkBox.CheckedChanged += new EventHandler(OnChanged);
            return checkBox;
        }

        private void AddRow(string label, Control control)
        {
            m_table.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            m_table.Controls.Add(control);
        }

        private bool IsManual
        {
            get { return TYPE_MANUAL.Equals(m_type.SelectedItem); }
        }

        private void TypeChanged(object sender, EventArgs e)
        {
            // A manual proxy uses the server fields, an automatic one the PAC fields.
            m_server.Enabled = m_port.Enabled = m_user.Enabled = m_password.Enabled = IsManual;
            m_url.Enabled = m_allowPac.Enabled = !IsManual;
            OnChanged(sender, e);
        }

        internal override void LoadData(PolicyContext context)
        {
            string type = context.GetValueAsString(INDEX_TYPE);
            m_type.SelectedItem = TYPE_AUTO.Equals(type) ? TYPE_AUTO : TYPE_MANUAL;
            m_server.Text = context.GetValueAsString(INDEX_SERVER) ?? string.Empty;
            int port;
            if (int.TryParse(context.GetValueAsString(INDEX_PORT), out port) && port >= 0 && port <= 65535)
            {
                m_port.Value = port;
            }
            m_user.Text = context.GetValueAsString(INDEX_USER) ?? string.Empty;
            m_password.Text = context.GetValueAsString(INDEX_PASSWORD) ?? string.Empty;
            m_url.Text = context.GetValueAsString(INDEX_URL) ?? string.Empty;
            m_allowPac.Checked = context.GetValueAsBoolean(INDEX_ALLOW_PAC) == true;
            m_allowBypass.Checked = context.GetValueAsBoolean(INDEX_ALLOW_BYPASS) == true;
        }

        internal override void ApplyData(PolicyContext context)
        {
            if (IsManual)
            {
                context.SetEnabled(true, TYPE_MANUAL, m_server.Text.Trim(), m_port.Value.ToString(),
                    NullIfEmpty(m_user.Text), NullIfEmpty(m_password.Text), null, null, m_allowBypass.Checked);
            }
            else
            {
                context.SetEnabled(true, TYPE_AUTO, null, null, null, null, m_url.Text.Trim(), m_allowPac.Checked, m_allowBypass.Checked);
            }
        }

        private static string NullIfEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        internal override bool ValidateData(PolicyContext context)
        {
            if (IsManual)
            {
                string server = m_server.Text.Trim();
                if (server.Length == 0)
                {
                    m_server.Focus();
                    MessageBox.ShowError(Resources.POLICY_IOS_HTTP_PROXY_EMPTY_SERVER_MSG);
                    return false;
                }
                if (!PluginListItemDialog.IsValidDomainNameOrIP(server))
                {
                    m_server.Focus();
                    MessageBox.ShowError(Resources.POLICY_IOS_HTTP_PROXY_INVALID_SERVER_MSG);
                    return false;
                }
            }
            else
            {
                Uri uri;
                string url = m_url.Text.Trim();
                if (url.Length == 0 || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    m_url.Focus();
                    MessageBox.ShowError(Resources.POLICY_IOS_HTTP_PROXY_INVALID_URL_MSG);
                    return false;
                }
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    m_url.Focus();
                    MessageBox.ShowError(Resources.POLICY_IOS_HTTP_PROXY_WRONG_URL_MSG);
                    return false;
                }
            }
            return true;
        }
    }
}
