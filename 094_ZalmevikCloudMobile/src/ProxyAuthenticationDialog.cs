using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Asks for the account the web proxy wants (user name and password).
    /// </summary>
    class ProxyAuthenticationDialog : BaseForm
    {
        readonly TextBox m_userName = new TextBox { Dock = DockStyle.Fill };
        readonly TextBox m_password = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };

        public ProxyAuthenticationDialog()
        {
            Text = Resx.GetString(() => Resources.ERROR_WEB_PROXY_AUTHENTICATION);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = Resx.GetString(() => Resources.WEB_PROXY_AUTHENTICATION_DESC), AutoSize = true, MaximumSize = new System.Drawing.Size(320, 0) }, 0, 0);
            layout.SetColumnSpan(layout.GetControlFromPosition(0, 0), 2);
            layout.Controls.Add(new Label { Text = "User name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            layout.Controls.Add(m_userName, 1, 1);
            layout.Controls.Add(new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            layout.Controls.Add(m_password, 1, 2);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);
            m_userName.Width = m_password.Width = 200;
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string UserName
        {
            get { return m_userName.Text; }
            set { m_userName.Text = value ?? string.Empty; }
        }

        public string Password
        {
            get { return m_password.Text; }
            set { m_password.Text = value ?? string.Empty; }
        }
    }
}
