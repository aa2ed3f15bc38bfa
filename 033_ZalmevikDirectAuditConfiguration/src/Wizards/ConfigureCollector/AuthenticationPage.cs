/*
 * Two collector-wizard pages. The first lets the user choose Windows or SQL Server authentication
 * for the Audit Store database and can open a test connection. The second collects a listening
 * port and an optional SSL port. Each constructor builds its controls through InitializeComponent
 * before loading values from CollectorSettings. Edits are reported through StateChangedHandler so
 * the wizard can re-read IsValid. ServerName, DatabaseName and AdditionalConnectionParameters are
 * supplied by the caller and passed on to the connection that TestSqlConnection opens.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureCollector
{
#region Wizard Pages

#region Authentication Page
    /// <summary>
    /// Authenciation page in CC wizard
    /// </summary>
    public class AuthenticationPage : WizardPage
    {
        /// <summary>
        /// One limit serves as both the login box's MaxLength and the length check in
        /// IsValidateSqlLoginName, so both rules stay in step.
        /// </summary>
        private const int MaxSqlLoginNameLength = 128;

        /// <summary>
        /// Backing store for ServerName; the ServerName setter also rewrites the Windows login box.
        /// </summary>
        private string m_serverName;

        private IContainer components;
        private Panel m_sqlPanel;
        private TextBox m_sqlLogin;
        private Label label1;
        private Label label2;
        private Panel m_windowsPanel;
        private Label label8;
        private TextBox m_windowsLogin;
        private Label m_description;
        private RadioButton m_windowsOption;
        private RadioButton m_sqlOption;
        private PasswordTextBox m_sqlPassword;
        private Button m_testConnection;

        /// <summary>
        /// Constructor
        /// </summary>
        public AuthenticationPage()
        {
            InitializeComponent();

            // Both radio buttons sit in m_mainPanel, so checking the SQL option unchecks the
            // Windows option (checked by default in the designer). It also fires
            // m_option_CheckedChanged, which enables the SQL panel.
            if (CollectorSettings.IsUseSqlAuthentication)
            {
                m_sqlOption.Checked = true;
            }
            if (m_sqlOption.Checked)
            {
                StringBuilder errMsg = new StringBuilder();
                // A stored login that is empty or fails validation clears both fields, so the user
                // must enter it again. A null password also keeps IsValid false until one is
                // typed.
                if (String.IsNullOrEmpty(CollectorSettings.SqlLoginName) ||
                    !IsValidateSqlLoginName(CollectorSettings.SqlLoginName, errMsg))
                {
                    m_sqlLogin.Text = String.Empty;
                    m_sqlPassword.SecurePassword = null;
                }
                else
                {
                    m_sqlLogin.Text = CollectorSettings.SqlLoginName;
                    m_sqlPassword.SecurePassword = CollectorSettings.SqlPassword.ConvertToSecureString(null);
                }
            }
            // This is the default Windows identity; setting ServerName later replaces it.
            m_windowsLogin.Text = SystemInfo.GetComputerAccountName();
        }

        private bool IsValidateSqlLoginName(string loginName, StringBuilder msg)
        {
            if (loginName.Length > MaxSqlLoginNameLength)
            {
                msg.Append("SQL login name is too long.");
                return false;
            }
            if (loginName.Contains('\\'))
            {
                msg.AppendFormat("SQL login name '{0}' contains backslash character!", loginName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The getter reports whether the Windows option can be picked, not whether it is checked.
        /// Enabling it selects Windows only when no SQL login has been typed, so an entered login
        /// keeps SQL selected. Disabling it forces the SQL option.
        /// </summary>
        internal bool WindowsAuthenticationEnabled
        {
            get
            {
                 return m_windowsOption.Enabled;
            }

            set 
            {
                m_windowsOption.Enabled = value;
                if (m_windowsOption.Enabled)
                {
                    m_description.Text = Resources.COLLECTOR_CONFIG_ANY_AUTHENTICATION;
                    if (String.IsNullOrEmpty(m_sqlLogin.Text))
                    {
                        m_windowsOption.Checked = true;
                    }
                }
                else
                {
                    m_description.Text = Resources.COLLECTOR_CONFIG_CANNOT_USE_WIN_AUTHENTICATION;
                    m_sqlOption.Checked = true;
                }
            }
        }

        internal bool IsWindowsAuthentication
        {
            get { return m_windowsOption.Checked; }
        }

        /// <summary>
        /// Under Windows authentication this returns the read-only account text set by the
        /// constructor or ServerName, not something the user typed.
        /// </summary>
        internal string LoginName
        {
            get
            {
                if (IsWindowsAuthentication)
                {
                    return m_windowsLogin.Text;
                }
                else
                {
                    return m_sqlLogin.Text;
                }
            }
        }

        internal SecureString SqlPassword
        {
            get
            {
                // Null under Windows authentication, which TestSqlConnection then passes on as the
                // password argument.
                return IsWindowsAuthentication ? null : m_sqlPassword.SecurePassword;
            }
        }

        internal bool ShowTestConnection
        {
            get { return m_testConnection.Visible; }
            set { m_testConnection.Visible = value; }
        }

        internal string ServerName
        {
            get { return m_serverName; }
            set 
            {  
                // A non-empty local server name shows the LocalSystem account name, translated
                // from its SID. Any other value, including null or empty, falls back to the
                // computer account.
                m_serverName = value; 

                // The default SQL Server instance name on local machine is 
                // quite different with remote machine. 
                if (!string.IsNullOrEmpty(value) && ServerInstance.IsLocalServer(value))
                {
                    // use the local system account name instead
                    m_windowsLogin.Text = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
                }
                else
                {
                    m_windowsLogin.Text = Zalmevik.Garratia.SystemInfo.GetComputerAccountName();
                }
            }
        }

        internal string DatabaseName { get; set; }

        internal string AdditionalConnectionParameters { get; set; }

        public override bool IsValid
        {
            get
            {
                bool valid = true;
                if (!IsWindowsAuthentication)
                {
                    // Windows authentication is always valid. SQL authentication needs a non-empty
                    // login and a non-null password object.
                    valid = !String.IsNullOrEmpty(LoginName) && (SqlPassword != null);
                }
                return valid;
            }        
        }

        /// <summary>
        /// Both radio buttons share this handler. A switch raises CheckedChanged on the button
        /// being cleared and on the one being set, so the panels are toggled and
        /// StateChangedHandler runs twice.
        /// </summary>
        private void m_option_CheckedChanged(object sender, EventArgs e)
        {
            m_windowsPanel.Enabled = m_windowsOption.Checked;
            m_sqlPanel.Enabled = m_sqlOption.Checked;

            StateChangedHandler(sender, e);
        }

        private void m_sqlLogin_TextChanged(object sender, EventArgs e)
        {
            StringBuilder msg = new StringBuilder();
            // Clearing the text re-enters this handler with an empty string. That passes
            // validation, so StateChangedHandler and RefreshTestConnectionButton still run even
            // though this call returns early.
            if (!IsValidateSqlLoginName(m_sqlLogin.Text, msg))
            {
                MessageBox.ShowError(msg.ToString());
                m_sqlLogin.Text = String.Empty;
                return;
            }
            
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
            // SqlPassword is null under Windows authentication, so this check also fails then. It
            // is recomputed only on login or password edits.
            m_testConnection.Enabled = !String.IsNullOrEmpty(m_sqlLogin.Text) && SqlPassword != null;
        }

        /// <summary>
        /// Opens and closes a connection with the page's current values. Any exception from
        /// GetSqlConnection or Open reaches the caller.
        /// </summary>
        internal void TestSqlConnection()
        {
            // Generate o copy of the AuthenticationXFormSecureString to pass to the Sql connection, 
            // then we can dispose it without worrying about the original.
            using (SecureString xFormSecureString = SqlPassword == null ? null : SqlPassword.Copy())
            using (SqlConnection conn = DatabaseHelpers.GetSqlConnection(ServerName, DatabaseName, LoginName, xFormSecureString, 
                null, true, true, true, 300, AdditionalConnectionParameters))
            {
                // Opening is the whole test; the using block closes and disposes the connection
                // straight after.
                conn.Open();
            }
        }

        private void m_testConnection_Click(object sender, EventArgs e)
        {
            // Only SqlException is caught here; any other exception from TestSqlConnection leaves
            // this handler.
            try
            {
                TestSqlConnection();
                MessageBox.ShowInformation(Resources.COLLECTOR_CONFIG_TEST_CONNECTION_SUCCEED);
            }
            catch (SqlException ex)
            {
                MessageBox.ShowError(ExceptionHandler.GetException(ex).Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the page in code. The Windows option starts checked, the SQL panel and Test
        /// Connection button start disabled, and both radio buttons share one CheckedChanged
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            m_sqlPanel = new Panel();
            m_sqlPassword = new PasswordTextBox();
            m_sqlLogin = new TextBox();
            label1 = new Label();
            label2 = new Label();
            m_windowsPanel = new Panel();
            label8 = new Label();
            m_windowsLogin = new TextBox();
            m_description = new Label();
            m_windowsOption = new RadioButton();
            m_sqlOption = new RadioButton();
            m_testConnection = new Button();
            panel3.SuspendLayout();
            panel2.SuspendLayout();
            ((ISupportInitialize)m_headerIcon).BeginInit();
            m_headerPanel.SuspendLayout();
            m_mainPanel.SuspendLayout();
            m_sqlPanel.SuspendLayout();
            m_windowsPanel.SuspendLayout();
            SuspendLayout();
            //
            // panel3
            //
            m_helpProvider.SetShowHelp(panel3, false);
            //
            // panel2
            //
            m_helpProvider.SetShowHelp(panel2, false);
            //
            // m_headerDescription
            //
            m_helpProvider.SetShowHelp(m_headerDescription, false);
            m_headerDescription.Text = "Select the authentication type to authenticate with Audit Store database.";
            //
            // m_headerIcon
            //
            m_helpProvider.SetShowHelp(m_headerIcon, false);
            //
            // m_headerTitle
            //
            m_helpProvider.SetShowHelp(m_headerTitle, false);
            m_headerTitle.Size = new Size(122, 13);
            m_headerTitle.Text = "Authentication Type";
            //
            // m_headerPanel
            //
            m_helpProvider.SetShowHelp(m_headerPanel, false);
            //
            // m_mainPanel
            //
            m_mainPanel.Controls.Add(m_sqlPanel);
            m_mainPanel.Controls.Add(m_windowsPanel);
            m_mainPanel.Controls.Add(m_description);
            m_mainPanel.Controls.Add(m_windowsOption);
            m_mainPanel.Controls.Add(m_sqlOption);
            m_helpProvider.SetShowHelp(m_mainPanel, false);
            m_mainPanel.TabIndex = 0;
            //
            // m_sqlPanel
            //
            m_sqlPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_sqlPanel.Controls.Add(m_testConnection);
            m_sqlPanel.Controls.Add(m_sqlPassword);
            m_sqlPanel.Controls.Add(m_sqlLogin);
            m_sqlPanel.Controls.Add(label1);
            m_sqlPanel.Controls.Add(label2);
            m_sqlPanel.Enabled = false;
            m_sqlPanel.Location = new Point(27, 127);
            m_sqlPanel.Name = "m_sqlPanel";
            m_sqlPanel.Size = new Size(397, 86);
            m_sqlPanel.TabIndex = 4;
            //
            // m_sqlPassword
            //
            m_sqlPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_sqlPassword.Location = new Point(100, 29);
            m_sqlPassword.Name = "m_sqlPassword";
            m_sqlPassword.Size = new Size(297, 20);
            m_sqlPassword.TabIndex = 3;
            m_sqlPassword.PasswordChanged += new EventHandler(m_sqlPassword_PasswordChanged);
            //
            // m_sqlLogin
            //
            m_sqlLogin.MaxLength = MaxSqlLoginNameLength;
            m_sqlLogin.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_sqlLogin.Location = new Point(100, 3);
            m_sqlLogin.Name = "m_sqlLogin";
            m_sqlLogin.Size = new Size(297, 20);
            m_sqlLogin.TabIndex = 1;
            m_sqlLogin.TextChanged += new EventHandler(m_sqlLogin_TextChanged);
            //
            // label1
            //
            label1.AutoSize = true;
            label1.ImeMode = ImeMode.NoControl;
            label1.Location = new Point(-3, 33);
            label1.Name = "label1";
            label1.Size = new Size(56, 13);
            label1.TabIndex = 2;
            label1.Text = "&Password:";
            //
            // label2
            //
            label2.AutoSize = true;
            label2.ImeMode = ImeMode.NoControl;
            label2.Location = new Point(-3, 6);
            label2.Name = "label2";
            label2.Size = new Size(65, 13);
            label2.TabIndex = 0;
            label2.Text = "&Login name:";
            //
            // m_windowsPanel
            //
            m_windowsPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_windowsPanel.Controls.Add(label8);
            m_windowsPanel.Controls.Add(m_windowsLogin);
            m_windowsPanel.Location = new Point(27, 69);
            m_windowsPanel.Name = "m_windowsPanel";
            m_windowsPanel.Size = new Size(397, 26);
            m_windowsPanel.TabIndex = 2;
            //
            // label8
            //
            label8.AutoSize = true;
            label8.ImeMode = ImeMode.NoControl;
            label8.Location = new Point(-3, 6);
            label8.Name = "label8";
            label8.Size = new Size(55, 13);
            label8.TabIndex = 0;
            label8.Text = "Computer:";
            //
            // m_windowsLogin
            //
            m_windowsLogin.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_windowsLogin.Location = new Point(100, 3);
            m_windowsLogin.Name = "m_windowsLogin";
            m_windowsLogin.ReadOnly = true;
            m_windowsLogin.Size = new Size(297, 20);
            m_windowsLogin.TabIndex = 1;
            //
            // m_description
            //
            m_description.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_description.ImeMode = ImeMode.NoControl;
            m_description.Location = new Point(8, 0);
            m_description.Name = "m_description";
            m_description.Size = new Size(434, 46);
            m_description.TabIndex = 0;
            m_description.Text = "Collector can use either Windows Authentication or SQL Server Authentication to authenticate with the Audit Store database. Please specify the authentication type and provide related information.";
            //
            // m_windowsOption
            //
            m_windowsOption.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_windowsOption.AutoSize = true;
            m_windowsOption.Checked = true;
            m_windowsOption.ImeMode = ImeMode.NoControl;
            m_windowsOption.Location = new Point(11, 49);
            m_windowsOption.Name = "m_windowsOption";
            m_windowsOption.Size = new Size(139, 17);
            m_windowsOption.TabIndex = 1;
            m_windowsOption.TabStop = true;
            m_windowsOption.Text = "&Windows authentication";
            m_windowsOption.UseVisualStyleBackColor = true;
            m_windowsOption.CheckedChanged += new EventHandler(m_option_CheckedChanged);
            //
            // m_sqlOption
            //
            m_sqlOption.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_sqlOption.AutoSize = true;
            m_sqlOption.ImeMode = ImeMode.NoControl;
            m_sqlOption.Location = new Point(11, 104);
            m_sqlOption.Name = "m_sqlOption";
            m_sqlOption.Size = new Size(148, 17);
            m_sqlOption.TabIndex = 3;
            m_sqlOption.TabStop = true;
            m_sqlOption.Text = "&SQL Server authentication";
            m_sqlOption.UseVisualStyleBackColor = true;
            m_sqlOption.CheckedChanged += new EventHandler(m_option_CheckedChanged);
            //
            // m_testConnection
            //
            m_testConnection.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_testConnection.Location = new Point(287, 55);
            m_testConnection.Name = "m_testConnection";
            m_testConnection.Size = new Size(110, 23);
            m_testConnection.TabIndex = 4;
            m_testConnection.Text = "Test Connection";
            m_testConnection.UseVisualStyleBackColor = true;
            m_testConnection.Click += new EventHandler(m_testConnection_Click);
            m_testConnection.Enabled = false;
            //
            // AuthenticationPage
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Description = "Select the authentication type to authenticate with Audit Store database.";
            Name = "AuthenticationPage";
            m_helpProvider.SetShowHelp(this, false);
            Title = "Authentication Type";
            panel3.ResumeLayout(false);
            panel2.ResumeLayout(false);
            ((ISupportInitialize)m_headerIcon).EndInit();
            m_headerPanel.ResumeLayout(false);
            m_headerPanel.PerformLayout();
            m_mainPanel.ResumeLayout(false);
            m_mainPanel.PerformLayout();
            m_sqlPanel.ResumeLayout(false);
            m_sqlPanel.PerformLayout();
            m_windowsPanel.ResumeLayout(false);
            m_windowsPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
#endregion
#region Port Number Page

    /// <summary>
    /// Port number page in CC wizard and CA wizard
    /// </summary>
    public class PortNumberPage : WizardPage
    {
        private IContainer components;
        private Label label1;
        private TextBox m_port;
        private TextBox m_sslPort;
        private Label label2;

        /// <summary>
        /// Constructor
        /// </summary>
        public PortNumberPage()
        {
            // Controls must exist before the constructor sets their Text; each assignment also
            // raises TextChanged and so StateChangedHandler.
            InitializeComponent();

            m_port.Text = CollectorSettings.PortNumber.ToString(CultureInfo.CurrentCulture);
            m_sslPort.Text =
                CollectorSettings.SSLPortNumber.ToString(CultureInfo.CurrentCulture);

            // When SSL traffic is not allowed or IsCJoined is false, the SSL box is zeroed and
            // hidden. Otherwise a stored 0 counts as unset and is replaced by the registry
            // default.
            if (!CollectorSettings.AllowSSLTraffic ||
                !ZalmevikClientHelper.IsCJoined)
            {
                m_sslPort.Text = "0";
                m_sslPort.Visible = false;
                label2.Visible = false;
            }
            else
            {
                // set default value if not set
                if (m_sslPort.Text == "0")
                {
                    m_sslPort.Text =
                        RegistrySchema.Collector.SSL_PORT_NUMBER_DEFAULT.ToString();
                }
            }
        }

        /// <summary>
        /// Check page validity.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                int res;
                int sslAgentPortValue;


                // The main port must parse as an int. The SSL port is checked only while its box
                // is Enabled, not merely Visible, and must parse and differ from the main port;
                // for example, 1000 and 1000 fail. No range check is made, so any Int32 passes.
                return (int.TryParse(m_port.Text.Trim(), out res) && 
                        (! m_sslPort.Enabled || 
                         (int.TryParse(m_sslPort.Text.Trim(), out sslAgentPortValue) && 
                          sslAgentPortValue != res)));
            }
        }

        internal int PortNumber
        {
            get 
            {
                // Convert.ToInt32 throws on text that IsValid would reject, so check IsValid
                // before reading this.
                return Convert.ToInt32(
                    m_port.Text.Trim(),
                    CultureInfo.CurrentCulture);
            }
        }

        internal int SSLPortNumber
        {
            get
            {
                // A disabled SSL box yields 0 whatever its text holds.
                if (!m_sslPort.Enabled)
                {
                    return 0;
                }

                return Convert.ToInt32(
                    m_sslPort.Text.Trim(),
                    CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Write-only. It drives the Enabled checks in IsValid and SSLPortNumber.
        /// </summary>
        internal bool UseCloudInstallation
        {
            set
            {
                m_sslPort.Enabled = value;
                label2.Enabled = value;
            }
        }

        private void m_port_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_port_KeyPress(object sender, KeyPressEventArgs e)
        {
            ValidationEvents.NumberKeyPressHandler(sender, e);
        }

        /// <summary>
        /// This handler and the matching resource keys use the m_cloudAgentsPort name but are
        /// attached to m_sslPort.
        /// </summary>
        private void m_cloudAgentsPort_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_cloudAgentsPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            ValidationEvents.NumberKeyPressHandler(sender, e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, layout and help flags come from the page's resources by control-name key. The SSL
        /// box is read under the "m_cloudAgentsPort" keys, so those keys must stay as they are if
        /// the field is renamed.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PortNumberPage));
            label1 = new Label();
            m_port = new TextBox();
            label2 = new Label();
            m_sslPort = new TextBox();
            panel3.SuspendLayout();
            panel2.SuspendLayout();
            ((ISupportInitialize)m_headerIcon).BeginInit();
            m_headerPanel.SuspendLayout();
            m_mainPanel.SuspendLayout();
            SuspendLayout();
            //
            // panel3
            //
            m_helpProvider.SetShowHelp(panel3, (bool)resources.GetObject("panel3.ShowHelp"));
            //
            // panel2
            //
            m_helpProvider.SetShowHelp(panel2, (bool)resources.GetObject("panel2.ShowHelp"));
            //
            // m_headerDescription
            //
            m_helpProvider.SetShowHelp(m_headerDescription, (bool)resources.GetObject("m_headerDescription.ShowHelp"));
            resources.ApplyResources(m_headerDescription, "m_headerDescription");
            //
            // m_headerIcon
            //
            m_helpProvider.SetShowHelp(m_headerIcon, (bool)resources.GetObject("m_headerIcon.ShowHelp"));
            //
            // m_headerTitle
            //
            m_helpProvider.SetShowHelp(m_headerTitle, (bool)resources.GetObject("m_headerTitle.ShowHelp"));
            resources.ApplyResources(m_headerTitle, "m_headerTitle");
            //
            // m_headerPanel
            //
            m_helpProvider.SetShowHelp(m_headerPanel, (bool)resources.GetObject("m_headerPanel.ShowHelp"));
            //
            // m_mainPanel
            //
            m_mainPanel.Controls.Add(m_sslPort);
            m_mainPanel.Controls.Add(label2);
            m_mainPanel.Controls.Add(m_port);
            m_mainPanel.Controls.Add(label1);
            m_helpProvider.SetShowHelp(m_mainPanel, (bool)resources.GetObject("m_mainPanel.ShowHelp"));
            resources.ApplyResources(m_mainPanel, "m_mainPanel");
            //
            // label1
            //
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            //
            // m_port
            //
            resources.ApplyResources(m_port, "m_port");
            m_port.Name = "m_port";
            m_port.TextChanged += new EventHandler(m_port_TextChanged);
            m_port.KeyPress += new KeyPressEventHandler(m_port_KeyPress);
            //
            // label2
            //
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            m_helpProvider.SetShowHelp(label2, (bool)resources.GetObject("label2.ShowHelp"));
            //
            // m_cloudAgentsPort
            //
            resources.ApplyResources(m_sslPort, "m_cloudAgentsPort");
            m_sslPort.Name = "m_cloudAgentsPort";
            m_helpProvider.SetShowHelp(m_sslPort, (bool)resources.GetObject("m_cloudAgentsPort.ShowHelp"));
            m_sslPort.TextChanged += new EventHandler(m_cloudAgentsPort_TextChanged);
            m_sslPort.KeyPress += new KeyPressEventHandler(m_cloudAgentsPort_KeyPress);
            //
            // PortNumberPage
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Description = "Enter the port number.";
            Name = "PortNumberPage";
            m_helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            Title = "Listening Port";
            panel3.ResumeLayout(false);
            panel2.ResumeLayout(false);
            ((ISupportInitialize)m_headerIcon).EndInit();
            m_headerPanel.ResumeLayout(false);
            m_headerPanel.PerformLayout();
            m_mainPanel.ResumeLayout(false);
            m_mainPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
#endregion
}
#endregion
