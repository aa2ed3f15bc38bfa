/*
 * Edits SMTP notification settings in a user control and moves them between its fields and the
 * SmtpConfig store. LoadData copies SmtpConfig values into the fields, one of the two validators
 * checks them, and ApplyData writes them back. ApplyData should only follow a successful
 * validation, because the SmtpPort getter parses the port text. Every field edit, and toggling
 * authentication, is passed on to the host through ConfigChanged. The password box is shown only
 * when EditPassword is true.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    public partial class SmtpConfigControl : UserControl
    {
        /// <summary>
        /// Backing value for EditPassword, kept separately because the setter also drives the
        /// visibility of two controls.
        /// </summary>
        private bool m_pwd;
        public SmtpConfigControl() : this(false) { }

        /// <summary>
        /// EditPassword must be set after InitializeComponent, because its setter touches the
        /// password label and box that the designer code creates; the parameterless constructor
        /// passes false, which hides them.
        /// </summary>
        public SmtpConfigControl(bool pwd)
        {
            InitializeComponent();
            EditPassword = pwd;
        }

        public bool EditPassword
        {
            get { return m_pwd; }
            set
            {
                m_pwd = value;
                m_lblAuthPwd.Visible = m_pwd;
                m_txtAuthPwd.Visible = m_pwd;
            }
        }

        public string SenderName
        {
            get { return m_txtSenderName.Text; }
            set { m_txtSenderName.Text = value; }
        }

        public string SenderEmail
        {
            get { return m_txtSenderEmail.Text; }
            set { m_txtSenderEmail.Text = value; }
        }

        public string RecipientName
        {
            get { return m_txtRecipientName.Text; }
            set { m_txtRecipientName.Text = value; }
        }

        public string RecipientEmail
        {
            get { return m_txtRecipientEmail.Text; }
            set { m_txtRecipientEmail.Text = value; }
        }

        public string SmtpServer
        {
            get { return m_txtSmtpServer.Text; }
            set { m_txtSmtpServer.Text = value; }
        }

        /// <summary>
        /// ushort.Parse throws on text that is empty, not numeric or outside 0 to 65535, so reading
        /// this before validation can fail; the setter writes 25 as "25".
        /// </summary>
        public ushort SmtpPort
        {
            get { return ushort.Parse(m_txtSmtpPort.Text); }
            set { m_txtSmtpPort.Text = value.ToString(); }
        }

        public bool IsAuthenticate
        {
            get { return m_chkIsAuth.Checked; }
            set { m_chkIsAuth.Checked = value; }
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

        public bool IsEnabledSsl
        {
            get { return m_chkIsSsl.Checked; }
            set {m_chkIsSsl.Checked = value; }
        }

        /// <summary>
        /// Assigning these properties sets TextBox and CheckBox values, which raise TextChanged or
        /// CheckedChanged and so ConfigChanged whenever a value actually changes; a host subscribed
        /// before this call sees loading as edits.
        /// </summary>
        public void LoadData()
        {
            SenderName = SmtpConfig.SenderName;
            SenderEmail = SmtpConfig.SenderEmail;
            RecipientName = SmtpConfig.RecipentName;
            RecipientEmail = SmtpConfig.RecipentEmail;
            SmtpServer = SmtpConfig.Server;
            SmtpPort = SmtpConfig.Port;
            IsAuthenticate = SmtpConfig.IsAuthenticate;
            // With authentication off, the stored account name and SSL flag are not copied, so
            // those fields keep their current values.
            if (IsAuthenticate)
            {
                AuthName = SmtpConfig.AuthName;
                IsEnabledSsl = SmtpConfig.IsEnableSsl;
            }
        }

        /// <summary>
        /// Used before storing settings: sender and recipient addresses may be left empty, but any
        /// that is filled in must pass Validation.IsValidEmail. Checking stops at the first
        /// failure, which shows one error and returns false.
        /// </summary>
        public bool ValidateDataToSave()
        {
            bool flag = true;
            // allow empty sender and recipient email and name
            // therefore, we can only send noti and setup other config
            // in later page
            if (!String.IsNullOrEmpty(SenderEmail) && !Validation.IsValidEmail(SenderEmail))
            {
                MessageBox.ShowError("The sender email address is invalid.");
                flag = false;
                return flag; // no more validation now
            }

            if (!String.IsNullOrEmpty(RecipientEmail) && !Validation.IsValidEmail(RecipientEmail))
            {
                MessageBox.ShowError("The recipent email address is invalid.");
                flag = false;
                return flag; // no more validation now
            }

            int port = 0;
            if (!int.TryParse(m_txtSmtpPort.Text, out port))
            {
                MessageBox.ShowError("Please input an integer value.");
                flag = false;
                return flag;
            }

            // Accepted ports run from 0 through 65534: "25" passes, "65535" and "-1" are rejected
            // here, and "abc" was already rejected by TryParse above.
            if (port < 0 || port >= 65535)
            {
                MessageBox.ShowError("Port must be larger than 0 and smaller than 65536. Defautl SMTP server use port 25 for communication.");
                flag = false;
                return flag; // no more validation now
            }

            // When authentication is checked, only the account name is required; the password is
            // not checked.
            if (IsAuthenticate && String.IsNullOrEmpty(AuthName))
            {
                MessageBox.ShowError("Please provide the log on credential.");
                flag = false;
                return flag; // no more validation now
            }
            return flag;
        }

        /// <summary>
        /// Stricter check for actually sending: sender address, recipient address and SMTP server
        /// must all be non-empty and the addresses valid. The same port and credential rules as
        /// ValidateDataToSave then apply, again stopping at the first failure.
        /// </summary>
        public bool ValidateDataToUse()
        {
            bool isVerified = true;
            if (String.IsNullOrEmpty(SenderEmail))
            {
                MessageBox.ShowError("Please specify sender email address.");
                isVerified = false;
                return isVerified;
            }

            if (!Validation.IsValidEmail(SenderEmail))
            {
                MessageBox.ShowError("The sender email address is invalid.");
                isVerified = false;
                return isVerified; // no more validation now
            }

            if (String.IsNullOrEmpty(RecipientEmail))
            {
                MessageBox.ShowError("Please specify recipient email address.");
                isVerified = false;
                return isVerified; // no more validation now
            }

            if (!Validation.IsValidEmail(RecipientEmail))
            {
                MessageBox.ShowError("The recipient email address is invalid.");
                isVerified = false;
                return isVerified; // no more validation now
            }
            if (String.IsNullOrEmpty(SmtpServer))
            {
                MessageBox.ShowError("Please specify a SMTP server.");
                isVerified = false;
                return isVerified; // no more validation now
            }
            int port = 0;
            if (!int.TryParse(m_txtSmtpPort.Text, out port))
            {
                MessageBox.ShowError("Please input an integer value.");
                isVerified = false;
                return isVerified;
            }
            if (port < 0 || port >= 65535)
            {
                MessageBox.ShowError("Port must be larger than 0 and smaller than 65536. Defautl SMTP server use port 25 for communication.");
                isVerified = false;
                return isVerified; // no more validation now
            }

            if (IsAuthenticate && String.IsNullOrEmpty(AuthName))
            {
                MessageBox.ShowError("Please provide the log on credential.");
                isVerified = false;
                return isVerified; // no more validation now
            }
            return isVerified;
        }

        /// <summary>
        /// The account name and SSL flag are written only when authentication is checked; the
        /// password field is not written to SmtpConfig here.
        /// </summary>
        public void ApplyData()
        {
            SmtpConfig.SenderName = SenderName;
            SmtpConfig.SenderEmail = SenderEmail;
            SmtpConfig.RecipentName = RecipientName;
            SmtpConfig.RecipentEmail = RecipientEmail;
            SmtpConfig.Server = SmtpServer;
            SmtpConfig.Port = SmtpPort;
            if (IsAuthenticate)
            {
                SmtpConfig.AuthName = AuthName;
                SmtpConfig.IsEnableSsl = IsEnabledSsl;
            }
            else
            {
                // Clearing the name records that no authentication is used; the stored SSL flag
                // keeps its previous value.
                SmtpConfig.AuthName = null;
            }
        }

        /// <summary>
        /// Raised with the changed child control as sender, not this control, once for each field
        /// edit; nothing happens when no handler is attached.
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// Event handler for when the authentication checkbox is changed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void m_chkIsAuth_CheckedChanged(object sender, EventArgs e)
        {
            // Enable/disable credential field depending on whether IsAuthenticate is checked
            m_grpCredential.Enabled = m_chkIsAuth.Checked;
            // Forwarding here makes toggling authentication count as a content change, just like a
            // text edit.
            ContentChangedHandler(sender, e);
        }

        private void ContentChangedHandler(object sender, EventArgs e)
        {
            if (this.ConfigChanged != null)
            {
                ConfigChanged(sender, e);
            }
        }
    }
}
