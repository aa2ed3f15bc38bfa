using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// Asks for the user name and password the web proxy wants.
    /// </summary>
    public class ProxyCred : Form
    {
        private readonly TextBox m_userName = new TextBox();
        private readonly TextBox m_password = new TextBox();

        public ProxyCred()
        {
            Text = "Proxy Server Credentials";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 118);

            var userLabel = new Label { Text = "&User name:", Location = new Point(12, 15), AutoSize = true };
            var passwordLabel = new Label { Text = "&Password:", Location = new Point(12, 45), AutoSize = true };
            m_userName.SetBounds(100, 12, 208, 20);
            m_password.SetBounds(100, 42, 208, 20);
            m_password.UseSystemPasswordChar = true;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.SetBounds(152, 82, 75, 23);
            cancel.SetBounds(233, 82, 75, 23);
            Controls.AddRange(new Control[] { userLabel, m_userName, passwordLabel, m_password, ok, cancel });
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
