/*
 * Walks the user through a chain of pages that collect what is needed to add a management
 * database, then does the work on a background thread once the progress page becomes active.
 * Wizard_Next adjusts which pages are visible based on the database page's permission check and
 * the credential page's script-generation choice, and it builds the summary text. When the
 * progress page is shown, every page's values are copied into an AddDatabaseData and passed to an
 * AddDatabaseTask that runs inside CommitThread. Progress and completion come back through events
 * that update the progress page and the final page, and completion ends with a call to StepNext.
 * Cancel is refused while the thread is busy, and Finish records whether the Add Audit Store
 * wizard should follow.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;
using AdConnection = Zalmevik.DirectAudit.Common.Logic.Api.Connection;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;

namespace Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase
{
    /// <summary>
    /// Wizard for adding management database
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        #region Private member variables
        /// <summary>
        /// Used only to construct DatabasePage.
        /// </summary>
        private Provider m_provider;
        /// <summary>
        /// Shared by the general, database and site pages and passed to the commit thread;
        /// Wizard_Finish also checks it when deciding whether to offer the Add Audit Store wizard.
        /// </summary>
        private AdConnection m_connection;
        /// <summary>
        /// Called with the resulting database only after a commit that actually added one, not
        /// after script generation; it may be null.
        /// </summary>
        private Callback m_callback;
        /// <summary>
        /// Stays null until the progress page becomes active, so Cancel and Dispose both check it
        /// for null first.
        /// </summary>
        private CommitThread m_commitThread;
        /// <summary>
        /// Assigned only in Wizard_Finish; stays false if the wizard is cancelled.
        /// </summary>
        private bool m_launchAddAuditStoreWizard;
        #endregion

        #region Wizard Pages
        private DatabaseGeneralPage m_generalPage;
        private DatabasePage m_databasePage;
        private UserCredentialsPage m_credPage;
        private DatabaseAdvancedSettingsPage m_databaseAdvancedSettingsPage;
        private ScriptFilePage m_scriptPage;
        private SitePage m_sitePage;
        private SummaryPage m_summaryPage;
        private WizardProgressPage m_progressPage;
        private WizardFinalPage m_finalPage;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor: Creates a new instance of the <see cref="Wizard"/> class.
        /// </summary>
        public Wizard(Provider provider, AdConnection connection, Callback callback)
            : base()
        {
            // Sets up the designer layout and connects the Cancel, Next, Finish, WizardClosing and
            // help handlers.
            InitializeComponent();

            m_provider = provider;
            m_connection = connection;
            m_callback = callback;

            // Has to run after the three fields are assigned, because the page constructors
            // receive m_provider and m_connection and would otherwise get null.
            InitializePages();            
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Retrieve whether the Add Audit Store Wizard need to be launched
        /// </summary>
        public bool LaunchAddAuditStoreWizard
        {
            // True only if Finish ran with a connection and the final page's option was both
            // visible and checked.
            get { return m_launchAddAuditStoreWizard; }
        }

        /// <summary>
        /// Gets the AD sites to which the Audit Store is being assigned.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ADSites
        {
            // Reads the site page each time it is called, so it reflects that page's current
            // state.
            get { return m_sitePage.ADSites; }
        }

        /// <summary>
        /// Gets the subnets to which the Audit Store is being assigned.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Subnets
        {
            get { return m_sitePage.Subnets; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialize all wizard pages
        /// </summary>
        private void InitializePages()
        {
            // initialize all pages
            m_generalPage = new DatabaseGeneralPage(m_connection);

            // Setup wizard pages 
            m_databasePage = new DatabasePage(m_provider, m_connection);

            // The visibility of this page and the script page is decided in Wizard_Next when the
            // user leaves the database page.
            m_credPage = new UserCredentialsPage();
            m_databaseAdvancedSettingsPage = new DatabaseAdvancedSettingsPage();
            m_scriptPage = new ScriptFilePage();
            // m_connection is dereferenced here, so building the wizard requires a non-null
            // connection.
            m_sitePage = new SitePage(m_connection, m_connection.ADForest);

            m_summaryPage = new SummaryPage();
            m_progressPage = new WizardProgressPage();
            m_finalPage = new WizardFinalPage();

            m_databasePage.Title = Resources.WIZARD_MGNT_DB_TITLE;
            m_summaryPage.Title = Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.WIZARD_SUMMARY_DESC;
            m_summaryPage.OptionText = Resources.SHOW_SQL_SCRIPTS_OPTION;
            m_summaryPage.ButtonText = Resources.SHOW_SQL_SCRIPTS_BUTTON;
            m_progressPage.Title = Resources.WIZARD_PROGRESS_TITLE;
            // The commit starts from this page's PageActive event, so simply arriving at the
            // progress page begins adding the database.
            m_progressPage.PageActive += new WizardEventHandler(m_progressPage_PageActive);

            m_finalPage.Title = Resources.ADD_MGNT_DB_FINAL_TITLE;
            // The option to launch the Add Audit Store wizard is checked by default;
            // CommitCompleted hides it when only scripts were generated.
            m_finalPage.ShowOptionPanel(Resources.LAUNCH_ADD_AUDIT_STORE_WIZARD);
            m_finalPage.OptionChecked = true;

            // set up wizard page chain
            FirstWizardPage = m_generalPage;
            m_generalPage.NextPage = m_databasePage;
            m_databasePage.NextPage = m_credPage;
            m_credPage.NextPage = m_scriptPage;
            m_scriptPage.NextPage = m_databaseAdvancedSettingsPage;
            m_databaseAdvancedSettingsPage.NextPage = m_sitePage;
            m_sitePage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;

            // Removes the link back from the progress page, so there is no earlier page to return
            // to once the commit has started.
            m_progressPage.PreviousPage = null;
        }

        #region Event handlers

        /// <summary>
        /// Copies the page values into a new AddDatabaseData and starts CommitThread with it.
        /// </summary>
        private void m_progressPage_PageActive(object sender, WizardEventArgs args)
        {
            AddDatabaseData data = new AddDatabaseData();
            data.Name = m_generalPage.DisplayName;
            data.Server = m_databasePage.FqdnServerName;
            data.Database = m_databasePage.DatabaseName;
            data.AdditionalConnectionParameters = m_databasePage.AdditionalConnectionParameters;
            // Credential values are used only when the credential page is visible; otherwise empty
            // strings and false are sent, so leftover input on a hidden page never reaches the
            // task.
            data.UserName = m_credPage.Visible ? m_credPage.UserName : string.Empty;
            data.Password = m_credPage.Visible ? m_credPage.Password : string.Empty;
            data.IsGenerateScript = m_credPage.Visible ? m_credPage.IsGenerateScript : false;
            // The script location is handled the same way and depends on the script page being
            // visible.
            data.ScriptLocation = m_scriptPage.Visible ? m_scriptPage.ScriptLocation : string.Empty;
            // The site lists are taken even when the site page was hidden for script generation.
            data.ADSites = m_sitePage.ADSites;
            data.Subnets = m_sitePage.Subnets;
            data.CustomExecuteAs = m_databaseAdvancedSettingsPage.ExecuteAs;

            // The status text is set before the thread starts, so the page shows it before the
            // first progress report arrives.
            m_progressPage.ProgressStatus = data.IsGenerateScript ? Resources.ADD_MGNT_DB_PROGRESS_SCRIPT : Resources.ADD_MGNT_DB_PROGRESS_DATABASE;

            // Start the thread to add management database
            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;
            // Run casts arguments[0] to the connection and arguments[1] to the data, so these two
            // must stay in this order.
            m_commitThread.Start(this, m_connection, data);
        }

        /// <summary>
        /// Writes the final page summary from the outcome, notifies the callback or opens the
        /// scripts, and then moves to the final page.
        /// </summary>
        private void CommitCompleted(object sender, Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, AddDatabaseResult>.CompletedEventArgs e)
        {
            // The finally block calls StepNext even if building the summary throws, so the wizard
            // never stays stuck on the progress page.
            try
            {
                // An error occurred, display it and close the wizard
                if (e.Error != null)
                {
                    // When the task failed outright, only the error message is shown and the
                    // callback is not called.
                    m_finalPage.Summary = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ADD_MGNT_DB_FINAL_FAILED, e.Error.Message);
                    m_finalPage.ShowErrorNotification();
                }
                else
                {
                    StringBuilder summary = new StringBuilder();

                    // Empty ErrorMessages means full success; otherwise it is a partial success,
                    // reported with the messages and an error notification.
                    if (string.IsNullOrEmpty(e.Result.ErrorMessages))
                    {
                        if (e.Result.IsGenerateScript)
                        {
                            summary.AppendLine(Resources.ADD_MGNT_DB_FINAL_GENERATE_SCRIPT);
                            // Hiding the option makes Wizard_Finish leave
                            // m_launchAddAuditStoreWizard false, since no database exists yet.
                            m_finalPage.OptionVisible = false;
                        }
                        else
                        {
                            summary.AppendLine(Resources.ADD_MGNT_DB_FINAL_SUCCEEDED);
                        }
                    }
                    else
                    {
                        summary.AppendFormat(Resources.ADD_MGNT_DB_FINAL_PARTIAL_SUCCEEDED, e.Result.ErrorMessages);
                        summary.AppendLine();
                        m_finalPage.ShowErrorNotification();
                    }

                    // Details summary:
                    summary.Append(GetSummary());

                    // Both script paths are listed only when the server script path is non-empty.
                    if (!string.IsNullOrEmpty(e.Result.SetupServerScriptFile))
                    {
                        summary.AppendLine(Resources.ADD_MGNT_DB_SCRIPT_LOCATION);
                        summary.AppendFormat(Resources.INDENT_SPACE, e.Result.SetupServerScriptFile);
                        summary.AppendFormat(Resources.INDENT_SPACE, e.Result.SetupDatabaseScriptFile);
                    }

                    m_finalPage.Summary = summary.ToString();

                    // The callback is called only when a database was really added, not when only
                    // scripts were produced.
                    if (!e.Result.IsGenerateScript)
                    {
                        if(m_callback!=null)
                            m_callback(e.Result.Database);
                    }
                    else
                    {                        
                        // The summary page's show-scripts option, offered only in script mode,
                        // opens the server script in Notepad and passes the database script to the
                        // helper.
                        if (m_summaryPage.OptionChecked)
                        {
                            System.Diagnostics.Process.Start("notepad.exe", e.Result.SetupServerScriptFile);
                            AddDatabaseWizardHelper.OpenScriptAndMove(e.Result.SetupDatabaseScriptFile);
                        }
                    }
                }
            }
            finally
            {
                // Call StepNext() here (errors or not) to move to the Final wizard page .
                StepNext();
            }
        }
        
        /// <summary>
        /// Each event may carry several progress objects; they are applied in order, so the last
        /// one decides what the page shows.
        /// </summary>
        private void CommitProgressChanged(object sender, Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, AddDatabaseResult>.ProgressChangedEventArgs e)
        {
            // update the progress page
            foreach (CommitThread.ProgressData progressData in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progressData.ProgressMax;
                // Keeps the bar within range; for example a value of 5 with a maximum of 4 is
                // shown as 4.
                m_progressPage.ProgressValue = (progressData.ProgressValue < progressData.ProgressMax) ? progressData.ProgressValue : progressData.ProgressMax;
                m_progressPage.ProgressStatus = progressData.ProgressStatus;
            }
        }

        #endregion

        /// <summary>
        /// Builds the detail lines shared by the summary page and the final page.
        /// </summary>
        private string GetSummary()
        {
            // Derived the same way as in Wizard_Next: script mode needs the credential page to be
            // visible and its generate-script option set.
            bool isGenerateScript = m_credPage.Visible && m_credPage.IsGenerateScript;

            StringBuilder details = new StringBuilder();
            // In script mode no database is registered, so the display name is left out.
            if (!isGenerateScript)
            {
                details.AppendLine(Resources.ADD_MGNT_DB_DISPLAY_NAME);
                details.AppendFormat(Resources.INDENT_SPACE, m_generalPage.DisplayName);
                details.AppendLine();
            }

            details.AppendLine(Resources.ADD_MGNT_DB_SERVER);
            details.AppendFormat(Resources.INDENT_SPACE, m_databasePage.FqdnServerName);
            details.AppendLine();
            details.AppendLine(Resources.ADD_MGNT_DB_DATABASE);
            details.AppendFormat(Resources.INDENT_SPACE, m_databasePage.DatabaseName);
            details.AppendLine();
            details.AppendLine(Resources.WIZARD_SUMMARY_DB_SERVICE_ACCOUNT);
            details.AppendFormat(Resources.INDENT_SPACE, m_databaseAdvancedSettingsPage.ExecuteAsDisplayName);
            details.AppendLine();
            details.AppendLine(Resources.WIZARD_SUMMARY_ADDITIONAL_CONNECTION_PARAMETERS);
            details.AppendFormat(Resources.INDENT_SPACE, m_databasePage.AdditionalConnectionParametersDisplayName);
            details.AppendLine();

            // Don't report assigned sites if we're just generating the script
            if (!isGenerateScript)
            {
                // Site assignment is also listed only when the database is really being added.
                details.AppendLine(Resources.ADD_MGNT_DB_DATABASE_SITE);
                details.AppendLine(m_sitePage.SiteSummary);
            }

            return details.ToString();
        }

        /// <summary>
        /// Handles the wizard's Next event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            // Leaving the database page sets up which of the later pages apply.
            if (args.WizardPage == m_databasePage)
            {
                // Advanced settings (the ExecuteAs account) apply only when a new database is
                // created.
                m_databaseAdvancedSettingsPage.Visible = m_databasePage.TaskType == DatabaseTaskType.CreateDatabase;
                // Credentials and script options are asked for only when the current user lacks
                // permission on the server.
                m_credPage.Visible = !m_databasePage.HasPermission;
                m_scriptPage.Visible = !m_databasePage.HasPermission;
                // Reset to visible because an earlier pass through the credential page may have
                // hidden it.
                m_sitePage.Visible = true;

                // With credentials needed, the sysadmin list is fetched later, after they are
                // validated; otherwise it is fetched now with a null user name and password.
                if (m_credPage.Visible)
                {
                    m_credPage.DescriptionText = m_databasePage.TaskType == DatabaseTaskType.CreateDatabase ? Resources.USER_CRED_CREATE_DATABASE_DESC : Resources.USER_CRED_SETUP_DATABASE_DESC;
                }
                else
                {
                    // Only get sysadmin list if current user has permission to add database.
                    m_databaseAdvancedSettingsPage.PotentialExecuteAsLogins = Validation.GetExecuteAsSysadmins(
                        m_databasePage.FqdnServerName,
                        null,
                        null,
                        m_databasePage.AdditionalConnectionParameters
                        );
                }
            }
            else if(args.WizardPage == m_databaseAdvancedSettingsPage)
            {
                // Passes the chosen ExecuteAs value to the summary page before any validation
                // runs.
                m_summaryPage.CustomExecuteAs = m_databaseAdvancedSettingsPage.ExecuteAs;

                // Validate the ExecuteAs account only if other user credential account is not used.
                string executeAsUser = m_databaseAdvancedSettingsPage.ExecuteAs ?? new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null).Translate(typeof(System.Security.Principal.NTAccount)).ToString();
                // Because && binds tighter than ||, script mode always shows the warning without
                // calling ValidateSysadminRights; otherwise the warning appears only when
                // validation returns false. A null ExecuteAs is checked as the Local System
                // account name, and navigation is never cancelled here.
                if (m_credPage.Visible && m_credPage.IsGenerateScript ||
                    !Validation.ValidateSysadminRights(
                        m_databasePage.FqdnServerName,
                        m_credPage.UserName,
                        m_credPage.Password,
                        m_databasePage.AdditionalConnectionParameters,
                        executeAsUser))
                {
                    MessageBox.ShowWarning(string.Format(Resources.WARN_EXECUTEAS_ACCOUNT_VALIDATION_FAILED, executeAsUser));
                }
            }
            else if (args.WizardPage == m_credPage)
            {
                // The script page and the site page exclude each other: script mode needs a
                // location, while a real add needs sites.
                m_scriptPage.Visible = m_credPage.IsGenerateScript;
                m_sitePage.Visible = !m_credPage.IsGenerateScript;

                if (!m_credPage.IsGenerateScript)
                {
                    // Only DirectAuditException is caught; any other exception from validation
                    // goes through uncaught.
                    try
                    {
                        // the credential is valid, now we need to validate the database
                        using (new CursorSwitch(this, Cursors.WaitCursor))
                        {
                            // Checks the database with the entered credentials before the sysadmin
                            // list is fetched with them.
                            m_databasePage.ValidateDatabase(m_credPage.UserName, m_credPage.Password);

                            // Get the sysadmins list from the input server.
                            m_databaseAdvancedSettingsPage.PotentialExecuteAsLogins = Validation.GetExecuteAsSysadmins(m_databasePage.FqdnServerName, m_credPage.UserName, m_credPage.Password, m_databasePage.AdditionalConnectionParameters);
                        }
                    }
                    catch (DirectAuditException de)
                    {
                        // validation of the database credential failed, go back and re-enter it
                        m_credPage.UserName = string.Empty;
                        // Clears the rejected credentials and cancels the move, so the user stays
                        // on the credential page to enter them again.
                        m_credPage.Password = string.Empty;
                        args.Cancel = true;

                        MessageBox.ShowWarning(de.Message);
                        Log.Error("Invalid database or user does not have enough permission to add database, error={0}", de.Message);
                        // Restores the description for the current task type after the failed
                        // attempt.
                        m_credPage.DescriptionText = m_databasePage.TaskType == DatabaseTaskType.CreateDatabase ? Resources.USER_CRED_CREATE_DATABASE_DESC : Resources.USER_CRED_SETUP_DATABASE_DESC;
                    }
                }
                else
                {
                    // Clear sysadmin list
                    m_databaseAdvancedSettingsPage.PotentialExecuteAsLogins = null;
                }
            }

            // Fires when leaving the page before the database page, so the default database name
            // follows the display name just entered.
            if (args.WizardPage.NextPage == m_databasePage)
            {
                m_databasePage.SetDefaultDatabaseName(m_generalPage.DisplayName);
            }

            // Rebuilds the whole summary on each arrival, so changes made after going back are
            // shown.
            if (args.WizardPage.NextPage == m_summaryPage)
            {
                bool isGenerateScript = m_credPage.Visible && m_credPage.IsGenerateScript;

                m_summaryPage.DatabaseName = m_databasePage.DatabaseName;

                // Script mode offers the show-scripts option; otherwise the button is offered
                // instead.
                m_summaryPage.OptionVisible = isGenerateScript;
                m_summaryPage.ButtonVisible = !isGenerateScript;

                StringBuilder summary = new StringBuilder();

                if (isGenerateScript)
                {
                    summary.AppendLine(Resources.ADD_MGNT_DB_SUMMARY_SCRIPT);
                }
                else if (m_databasePage.TaskType == DatabaseTaskType.AddDatabase)
                {
                    // AddDatabase and the final else branch choose different headings; script mode
                    // takes precedence over both.
                    summary.AppendLine(Resources.ADD_MGNT_DB_SUMMARY_INSTALL);

                }
                else
                {
                    summary.AppendLine(Resources.ADD_MGNT_DB_SUMMARY_DATABASE);
                }

                // Details summary:
                summary.Append(GetSummary());

                if (isGenerateScript)
                {
                    summary.AppendLine(Resources.ADD_MGNT_DB_SCRIPT_LOCATION);
                    summary.AppendFormat(Resources.INDENT_SPACE, m_scriptPage.ScriptLocation);
                }

                // Populate the summary screen
                m_summaryPage.Summary = summary.ToString();
            }
        }
        
        /// <summary>
        /// Also wired to WizardClosing, so closing the window is blocked in the same way while the
        /// commit runs.
        /// </summary>
        private void Wizard_Cancel(object sender, WizardEventArgs args)
        {
            // If the database is still being added then don't cancel
            if (m_commitThread != null && m_commitThread.IsBusy)
            {
                MessageBox.ShowWarning(Resources.ADD_MGNT_DB_CANNOT_CANCEL);
                args.Cancel = true;
            }

        }

        /// <summary>
        /// Workflow has been properly completed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Wizard_Finish(object sender, WizardEventArgs args)
        {
            // Remember whether the add audit store wizard should be shown
            m_launchAddAuditStoreWizard = (m_connection != null && m_finalPage.OptionVisible && m_finalPage.OptionChecked);
        }

        #region Helper classes

        /// <summary>
        /// Thread that adds the management database
        /// </summary>
        private class CommitThread : Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, AddDatabaseResult>
        {
            /// <summary>
            /// Allocation for name of the subthread
            /// </summary>
            protected override string Name
            {
                // Name given to the worker thread.
                get { return "Commit the new installation wizard thread"; }
            }

            /// <summary>
            /// Struct stores progress
            /// </summary>
            public struct ProgressData
            {
                /// <summary>
                /// Progress value
                /// </summary>
                public int ProgressValue;

                /// <summary>
                /// Max value of progress
                /// </summary>
                public int ProgressMax;

                /// <summary>
                /// Status
                /// </summary>
                public string ProgressStatus;
            };

            /// <summary>
            /// Excute the thread
            /// </summary>
            /// <param name="arguments"></param>
            protected override void Run(object[] arguments)
            {
                // The casts rely on the argument order given in m_progressPage_PageActive.
                AdConnection conn = (AdConnection)arguments[0];
                AddDatabaseData data = (AddDatabaseData)arguments[1];

                // The progress lambda wraps each report from the task in a ProgressData and passes
                // it to ReportProgress, which delivers it to CommitProgressChanged.
                AddDatabaseTask task = new AddDatabaseTask(
                    conn,
                    data,
                    (int progressMax, int progressValue, string progressStatus) =>
                    {
                        ProgressData progressData = new ProgressData();
                        progressData.ProgressMax = progressMax;
                        progressData.ProgressStatus = progressStatus;
                        progressData.ProgressValue = progressValue;

                        ReportProgress(progressData);
                    }
                );

                // The returned AddDatabaseResult is what CommitCompleted reads as e.Result.
                Result = task.Run();
            }
        }

        #endregion        

        /// <summary>
        /// Shows help for the wizard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="hlpevent"></param>
        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // Opens the help topic for this wizard.
            HelpUtils.ShowHelp(this, @"DA-AdGd_W_Add_AuditServer_DB.html");
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The commit thread exists only if the progress page was reached.
                if (m_commitThread != null)
                {
                    m_commitThread.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            // The base class is always disposed, whether or not disposing is true.
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Forms Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Wizard));
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // Wizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Add Management Database Wizard";
            this.Cancel += new WizardEventHandler(this.Wizard_Cancel);
            this.Next += new WizardEventHandler(this.Wizard_Next);
            this.Finish += new WizardEventHandler(this.Wizard_Finish);
            this.WizardClosing += new WizardEventHandler(this.Wizard_Cancel);
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new HelpEventHandler(this.Wizard_HelpRequested);
        }
        #endregion
    }
}
