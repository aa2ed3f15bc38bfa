using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Wizard;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// User credential page
    /// </summary>
    public partial class UserCredentialsPage : WizardPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UserCredentialsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True if the dialog is valid
        /// </summary>
        public override bool IsValid
        {
            // In script mode the page is always valid. Otherwise both the trimmed user name and
            // the trimmed password must be non-empty.
            get { return (!IsGenerateScript && UserName.Length > 0 && Password.Length > 0) || IsGenerateScript; }
        }

        /// <summary>
        /// Get/set the description text
        /// </summary>
        internal string DescriptionText
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        /// <summary>
        /// Get/set the user name
        /// </summary>
        public string UserName
        {
            // Script mode reports an empty user name even if text is still in the box.
            get { return (IsGenerateScript ? string.Empty : m_username.Text.Trim()); }
            set { m_username.Text = value; }
        }

        /// <summary>
        /// Get/set the password
        /// </summary>
        public string Password
        {
            // The password is trimmed, so leading or trailing spaces are never returned. Script
            // mode returns an empty string.
            get { return (IsGenerateScript ? string.Empty : m_password.Text.Trim()); }
            set { m_password.Text = value; }
        }

        /// <summary>
        /// Get the generate script option
        /// </summary>
        public bool IsGenerateScript
        {
            // Script mode is exactly the script radio button being checked. The credentials option
            // is the default.
            get { return m_scriptOption.Checked; }
        }

        /// <summary>
        /// Enable/disable the option radio buttons
        /// </summary>
        internal bool OptionEnabled
        {
            get { return m_credentialsOption.Visible; }

            set
            {
                // Selects credentials before hiding the buttons, so script mode cannot stay
                // selected with no visible way to change it.
                if (!value)
                {
                    m_credentialsOption.Checked = true;
                }
                m_credentialsOption.Visible = value;
                m_scriptOption.Visible = value;
            }
        }

        /// <summary>
        /// Text changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void m_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Option change event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void m_option_CheckedChanged(object sender, EventArgs e)
        {
            // Credential fields are usable only while the credentials option is selected. Validity
            // is re-checked because IsValid depends on the mode.
            m_credentialPanel.Enabled = m_credentialsOption.Checked;
            StateChangedHandler(sender, e);
        }
    }
}
