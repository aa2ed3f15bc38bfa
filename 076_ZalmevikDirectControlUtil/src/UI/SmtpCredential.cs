/*
 * Small dialog that asks for SMTP log-on credentials. It prefills the account name from
 * SmtpConfig, keeps OK enabled only while a name is entered, and closes with DialogResult.OK,
 * leaving the caller to read AuthName and AuthPassword.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    public partial class SmtpCredential : Form
    {
        public SmtpCredential()
        {
            InitializeComponent();
            LoadData();
        }

        public string AuthName
        {
            get { return m_txtAuthName.Text; }
            set { m_txtAuthName.Text = value; }
        }

        public string AuthPassword
        {
            get { return m_txtAuthPwd.Text; }
            set { m_txtAuthPwd.Text = value; }
        }

        /// <summary>
        /// Write-only; the server name is placed into resource format strings for the window title
        /// and the message label.
        /// </summary>
        public string Server
        {
            set
            {
                this.Text = String.Format(Properties.Resources.STRING_CONNECT_TO, value);
                m_lblMessage.Text = String.Format(Properties.Resources.STRING_CONNECTING_TO, value);
            }
        }

        public void LoadData()
        {
            AuthName = SmtpConfig.AuthName;
            m_btnOK.Enabled = !String.IsNullOrEmpty(AuthName);
        }

        private void ContentChangeHandler(object sender, EventArgs args)
        {
            m_btnOK.Enabled = !String.IsNullOrEmpty(AuthName);
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

    }
}
