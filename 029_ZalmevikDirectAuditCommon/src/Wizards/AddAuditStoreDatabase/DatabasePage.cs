/*
 * Wizard page where the user either names a new audit store database or picks an existing one on a
 * SQL Server, and that choice is checked when Next is pressed. The constructor passes the provider
 * and connection to the existing-database list, and setting FqdnServerName tells that list which
 * server to browse. On Load the set-active option starts loading, and the page counts as valid
 * only after that load reports back and a name is present. Next runs ValidateDatabase, which
 * records a task type (CreateDatabase, InsertSchema or AddDatabase) and throws on any problem.
 * Permission-type failures only clear HasPermission, while any other error cancels the step and is
 * shown to the user.
 */
#region

using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;

#endregion

namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
    public class DatabasePage : WizardPage
    {
        private Provider m_provider;
        protected Connection m_connection;
        /// <summary>
        /// Set by the Next handler: true only when ValidateDatabase finished without throwing,
        /// false when it failed for one of the permission-type reasons.
        /// </summary>
        private bool m_hasPermission;
        /// <summary>
        /// Assigned inside ValidateDatabase before that branch's checks run, so it still holds the
        /// chosen branch when a check throws.
        /// </summary>
        private DatabaseTaskType m_taskType;
        private int m_auditStoreId;
        /// <summary>
        /// Set once the set-active option reports its load result, even a failed one. Until then
        /// IsValid stays false.
        /// </summary>
        private bool m_setActiveDatabaseOptionLoaded;
        private string m_fqdnServerName;

        private IContainer components;
        private Panel m_createPanel;
        private TextBox m_database;
        private Label label2;
        private Label label3;
        private Panel m_existPanel;
        protected DatabaseList m_existingDatabase;
        private Label label4;
        private RadioButton m_createOption;
        private RadioButton m_existOption;
        private SetActiveDatabaseOption m_setActiveDatabaseOption;

        public DatabasePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These assignments must follow InitializeComponent, because the designer code resets the
        /// list's MaxLength, Provider, Connection, DatabaseType and CheckDatabaseGuid to defaults.
        /// New names are capped at 123 characters, while an existing name may be up to 128.
        /// </summary>
        public DatabasePage(Provider provider, Connection connection, int auditStoreId)
        {
            InitializeComponent();
            m_auditStoreId = auditStoreId;
            m_provider = provider;
            m_connection = connection;
            m_database.MaxLength = 123;
            m_existingDatabase.MaxLength = 128;
            m_existingDatabase.DatabaseType = DatabaseType.AuditStoreDatabase;
            m_existingDatabase.Provider = provider;
            m_existingDatabase.Connection = connection;
            m_existingDatabase.CheckDatabaseGuid = true;
        }

        #region Wizard Page

        /// <summary>
        /// Both conditions are needed. For example, a typed name while the set-active option is
        /// still loading leaves the page invalid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return DatabaseName.Length > 0 && m_setActiveDatabaseOptionLoaded;
            }
        }

        public string FqdnServerName
        {
            get
            {
                return m_fqdnServerName;
            }
            set
            {
                // Also forwarded to the existing-database list so it browses the same server.
                m_fqdnServerName = value;
                m_existingDatabase.ServerName = m_fqdnServerName;
            }
        }

        public string DatabaseName
        {
            get
            {
                // Only the typed name is trimmed; the selected item from the list is returned as
                // is.
                return (m_createOption.Checked ? m_database.Text.Trim() : m_existingDatabase.SelectedItem);
            }
        }

        public bool HasPermission
        {
            get
            {
                return m_hasPermission;
            }
        }

        public DatabaseTaskType TaskType
        {
            get
            {
                return m_taskType;
            }
        }

        /// <summary>
        /// Only settable from outside. It is passed to the create and schema permission checks.
        /// </summary>
        public bool IsAwsRdsSqlServer { private get; set; }

        public string AdditionalConnectionParameters { get; set; }

        public bool SetActive
        {
            get
            {
                return m_setActiveDatabaseOption.Checked;
            }
        }

        public void SetDefaultDatabaseName(string name)
        {
            // Invalid characters are stripped first, then the result is cut to the text box limit.
            // A name that is 130 characters after stripping keeps its first 123.
            string validName = Validation.RemoveInvalidChars(name);
            if (validName.Length > m_database.MaxLength)
            {
                validName = validName.Substring(0, m_database.MaxLength);
            }
            m_database.Text = validName;
        }

        /// <summary>
        /// Checks run in a fixed order: name syntax, then the right to manage this audit store's
        /// databases (only when a connection exists), then the branch for the selected option. Each
        /// failure surfaces as an exception rather than a return value.
        /// </summary>
        public void ValidateDatabase(string username, string password)
        {
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(FqdnServerName, DatabaseName, username, password, AdditionalConnectionParameters);
            Validation.ValidateDatabaseName(DatabaseName);
            if (m_connection != null)
            {
                ValidateManageDatabase();
            }
            // Creating requires that no database with this name exists yet and that the user may
            // create one.
            if (m_createOption.Checked)
            {
                m_taskType = DatabaseTaskType.CreateDatabase;
                if (Validation.DatabaseExists(info))
                {
                    throw new DirectAuditException(Resources.ERROR_DATABASE_ALREADY_EXISTS);
                }
                Validation.ValidateCreateDatabasePermission(info, IsAwsRdsSqlServer);

                bool mixedMode = false;
                Account account = null;
                try
                {
                    // Only an outgoing account that uses SQL authentication needs the server's
                    // authentication mode checked. Any exception in this block, including while
                    // loading the account, is logged and leaves mixedMode false, so it never
                    // blocks creation.
                    account = m_connection.LoadInstall().GetManagementDatabase(m_connection.DatabaseId).OutgoingAccount;
                    if (!account.IsWindowsAuthentication)
                    {
                        Log.Verbose("Checking authentication mode of SQL Server {0}.", info.Server);
                        using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(info))
                        using (SqlConnection serverConn = conn.GetServerConnection())
                        {
                            serverConn.Open();
                            // SERVERPROPERTY('IsIntegratedSecurityOnly') returns 1 when the server
                            // accepts Windows authentication only. A non-int result such as null
                            // leaves the flag false.
                            using (SqlCommand command = serverConn.CreateCommand("SELECT SERVERPROPERTY('IsIntegratedSecurityOnly')"))
                            {
                                object o = command.ExecuteScalar();
                                if (o is int)
                                {
                                    mixedMode = (int)o == 1;
                                }
                            }
                        }
                    }
                }

                catch (Exception e)
                {
                    Log.Error("Failed to check authentication mode of SQL Server {0}. {1}", info.Server, e.Message);
                }
                // True here means the server allows only Windows logins while the outgoing account
                // is a SQL login, so the new database could not be reached with it.
                if (mixedMode)
                {
                    throw new DirectAuditException(
                        SafeFormat.Format(
                            Resources.ERROR_AUDIT_STORE_DB_MIXEDMODE_AUTH_NOTSET,
                            info.Server,
                            account != null ? account.UserName : "<Unknown>"));
                }
            }
            else
            {
                // An existing but empty database only needs its schema inserted, so it needs just
                // the schema permission check. A non-empty one becomes AddDatabase and must pass
                // the version and audit store checks.
                m_taskType = DatabaseTaskType.InsertSchema;
                if (!Validation.DatabaseExists(info))
                {
                    throw new DirectAuditException(Resources.ERROR_DATABASE_NOT_FOUND);
                }
                else
                {
                    if (Validation.IsEmptyDatabase(m_connection, info))
                    {
                        Validation.ValidateInsertDatabaseSchemaPermission(info, IsAwsRdsSqlServer);
                        return;
                    }
                    m_taskType = DatabaseTaskType.AddDatabase;
                    DatabaseVersion diff = Validation.ValidateDatabaseVersion(m_connection, info, DatabaseType.AuditStoreDatabase, false);
                    // Only a mismatch against the assembly is rejected here; other reported
                    // differences let validation continue.
                    if (diff.HasDifference(DatabaseVersionDifferenceType.DatabaseVersionMismatchAssembly))
                    {
                        throw new DirectAuditException(Resources.ERROR_DATABASE_VERSION_INCOMPATIBLE);
                    }
                    ValidateAddExistingDatabase(info);

                }

            }
        }

        /// <summary>
        /// Wired to both radio buttons, so one switch fires it twice. The second call repeats the
        /// same panel states harmlessly.
        /// </summary>
        private void m_option_CheckedChanged(object sender, EventArgs e)
        {
            m_createPanel.Enabled = m_createOption.Checked;
            m_existPanel.Enabled = m_existOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_existingDatabase_SelectedItemChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_database_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void DatabasePage_Next(object sender, Wizard.WizardEventArgs args)
        {
            // The wait cursor is restored when the using block ends, on every return path.
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                try
                {
                    // Passing null credentials builds the connection info without a user name or
                    // password.
                    ValidateDatabase(null, null);
                    m_hasPermission = true;
                    return;
                }
                catch (AuthenticationException authenticationException)
                {
                    m_hasPermission = false;
                    Log.Error("Current user do not have enough permission to validate database, error={0}",
                        authenticationException.Message);
                    return;
                }
                catch (UnauthorizedException unauthorizedException)
                {
                    m_hasPermission = false;
                    Log.Error("Current user do not have enough permission to validate database, error={0}",
                        unauthorizedException.Message);
                    return;
                }
                catch (Exception e)
                {
                    // An SSPI failure is detected by comparing the message text with the resource
                    // string, so a differently worded message falls through to the error dialog.
                    if (e is DatabaseConnectDatabaseException || e.Message == Resources.ERROR_GENERATE_SSPI_CONTEXT)
                    {
                        m_hasPermission = false;
                        Log.Error("Current user do not have enough permission to validate database (SSPI Context error), error={0}", e.Message);
                    }
                    else
                    {
                        // Any other failure keeps the wizard on this page.
                        args.Cancel = true;
                        MessageBox.ShowError(e.Message);
                    }
                    return;
                }
            }
        }

        private void ValidateManageDatabase()
        {
            if (!Validation.AllowManageAuditStoreDatabases(m_connection, m_auditStoreId))
            {
                throw new DirectAuditException(Resources.ERROR_ADD_AUDIT_STORE_DB_INSUFFICIENT_RIGHT);
            }
        }

        /// <summary>
        /// Two checks run in sequence. Each wraps a failure in its own resource format, and only
        /// the inner message text is kept.
        /// </summary>
        private void ValidateAddExistingDatabase(ImpersonateConnectionInfo info)
        {
            try
            {
                Validation.ValidateAuditStoreDatabase(m_connection, info);
            }
            catch (DirectAuditException ex)
            {
                throw new DirectAuditException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ERROR_INVALID_AUDIT_STORE_DB, ex.Message));
            }
            try
            {
                Validation.ValidateAddAuditStoreDatabase(m_connection, info);
            }
            catch (DirectAuditException ex)
            {
                throw new DirectAuditException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ERROR_INVALID_ADD_AUDIT_STORE_DB, ex.Message));
            }
        }

        private void DatabasePage_Load(object sender, EventArgs e)
        {
            // Loading finishes later through m_setActiveDatabaseOption_LoadCompleted, which
            // unlocks IsValid.
            m_setActiveDatabaseOption.StartLoad(m_connection, m_auditStoreId);
        }

        private void m_setActiveDatabaseOption_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            m_setActiveDatabaseOptionLoaded = true;
            if (e.Error != null)
            {
                // The error is shown, but the page can still become valid, since the flag was
                // already set.
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
            // Raised like the other input handlers, so the page state is updated after loading.
            StateChangedHandler(sender, e);
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The create option starts checked and the existing-database panel starts disabled, which
        /// matches what m_option_CheckedChanged would set.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_createPanel = new Panel();
            this.m_database = new TextBox();
            this.label2 = new Label();
            this.m_existPanel = new Panel();
            this.m_existingDatabase = new DatabaseList();
            this.label4 = new Label();
            this.m_existOption = new RadioButton();
            this.m_createOption = new RadioButton();
            this.label3 = new Label();
            this.m_setActiveDatabaseOption = new SetActiveDatabaseOption();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_createPanel.SuspendLayout();
            this.m_existPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Enter the SQL Server and database name.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new Size(61, 13);
            this.m_headerTitle.Text = "Database";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_setActiveDatabaseOption);
            this.m_mainPanel.Controls.Add(this.m_createPanel);
            this.m_mainPanel.Controls.Add(this.label3);
            this.m_mainPanel.Controls.Add(this.m_existPanel);
            this.m_mainPanel.Controls.Add(this.m_createOption);
            this.m_mainPanel.Controls.Add(this.m_existOption);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_createPanel
            // 
            this.m_createPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_createPanel.Controls.Add(this.m_database);
            this.m_createPanel.Controls.Add(this.label2);
            this.m_createPanel.Location = new Point(30, 43);
            this.m_createPanel.Name = "m_createPanel";
            this.m_helpProvider.SetShowHelp(this.m_createPanel, true);
            this.m_createPanel.Size = new Size(359, 25);
            this.m_createPanel.TabIndex = 10;
            // 
            // m_database
            // 
            this.m_database.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_database.Location = new Point(94, 2);
            this.m_database.Name = "m_database";
            this.m_helpProvider.SetShowHelp(this.m_database, true);
            this.m_database.Size = new Size(265, 20);
            this.m_database.TabIndex = 3;
            this.m_database.TextChanged += new EventHandler(this.m_database_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ImeMode = ImeMode.NoControl;
            this.label2.Location = new Point(-3, 5);
            this.label2.Name = "label2";
            this.m_helpProvider.SetShowHelp(this.label2, true);
            this.label2.Size = new Size(85, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Database name:";
            // 
            // m_existPanel
            // 
            this.m_existPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_existPanel.Controls.Add(this.m_existingDatabase);
            this.m_existPanel.Controls.Add(this.label4);
            this.m_existPanel.Enabled = false;
            this.m_existPanel.Location = new Point(30, 93);
            this.m_existPanel.Name = "m_existPanel";
            this.m_helpProvider.SetShowHelp(this.m_existPanel, true);
            this.m_existPanel.Size = new Size(359, 28);
            this.m_existPanel.TabIndex = 7;
            // 
            // m_existingDatabase
            // 
            this.m_existingDatabase.AdditionalConnectionParameters = null;
            this.m_existingDatabase.AllowAccessDeniedDatabase = true;
            this.m_existingDatabase.AllowEmptyDatabase = true;
            this.m_existingDatabase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_existingDatabase.CheckDatabaseGuid = false;
            this.m_existingDatabase.Connection = null;
            this.m_existingDatabase.DatabaseType = default(DatabaseType);
            this.m_existingDatabase.IsV1DirectAudit = false;
            this.m_existingDatabase.Location = new Point(94, 3);
            this.m_existingDatabase.MaxLength = 0;
            this.m_existingDatabase.Name = "m_existingDatabase";
            this.m_existingDatabase.Provider = null;
            this.m_existingDatabase.ServerName = null;
            this.m_helpProvider.SetShowHelp(this.m_existingDatabase, true);
            this.m_existingDatabase.Size = new Size(265, 21);
            this.m_existingDatabase.TabIndex = 3;
            this.m_existingDatabase.SelectedItemChanged += new EventHandler(this.m_existingDatabase_SelectedItemChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ImeMode = ImeMode.NoControl;
            this.label4.Location = new Point(-3, 6);
            this.label4.Name = "label4";
            this.m_helpProvider.SetShowHelp(this.label4, true);
            this.label4.Size = new Size(85, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "D&atabase name:";
            // 
            // m_existOption
            // 
            this.m_existOption.AutoSize = true;
            this.m_existOption.ImeMode = ImeMode.NoControl;
            this.m_existOption.Location = new Point(11, 73);
            this.m_existOption.Name = "m_existOption";
            this.m_helpProvider.SetShowHelp(this.m_existOption, true);
            this.m_existOption.Size = new Size(144, 17);
            this.m_existOption.TabIndex = 11;
            this.m_existOption.Text = "&Use an existing database";
            this.m_existOption.UseVisualStyleBackColor = true;
            this.m_existOption.CheckedChanged += new EventHandler(this.m_option_CheckedChanged);
            // 
            // m_createOption
            // 
            this.m_createOption.AutoSize = true;
            this.m_createOption.Checked = true;
            this.m_createOption.ImeMode = ImeMode.NoControl;
            this.m_createOption.Location = new Point(11, 20);
            this.m_createOption.Name = "m_createOption";
            this.m_helpProvider.SetShowHelp(this.m_createOption, true);
            this.m_createOption.Size = new Size(135, 17);
            this.m_createOption.TabIndex = 9;
            this.m_createOption.TabStop = true;
            this.m_createOption.Text = "&Create a new database";
            this.m_createOption.UseVisualStyleBackColor = true;
            this.m_createOption.CheckedChanged += new EventHandler(this.m_option_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImeMode = ImeMode.NoControl;
            this.label3.Location = new Point(8, 0);
            this.label3.Name = "label3";
            this.m_helpProvider.SetShowHelp(this.label3, true);
            this.label3.Size = new Size(336, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Please choose to create a new database or use an existing database.";
            // 
            // m_setActiveDatabaseOption
            // 
            this.m_setActiveDatabaseOption.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_setActiveDatabaseOption.Location = new Point(11, 130);
            this.m_setActiveDatabaseOption.Name = "m_setActiveDatabaseOption";
            this.m_setActiveDatabaseOption.Size = new Size(428, 47);
            this.m_setActiveDatabaseOption.TabIndex = 12;
            this.m_setActiveDatabaseOption.LoadCompleted += new EventHandler<LoadCompletedEventArgs>(this.m_setActiveDatabaseOption_LoadCompleted);
            // 
            // DatabasePage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Description = "Enter the database name.";
            this.Name = "DatabasePage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Database";
            this.Next += new Wizard.WizardEventHandler(this.DatabasePage_Next);
            this.Load += new EventHandler(this.DatabasePage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_createPanel.ResumeLayout(false);
            this.m_createPanel.PerformLayout();
            this.m_existPanel.ResumeLayout(false);
            this.m_existPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
