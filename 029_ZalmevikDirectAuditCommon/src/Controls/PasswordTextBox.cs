using System;
using System.Security;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// User control to host contents of a password.
    /// </summary>
    public partial class PasswordTextBox : UserControl
    {
        private SecureString m_securePassword;        // secured string of password
        public event EventHandler PasswordChanged;    // fired when password is changed

        /// <summary>
        /// Initialize password text box.
        /// </summary>
        public PasswordTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get or sets the secured string of password.
        /// </summary>
        public SecureString SecurePassword
        {
            // Returns the instance owned by this control, not a copy; it is disposed with the
            // control.
            get { return m_securePassword; }
            set
            {
                if (value != null)
                {
                    // Fills the box so it looks set. This fires TextChanged, which builds a secure
                    // string from the filler text; the steps below then dispose it and store the
                    // given value, so this order matters.
                    m_text.Text = "dummypassword";
                }

                // With a null value the box text is left as it was, but the stored password is
                // cleared.
                if (m_securePassword != null)
                {
                    m_securePassword.Dispose();
                    m_securePassword = null;
                }

                m_securePassword = value;
            }
        }

        /// <summary>
        /// Fired when text changed, update secured password string.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argument</param>
        private void m_text_TextChanged(object sender, EventArgs e)
        {
            // Rebuilt from the box text on every change, including changes made by the setter.
            m_securePassword = m_text.Text.ConvertToSecureString(m_securePassword);

            if (this.PasswordChanged != null)
            {
                this.PasswordChanged(this, e);
            }
        }

        /// <summary>
        /// Overridden base class dispose. Dispose disposable objects.
        /// </summary>
        /// <param name="disposing">If true, disposes any disposable objects.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The control owns the secure string, so a value given to the setter must not be
                // used after disposal.
                if (m_securePassword != null)
                {
                    m_securePassword.Dispose();
                    m_securePassword = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
