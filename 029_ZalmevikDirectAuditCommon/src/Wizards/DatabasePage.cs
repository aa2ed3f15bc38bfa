/*
 * Provides a wizard page where the user either names a new database on a chosen SQL Server or
 * picks an existing database from a server's list. The create radio button decides which controls,
 * and which per-side advanced settings (connection parameters and integrity-check flag), the
 * public properties report. On Next, the chosen server name is expanded to an FQDN through the
 * provider's forest, then ValidateDatabase runs with null credentials. It records the task type
 * and whether that check passed. Permission and connect failures only clear HasPermission, while
 * other validation errors keep the user on the page. Subclasses hook in through two virtual
 * validation methods and the protected connection and database list.
 */
extern alias gateway;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;
using Account = Zalmevik.DirectAudit.Common.Logic.Api.DB.Account;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// Database page.
    /// </summary>
    public class DatabasePage : WizardPage
    {
        /// <summary>
        /// Supplies the forest for FQDN resolution and is handed to both server lists when they
        /// start loading.
        /// </summary>
        private Provider m_provider;
        /// <summary>
        /// May be null, as the provider-and-type constructor passes null. When null,
        /// ValidateManageDatabase and the SQL Server login-mode probe are skipped.
        /// </summary>
        protected Connection m_connection;
        private DatabaseType m_databaseType;
        /// <summary>
        /// Assigned only in the Next handler, so it is null until the first resolution succeeds.
        /// ValidateDatabase builds its connection info from this value, not from the raw selection.
        /// </summary>
        private string m_fqdnServerName;
        /// <summary>
        /// Holds the outcome of the last Next-time validation run with null credentials: true only
        /// if ValidateDatabase returned without throwing.
        /// </summary>
        private bool m_hasPermission;
        /// <summary>
        /// Written by ValidateDatabase as CreateDatabase, InsertSchema or AddDatabase. It is set
        /// before the checks that can throw, so after a failure it names the branch that was
        /// reached.
        /// </summary>
        private DatabaseTaskType m_taskType;
        private string m_defaultServerName;
        /// <summary>
        /// The new and existing sides keep separate parameters so switching the radio button does
        /// not lose the other side's values. Empty makes the display property fall back to the
        /// "none" text.
        /// </summary>
        private string m_additionalConnParametersNew = string.Empty;
        private string m_additionalConnParametersExisting = string.Empty;

        /// <summary>
        /// Per-side integrity-check flags, changed only through the matching advanced dialog and
        /// reported by IntegrityCheckEnabled for the active side.
        /// </summary>
        private bool m_integrityCheckEnabledNew = false;
        private bool m_integrityCheckEnabledExisting = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Required designer variable.
         */
        private IContainer components;

        private Label label2;

        private Label label1;

        private Label label3;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief New database name.
         */
        private TextBox m_database;

        private Label label4;

        private Label label5;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Use existing database option.
         */
        private RadioButton m_existOption;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Create new database option.
         */
        private RadioButton m_createOption;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Existing database panel.
         */
        private Panel m_existPanel;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief New database panel.
         */
        private Panel m_createPanel;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Server of the new database.
         */
        private Controls.ServerList m_server;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Server of the existing database.
         */
        private Controls.ServerList m_existingServer;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Existing databases.
         */
        protected Controls.DatabaseList m_existingDatabase;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Advanced button of new database
         */
        private Button m_btnAdvancedNew;

        /** 
         * @ingroup DBpagectrl
         *  
         * @brief Advanced button of existing database
         */
        private Button m_btnAdvancedExisting;

        /// <summary>
        /// Parameterless constructor: it leaves provider, connection, type and default server
        /// unset, and only the other constructors fill them.
        /// </summary>
        public DatabasePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Init the dialog with provider.
        /// </summary>
        /// <param name="provider">Provider info.</param>
        /// <param name="type">Database type.</param>
        public DatabasePage(Provider provider, DatabaseType type)
            : this(provider, null, type, null)
        {
        }

        /// <summary>
        /// Init the dialog with provider.
        /// </summary>
        /// <param name="provider">Provider info.</param>
        public DatabasePage(Provider provider, Connection connection, DatabaseType type)
            : this(provider, connection, type, null)
        {
        }

        /// <summary>
        /// Init the dialog with provider.
        /// </summary>
        /// <param name="provider">Provider info.</param>
        public DatabasePage(Provider provider, Connection connection, DatabaseType type, string defaultServerName)
        {
            // Must run first, because every following line sets a property on a control that
            // InitializeComponent creates.
            InitializeComponent();

            m_provider = provider;
            m_connection = connection;
            // Starting name for a new database; SetDefaultDatabaseName can replace it later.
            m_database.Text = Resources.DEFAULT_PRIMARY_MNGT_DB_NAME;
            m_databaseType = type;
            m_defaultServerName = defaultServerName;

            // Adjust text max length.
            m_database.MaxLength = 123;
            // SetDefaultDatabaseName truncates to the 123 set on the text box just above, so that
            // limit also bounds generated names.
            m_existingDatabase.MaxLength = 128;

            // Load existing databases.
            m_existingDatabase.DatabaseType = type;
            // The database list gets type, provider and connection here, but its server is only
            // set later when the existing-server selection changes.
            m_existingDatabase.Provider = provider;
            m_existingDatabase.Connection = connection;
        }

        #region Properties
        /// <summary>
        /// Valid state.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Checks whichever side is active. Example: create checked with the name "   "
                // trims to "" and gives false.
                return ServerName.Length > 0 && DatabaseName.Length > 0;
            }
        }

        /// <summary>
        /// Fqdn server name.
        /// </summary>
        public string FqdnServerName
        {
            get
            {
                // Null until the Next handler has resolved the server name once.
                return m_fqdnServerName;
            }
        }

        /// <summary>
        /// Server name.
        /// </summary>
        private string ServerName
        {
            get
            {               
                // The create radio button picks which server list answers, mirroring DatabaseName.
                if (m_createOption.Checked)
                {
                    return m_server.SelectedItem;
                }
                else
                {
                    return m_existingServer.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Full name of the database.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                if (m_createOption.Checked)
                {
                    // Trimming makes a whitespace-only name count as empty in IsValid and keeps
                    // surrounding spaces out of validation.
                    return m_database.Text.Trim();
                }
                else
                {
                    // The existing-database selection is returned as is, without trimming.
                    return m_existingDatabase.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Whether we have permissions or not.
        /// </summary>
        public bool HasPermission
        {
            get
            {
                return m_hasPermission;
            }
        }

        /// <summary>
        /// Gets db task type.
        /// </summary>
        public DatabaseTaskType TaskType
        {
            get
            {
                return m_taskType;
            }
        }

        /// <summary>
        /// Expanded server name part of the qualified database name.
        /// </summary>
        private string ExistingFqdnServerName
        {
            get
            {
                string result = m_existingServer.SelectedItem;
                try
                {
                    result = ServerInstance.GetFqdnServerName(m_provider.Forest, result);
                }
                catch (DirectAuditException ex)
                {
                    Log.Error("Error occurs when resolving the FQDN of the server name: {0}, error={1}", result, ex.Message);
                }

                return result;
            }
        }

        /// <summary>
        /// Additional connection parameters for checking or creating a database.
        /// </summary>
        public string AdditionalConnectionParameters
        {
            get
            {
                // Follows the active radio button, so the existing side's parameters are ignored
                // while create is checked.
                if (m_createOption.Checked)
                {
                    return m_additionalConnParametersNew;
                }
                else
                {
                    return m_additionalConnParametersExisting;
                }
            }
        }

        /// <summary>
        /// Should we run DBIntegrityCheckStored when we create a database?
        /// </summary>
        public bool IntegrityCheckEnabled
        {
            get
            {
                // Same side selection as AdditionalConnectionParameters: each side keeps its own
                // flag.
                if(m_createOption.Checked)
                {
                    return m_integrityCheckEnabledNew;
                }
                else
                {
                    return m_integrityCheckEnabledExisting;
                }
            }
        }


        /// <summary>
        /// Additional connection parameters for checking or creating a database for display propose.
        /// </summary>
        public string AdditionalConnectionParametersDisplayName
        {
            get
            {
                // An empty or null parameter string shows the resource "none" text instead.
                if (!string.IsNullOrEmpty(AdditionalConnectionParameters))
                {
                    return AdditionalConnectionParameters;
                }
                else
                {
                    return Resources.STRING_NONE;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Set default new database name.
        /// </summary>
        /// <param name="name">Default database name.</param>
        public void SetDefaultDatabaseName(string name)
        {
            // Remove invalid chars.
            string newName = Validation.RemoveInvalidChars(name);

            // Adjust length (due to removing invalid chars it may have changed).
            if (newName.Length > m_database.MaxLength)
            {
                // Checked after RemoveInvalidChars because the cleaned string is what must fit.
                // Example: 130 characters left after cleaning keeps the first 123.
                newName = newName.Substring(0, m_database.MaxLength);
            }

            // Assigning Text raises TextChanged, which runs the page's state-change notification.
            m_database.Text = newName;
        }
        
        /// <summary>
        /// Hook for subclasses, called from ValidateDatabase only when a connection exists and
        /// before the create/existing branch. The base version does nothing, and an exception
        /// thrown here aborts validation.
        /// </summary>
        protected virtual void ValidateManageDatabase()
        {
        }

        /// <summary>
        /// Hook called only for an existing, non-empty database after its version check passes. It
        /// receives the same connection info used for the earlier checks.
        /// </summary>
        protected virtual void ValidateAddExistingDatabase(ImpersonateConnectionInfo info)
        {
        }

        /// <summary>
        /// Validate the database.
        /// </summary>
        /// <param name="username">User name.</param>
        /// <param name="password">Password.</param>
        public void ValidateDatabase(string username, string password)
        {
            // Uses FqdnServerName, so the Next handler (or a caller that sets it) must resolve the
            // server first. The Next handler passes null for both credentials.
            ImpersonateConnectionInfo info = new ImpersonateConnectionInfo(FqdnServerName, DatabaseName, username, password, AdditionalConnectionParameters);
            
            // Server and name checks come first and apply to both the create and existing
            // branches.
            Validation.ValidateServer(info, false);
            Validation.ValidateDatabaseName(DatabaseName);

            // A subclass's management check runs only when this page was given a connection.
            if (m_connection != null)
            {
                ValidateManageDatabase();
            }
            
            if (m_createOption.Checked)
            {
                // Set before the existence check, so TaskType reads CreateDatabase even when a
                // later check throws.
                m_taskType = DatabaseTaskType.CreateDatabase;

                // Creation requires that no database with this name exists on the server yet.
                if (Validation.DatabaseExists(info))
                {
                    throw new DirectAuditException(Resources.ERROR_DATABASE_ALREADY_EXISTS);
                }
                else
                {
                    // Check if the current user has the correct permission to create a new database.
                    Validation.ValidateCreateDatabasePermission(info, false);

                    // Check if the account uses SQL Server authentication while the SQL Server
                    // only allows Windows Authentication instead of Mixed Mode.
                    // Only need to do this when creating a new database.
                    bool serverAuthentication = false;
                    // Stays null unless the gateway account is loaded below. The error message
                    // substitutes "<Unknown>" when it is null.
                    Account dgAccount = null; // Account that DCS uses to access the mngt/audit store database.
                    // m_taskType was just set to CreateDatabase, so the database type and the
                    // connection decide this test. The login mode probe runs only for a management
                    // database added to an installation, because only then is there a connection to
                    // read the gateway's outgoing account from; a new installation has none yet.
                    if (m_taskType == DatabaseTaskType.CreateDatabase && m_databaseType == DatabaseType.ManagementDatabase && m_connection != null)
                    {
                        // Any failure while loading the account or querying the server is logged,
                        // and serverAuthentication stays false, so validation continues.
                        try
                        {
                            // Check if SQL Server is running in SQL Server authentication.

                            // First check if the data-gateway uses SQL Server authentication
                            Logic.Api.DB.Installation database = m_connection.LoadInstall();
                            // Reads the outgoing account of the management database that
                            // m_connection identifies by its DatabaseId.
                            dgAccount = database.GetManagementDatabase(m_connection.DatabaseId).OutgoingAccount;

                            // Only an account that is not Windows-authenticated needs the probe,
                            // since the failure being detected is a SQL login against a
                            // Windows-only server.
                            if (!dgAccount.IsWindowsAuthentication)
                            {
                                Log.Verbose("Checking authentication mode of SQL Server {0}.", info.Server);

                                // Connects using the same info as the other checks. The nested
                                // using blocks close the command, the SQL connection and the
                                // impersonation in reverse order.
                                using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(info))
                                {
                                    using (SqlConnection cmd = conn.GetServerConnection())
                                    {
                                        cmd.Open();

                                        // SQL Server's IsIntegratedSecurityOnly property is 1 when
                                        // only Windows Authentication is allowed and 0 in mixed
                                        // mode.
                                        using (SqlCommand sqlcmd = cmd.CreateCommand("SELECT SERVERPROPERTY('IsIntegratedSecurityOnly')"))
                                        {
                                            object obj = sqlcmd.ExecuteScalar();
                                            // A null or non-int result leaves serverAuthentication
                                            // false, so an unreadable answer does not block
                                            // creation.
                                            if (obj is int)
                                            {
                                                // When IsIntegratedSecurityOnly == 1, then the SQL Server is in Windows Authentication mode.
                                                serverAuthentication = (int)obj == 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Log the exception and continue utill the SQL Server is actually validated later.
                            Log.Error("Failed to check authentication mode of SQL Server {0}. {1}", info.Server, ex.Message);
                        }
                    }

                    // True only when the account is not Windows-authenticated and the server
                    // reported Windows-only mode. The message names the server and the account.
                    if (serverAuthentication)
                    {
                        // The account uses SQL Server authentication, but this SQL Server only accepts Windows Authentication.
                        string msg = SafeFormat.Format(Resources.ERROR_AUDIT_STORE_DB_MIXEDMODE_AUTH_NOTSET, info.Server,
                            (dgAccount != null) ? dgAccount.UserName : "<Unknown>");
                        throw new DirectAuditException(msg);
                    }
                }
            }
            else
            {
                // Default for the existing branch. It becomes AddDatabase below if the database
                // already has content.
                m_taskType= DatabaseTaskType.InsertSchema;

                if (!Validation.DatabaseExists(info))
                {
                    // Existing mode requires the named database to be present.
                    throw new DirectAuditException(Resources.ERROR_DATABASE_NOT_FOUND);
                }
                else
                {
                    // An empty database only needs permission to insert the schema. A non-empty
                    // one is treated as an added database and goes through the version check.
                    if (Validation.IsEmptyDatabase(m_connection, info))
                    {
                        //check if the user has the permission to insert schema.
                        Validation.ValidateInsertDatabaseSchemaPermission(info, false);
                    }
                    else
                    {
                        m_taskType = DatabaseTaskType.AddDatabase;

                        //1- Check the database version to make sure it support by the current version.
                        DatabaseVersion checkResult = Validation.ValidateDatabaseVersion(m_connection, info, m_databaseType, false);
                        // Only an Unsupported difference rejects the database; other version
                        // differences let validation continue.
                        if (checkResult.HasDifference(DatabaseVersionDifferenceType.Unsupported))
                        {
                            throw new DirectAuditException(Resources.ERROR_DATABASE_VERSION_INCOMPATIBLE);
                        }

                        //2-  Check this database has related some data or not.
                        ValidateAddExistingDatabase(info);

                    }
                }

            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Both server lists load when the page loads.
        /// </summary>
        private void DatabasePage_Load(object sender, EventArgs e)
        {
            // load existing
            m_existingServer.StartLoad(m_provider);

            // load for new
            m_server.DefaultServerFqdn = m_defaultServerName;
            // The default FQDN is assigned before StartLoad so the new-database list has it when
            // loading begins.
            m_server.StartLoad(m_provider);
        }

        /// <summary>
        /// Wired only to m_existOption's CheckedChanged. Both radio buttons sit in m_mainPanel, so
        /// checking either one changes m_existOption and raises this event.
        /// </summary>
        private void m_option_CheckedChanged(object sender, EventArgs e)
        {
            // Each panel is enabled exactly when its radio button is checked, so only the active
            // side's controls accept input.
            m_createPanel.Enabled = m_createOption.Checked;
            m_existPanel.Enabled = m_existOption.Checked;

            // Each selection and text-change handler on this page ends with this same
            // notification.
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Points the database list at the newly chosen server so it shows that server's databases.
        /// </summary>
        private void m_existingServer_SelectedItemChanged(object sender, EventArgs e)
        {
            // Show the databases on the server.
            m_existingDatabase.ServerName = m_existingServer.SelectedItem;
            // The list is given the existing side's parameters, which validation uses for an
            // existing database, even while the create option is checked.
            m_existingDatabase.AdditionalConnectionParameters = m_additionalConnParametersExisting;
            // Forwards the change so the page state reflects the new selection.
            StateChangedHandler(sender, e);
        }

        private void m_existingDatabase_SelectedItemChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_server_SelectedItemChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_database_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Runs in order: FQDN resolution, then validation. A resolution failure cancels Next and
        /// skips validation.
        /// </summary>
        private void DatabasePage_Next(object sender, Wizard.WizardEventArgs args)
        {
            // The wait cursor covers both steps and is restored when the using block ends, even on
            // exceptions.
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                // Expand server name
                try
                {
                    // If this throws, m_fqdnServerName keeps its previous value.
                    m_fqdnServerName = ServerInstance.GetFqdnServerName(m_provider.Forest, ServerName);
                }
                catch (DirectAuditException ex)
                {
                    args.Cancel = true;
                    MessageBox.ShowWarning(ex.Message);
                }

                // Check user has permission to create a database on server
                if (!args.Cancel)
                {
                    try
                    {
                        // Reached only if resolution succeeded. Null credentials are passed
                        // through to the connection info.
                        ValidateDatabase(null, null);
                        // Set only when every check in ValidateDatabase passed without throwing.
                        m_hasPermission = true;
                    }
                    catch (AuthenticationException ex)
                    {
                        // An authentication failure does not cancel Next; the page advances with
                        // HasPermission false.
                        m_hasPermission = false;
                        Log.Error("Current user do not have enough permission to validate database, error={0}", ex.Message);
                    }
                    catch (UnauthorizedException ex)
                    {
                        // Same handling as authentication failures: logged, and navigation
                        // continues.
                        m_hasPermission = false;
                        Log.Error("Current user do not have enough permission to validate database, error={0}", ex.Message);
                    }
                    catch (DirectAuditException ex)
                    {
                        //Windows is not enough, the database is hosting by a normal account.
                        if (ex is DatabaseConnectDatabaseException || ex.Message == Resources.ERROR_GENERATE_SSPI_CONTEXT)
                        {
                            // Connect-database errors and the SSPI-context message count as
                            // missing permission rather than as a blocking error.
                            m_hasPermission = false;
                            Log.Error("Current user do not have enough permission to validate database (SSPI Context error), error={0}", ex.Message);
                        }
                        else
                        {
                            // Any other DirectAuditException, such as a database that already
                            // exists, shows an error and keeps the user on the page. Exceptions of
                            // other types are not caught here.
                            args.Cancel = true;
                            MessageBox.ShowError(ex.Message);
                        }
                    }
                }
            }
        }

        private void m_btnAdvancedNew_Click(object sender, EventArgs e)
        {
            // The dialog is seeded with the new side's current values and told whether this page
            // is for a management database.
            using (DatabaseAdvancedOptionsDialog dlg = new DatabaseAdvancedOptionsDialog(m_additionalConnParametersNew, m_databaseType == DatabaseType.ManagementDatabase, m_integrityCheckEnabledNew))
            {
                // Cancelling the dialog leaves both stored values unchanged.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Validation runs before either assignment, so rejected parameters leave
                        // both the parameters and the integrity flag at their old values.
                        Validation.ValidateAdditionalConnectionParameters(dlg.AdditionalConnectionParameters);
                        m_additionalConnParametersNew = dlg.AdditionalConnectionParameters;

                        m_integrityCheckEnabledNew = dlg.IntegrityCheckEnabled;
                    }
                    catch (DirectAuditException exception)
                    {
                        // The error is shown and nothing is stored; the user can reopen the
                        // dialog.
                        MessageBox.ShowError(exception.Message);
                    }
                }
            }
        }

        private void m_btnAdvancedExisting_Click(object sender, EventArgs e)
        {
            // Same flow as the new-side button, but for the existing side's stored values.
            using (DatabaseAdvancedOptionsDialog dlg = new DatabaseAdvancedOptionsDialog(m_additionalConnParametersExisting, m_databaseType == DatabaseType.ManagementDatabase, m_integrityCheckEnabledExisting))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Rejected parameters leave the existing side's parameters, list and flag
                        // untouched.
                        Validation.ValidateAdditionalConnectionParameters(dlg.AdditionalConnectionParameters);
                        m_additionalConnParametersExisting = dlg.AdditionalConnectionParameters;
                        // Also pushed to the database list so it uses the new parameters, which
                        // the new side has no list for.
                        m_existingDatabase.AdditionalConnectionParameters = m_additionalConnParametersExisting;

                        m_integrityCheckEnabledExisting = dlg.IntegrityCheckEnabled;
                    }
                    catch (DirectAuditException exception)
                    {
                        MessageBox.ShowError(exception.Message);
                    }
                }
            }
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The null check covers a page where no component container was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabasePage));
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_createOption = new System.Windows.Forms.RadioButton();
            this.m_existOption = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.m_database = new System.Windows.Forms.TextBox();
            this.m_existPanel = new System.Windows.Forms.Panel();
            this.m_btnAdvancedExisting = new System.Windows.Forms.Button();
            this.m_existingDatabase = new Controls.DatabaseList();
            this.m_existingServer = new Controls.ServerList();
            this.m_createPanel = new System.Windows.Forms.Panel();
            this.m_btnAdvancedNew = new System.Windows.Forms.Button();
            this.m_server = new Controls.ServerList();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_existPanel.SuspendLayout();
            this.m_createPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Controls.Add(this.m_createPanel);
            this.m_mainPanel.Controls.Add(this.m_existPanel);
            this.m_mainPanel.Controls.Add(this.m_existOption);
            this.m_mainPanel.Controls.Add(this.m_createOption);
            this.m_mainPanel.Controls.Add(this.label3);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.m_helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.m_helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.m_helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // m_createOption
            // 
            resources.ApplyResources(this.m_createOption, "m_createOption");
            this.m_createOption.Checked = true;
            this.m_createOption.Name = "m_createOption";
            this.m_helpProvider.SetShowHelp(this.m_createOption, ((bool)(resources.GetObject("m_createOption.ShowHelp"))));
            this.m_createOption.TabStop = true;
            this.m_createOption.UseVisualStyleBackColor = true;
            // 
            // m_existOption
            // 
            resources.ApplyResources(this.m_existOption, "m_existOption");
            this.m_existOption.Name = "m_existOption";
            this.m_helpProvider.SetShowHelp(this.m_existOption, ((bool)(resources.GetObject("m_existOption.ShowHelp"))));
            this.m_existOption.UseVisualStyleBackColor = true;
            this.m_existOption.CheckedChanged += new System.EventHandler(this.m_option_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.m_helpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.m_helpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            // 
            // m_database
            // 
            resources.ApplyResources(this.m_database, "m_database");
            this.m_database.Name = "m_database";
            this.m_helpProvider.SetShowHelp(this.m_database, ((bool)(resources.GetObject("m_database.ShowHelp"))));
            this.m_database.TextChanged += new System.EventHandler(this.m_database_TextChanged);
            // 
            // m_existPanel
            // 
            resources.ApplyResources(this.m_existPanel, "m_existPanel");
            this.m_existPanel.Controls.Add(this.m_btnAdvancedExisting);
            this.m_existPanel.Controls.Add(this.m_existingDatabase);
            this.m_existPanel.Controls.Add(this.m_existingServer);
            this.m_existPanel.Controls.Add(this.label5);
            this.m_existPanel.Controls.Add(this.label4);
            this.m_existPanel.Name = "m_existPanel";
            this.m_helpProvider.SetShowHelp(this.m_existPanel, ((bool)(resources.GetObject("m_existPanel.ShowHelp"))));
            // 
            // m_btnAdvancedExisting
            // 
            resources.ApplyResources(this.m_btnAdvancedExisting, "m_btnAdvancedExisting");
            this.m_btnAdvancedExisting.Name = "m_btnAdvancedExisting";
            this.m_helpProvider.SetShowHelp(this.m_btnAdvancedExisting, ((bool)(resources.GetObject("m_btnAdvancedExisting.ShowHelp"))));
            this.m_btnAdvancedExisting.UseVisualStyleBackColor = true;
            this.m_btnAdvancedExisting.Click += new System.EventHandler(this.m_btnAdvancedExisting_Click);
            // 
            // m_existingDatabase
            // 
            this.m_existingDatabase.AdditionalConnectionParameters = null;
            this.m_existingDatabase.AllowAccessDeniedDatabase = true;
            this.m_existingDatabase.AllowEmptyDatabase = true;
            resources.ApplyResources(this.m_existingDatabase, "m_existingDatabase");
            this.m_existingDatabase.CheckDatabaseGuid = false;
            this.m_existingDatabase.Connection = null;
            this.m_existingDatabase.DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType.AuditStoreDatabase;
            this.m_existingDatabase.IsV1DirectAudit = false;
            this.m_existingDatabase.MaxLength = 0;
            this.m_existingDatabase.Name = "m_existingDatabase";
            this.m_existingDatabase.Provider = null;
            this.m_existingDatabase.ServerName = null;
            this.m_helpProvider.SetShowHelp(this.m_existingDatabase, ((bool)(resources.GetObject("m_existingDatabase.ShowHelp"))));
            this.m_existingDatabase.SelectedItemChanged += new System.EventHandler(this.m_existingDatabase_SelectedItemChanged);
            // 
            // m_existingServer
            // 
            resources.ApplyResources(this.m_existingServer, "m_existingServer");
            this.m_existingServer.DefaultServerFqdn = null;
            this.m_existingServer.MaxLength = 126;
            this.m_existingServer.Name = "m_existingServer";
            this.m_helpProvider.SetShowHelp(this.m_existingServer, ((bool)(resources.GetObject("m_existingServer.ShowHelp"))));
            this.m_existingServer.SelectedItemChanged += new System.EventHandler(this.m_existingServer_SelectedItemChanged);
            // 
            // m_createPanel
            // 
            resources.ApplyResources(this.m_createPanel, "m_createPanel");
            this.m_createPanel.Controls.Add(this.m_btnAdvancedNew);
            this.m_createPanel.Controls.Add(this.m_server);
            this.m_createPanel.Controls.Add(this.label1);
            this.m_createPanel.Controls.Add(this.m_database);
            this.m_createPanel.Controls.Add(this.label2);
            this.m_createPanel.Name = "m_createPanel";
            this.m_helpProvider.SetShowHelp(this.m_createPanel, ((bool)(resources.GetObject("m_createPanel.ShowHelp"))));
            // 
            // m_btnAdvancedNew
            // 
            resources.ApplyResources(this.m_btnAdvancedNew, "m_btnAdvancedNew");
            this.m_btnAdvancedNew.Name = "m_btnAdvancedNew";
            this.m_btnAdvancedNew.UseVisualStyleBackColor = true;
            this.m_btnAdvancedNew.Click += new System.EventHandler(this.m_btnAdvancedNew_Click);
            // 
            // m_server
            // 
            resources.ApplyResources(this.m_server, "m_server");
            this.m_server.DefaultServerFqdn = null;
            this.m_server.MaxLength = 126;
            this.m_server.Name = "m_server";
            this.m_helpProvider.SetShowHelp(this.m_server, ((bool)(resources.GetObject("m_server.ShowHelp"))));
            this.m_server.SelectedItemChanged += new System.EventHandler(this.m_server_SelectedItemChanged);
            // 
            // DatabasePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the SQL Server and database name.";
            this.Name = "DatabasePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Database";
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.DatabasePage_Next);
            this.Load += new System.EventHandler(this.DatabasePage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_existPanel.ResumeLayout(false);
            this.m_existPanel.PerformLayout();
            this.m_createPanel.ResumeLayout(false);
            this.m_createPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
