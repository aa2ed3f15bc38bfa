/*
 * Wizard page where the user picks Windows or SQL Server authentication for the Reporting
 * database, starting from the stored AuditServerSettings. Switching the radio buttons enables the
 * matching input panel. Edits to the login or password notify the page state through
 * StateChangedHandler and recheck the Test Connection button. TestSqlConnection reads ServerName
 * and AdditionalConnectionParameters, so they must be set before it runs. IsValid asks for a login
 * and a password only under SQL authentication.
 */
using System;
using System.Data.SqlClient;
using System.Security;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureReporting
{
    public partial class AuthenticationPage : WizardPage
    {
        public AuthenticationPage()
        {
            InitializeComponent();

            // Setting Checked raises m_option_CheckedChanged, which enables the matching panel.
            // Stored SQL credentials are loaded only when SQL authentication was the saved choice.
            m_sqlOption.Checked = AuditServerSettings.IsUseSqlAuthentication;
            if (m_sqlOption.Checked)
            {
                m_sqlLogin.Text = AuditServerSettings.SqlLoginName;
                m_sqlPassword.SecurePassword = AuditServerSettings.SqlPassword;
            }
            m_windowsLogin.Text = SystemInfo.GetComputerAccountName();
        }

        internal bool WindowsAuthenticationEnabled
        {
            get
            {
                return m_windowsOption.Enabled;
            }
            set
            {
                m_windowsOption.Enabled = value;
                // When Windows authentication becomes available, it is selected only if no SQL
                // login has been typed, so a login the user already entered is kept. When it is
                // unavailable, SQL authentication is forced.
                if (m_windowsOption.Enabled)
                {
                    m_description.Text = Resources.REPORTING_CONFIG_ANY_AUTHENTICATION;

                    if (String.IsNullOrEmpty(m_sqlLogin.Text))
                    {
                        m_windowsOption.Checked = true;
                    }
                }
                else
                {
                    m_description.Text = Resources.REPORTING_CONFIG_CANNOT_USE_WIN_AUTHENTICATION;
                    m_sqlOption.Checked = true;
                }
            }
        }

        internal bool IsWindowsAuthentication
        {
            get
            {
                return m_windowsOption.Checked;
            }
        }

        internal String LoginName
        {
            get
            {
                return IsWindowsAuthentication ? m_windowsLogin.Text : m_sqlLogin.Text;
            }
        }

        internal SecureString SqlPassword
        {
            get
            {
                // Null under Windows authentication. IsValid and the Test Connection button treat
                // a null password as missing.
                return IsWindowsAuthentication ? null : m_sqlPassword.SecurePassword;
            }
        }

        internal Boolean ShowTestConnection
        {
            get
            {
                return m_testConnection.Visible;
            }
            set
            {
                m_testConnection.Visible = value;
            }
        }

        internal String ServerName
        {
            get;
            set;
        }

        internal String DatabaseName
        {
            get;
            set;
        }

        internal String AdditionalConnectionParameters
        {
            get;
            set;
        }

        public override bool IsValid
        {
            get
            {
                var isValid = true;

                if (!IsWindowsAuthentication)
                {
                    // Example: SQL chosen with login "sa" and no password set gives false, so the
                    // page cannot advance.
                    isValid = !String.IsNullOrEmpty(LoginName) && (SqlPassword != null);
                }

                return isValid;
            }
        }

        private void m_option_CheckedChanged(object sender, EventArgs e)
        {
            m_windowsPanel.Enabled = m_windowsOption.Checked;
            m_sqlPanel.Enabled = m_sqlOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_sqlLogin_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
            RefreshTestConnectionButton();
        }

        private void m_sqlPassword_PasswordChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
            RefreshTestConnectionButton();
        }

        private void RefreshTestConnectionButton()
        {
            // Reads the SQL text box directly, but SqlPassword is null while Windows is checked,
            // so the button stays disabled in that mode.
            m_testConnection.Enabled = !String.IsNullOrEmpty(m_sqlLogin.Text) && (SqlPassword != null);
        }

        internal void TestSqlConnection()
        {
            // A copy is passed and then disposed here, so the SecureString held by the password
            // box stays usable after the test.
            using (var passwordCopy = SqlPassword != null ? SqlPassword.Copy() : null)
            using (var connection = DatabaseHelpers.GetSqlConnection(
                                      ServerName, null,
                                      LoginName, passwordCopy,
                                      null,
                                      true, true, true, 300,
                                      AdditionalConnectionParameters))
            {
                // Opening the connection is the whole test. Any failure comes back as an exception
                // to the caller.
                connection.Open();
            }
        }

        private void m_testConnection_Click(object sender, EventArgs e)
        {
            try
            {
                TestSqlConnection();
                MessageBox.ShowInformation(Resources.REPORTING_CONFIG_TEST_CONNECTION_SUCCEED);
            }
            catch (SqlException ex)
            {
                // Only SqlException is turned into an error message. Other exceptions leave the
                // click handler unhandled.
                MessageBox.ShowError(ExceptionHandler.GetException(ex).Message);
            }
        }
    }
}
