extern alias gateway;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using ProvProperties = Zalmevik.DirectAudit.Common.Properties;
using WizProperties = Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using System.Globalization;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    /// <summary>
    /// Wizard to add audit database
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        // ---------------------------------------------------------------
        // Private variables
        // ---------------------------------------------------------------

        /// <summary>Provider object: gives us access to a Provider object for the current connection.</summary>
        private Provider m_provider;
        /// <summary>Database connection: holds the database connection for object resolution.</summary>
        private Logic.Api.Connection m_connection;
        /// <summary>Holds the audit store for the new representation</summary>
        private int m_auditStoreId;
        // Callback which will be called when user click OK/NEXT/ADD on UI
        // Callback will perform add database to audit 1 operation or create relationship in Directaudit2 database
        private Callback m_callback;
        #region Thread
        private CommitThread m_commitThread;
        #endregion

        #region Pages
        /// <summary>Wizard page allowing the user to set general information about the audit store.</summary>
        private Common.Wizards.AddAuditStoreDatabase.DatabaseGeneralPage m_generalPage;
        /// <summary>Wizard page for configuring the Database.</summary>
        private DatabasePage m_databasePage;
        /// <summary>Wizard page: credentials.</summary>
        private UserCredentialsPage m_credPage;
        /// <summary>Wizard page: script file.</summary>
        private ScriptFilePage m_scriptPage;
        /// <summary>Wizard page: summary page.</summary>
        private SummaryPage m_summaryPage;
        /// <summary>Wizard page: progress page.</summary>
        private WizardProgressPage m_progressPage;
        /// <summary>Wizard page: final page.</summary>
        private WizardFinalPage m_finalPage;
        private bool m_upgradeDatabase;

        #endregion

        private IContainer components;

        #region Constructor
        /// <summary>
        /// Instantiates the wizard with the specified data.
        /// </summary>
        ///
        /// <param name="provider">An instance of the provider associated with wizard object.</param>
        /// <param name="connection">The DbConnection to use</param>
        /// <param name="auditStoreId">Indicates the auditstore that the new representation to attach to </param>
        /// <param name="callback">callback will be called after admin choose to add database</param>
        public Wizard(Provider provider, Logic.Api.Connection connection, int auditStoreId, Callback callback)
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            m_provider = provider;
            m_connection = connection;
            m_auditStoreId = auditStoreId;
            m_callback = callback;


            // Initialize the pages
            InitializePages();
        }
        #endregion

        /// <summary>
        /// Creates the pages that will be used in the wizards and sets
        /// all of the necessary properties on them.
        /// </summary>

        private void InitializePages()
        {
            // Create the pages
            m_generalPage = new Wizards.AddAuditStoreDatabase.DatabaseGeneralPage(m_connection, m_auditStoreId,
                Common.Properties.Resources.DEFAULT_V1_DB_NAME, "{0}{1}");
            m_databasePage = new DatabasePage(m_provider, m_connection, m_auditStoreId);
            m_credPage = new UserCredentialsPage();
            m_scriptPage = new ScriptFilePage();
            m_summaryPage = new SummaryPage(m_connection);
            m_progressPage = new WizardProgressPage();
            m_finalPage = new WizardFinalPage();

            // Set properties on the pages

            // General Page
            m_generalPage.Description = ProvProperties.Resources.ADD_V1_DB_GENERAL_PAGE_DESC;

            // Summary Page
            m_summaryPage.Title = WizProperties.Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = WizProperties.Resources.WIZARD_SUMMARY_DESC;
            m_summaryPage.OptionText = WizProperties.Resources.SHOW_SQL_SCRIPTS_OPTION;
            m_summaryPage.ButtonText = WizProperties.Resources.SHOW_SQL_SCRIPTS_BUTTON;

            // Progress page
            m_progressPage.Title = WizProperties.Resources.WIZARD_PROGRESS_TITLE;
            m_progressPage.ProgressStatus = ProvProperties.Resources.ADD_V1_DB_PROGRESS;
            m_progressPage.PageActive += m_progressPage_PageActive;

            // Final Page
            m_finalPage.Title = ProvProperties.Resources.ADD_V1_DB_FINAL_TITLE;

            // Link them together, skipping the pages we don't need
            this.FirstWizardPage = m_generalPage;
            m_generalPage.NextPage = m_databasePage;
            m_databasePage.NextPage = m_credPage;
            m_credPage.NextPage = m_scriptPage;
            m_scriptPage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            // No way back from the progress page, since the commit starts as soon as it becomes
            // active.
            m_progressPage.PreviousPage = null;
        }

        /// <summary>
        /// Popup message box
        ///
        /// The delegate to show message box will execute on main thread since the lifetime of waiting thread is shorter than UI
        /// shutdown (especially credentialsPage)
        /// </summary>
        ///
        /// <param name="message"></param>
        private void ShowMessageBox(string message)
        {
            // Marshals the call through the helper so the box is shown on the UI thread, even when
            // the request comes from the commit thread.
            AddDatabaseWizardHelper.InvokeShowMessageBox(this, new AddDatabaseShowMessageBox(ShowMessageBox), message);
        }

        /// <summary>
        /// Handles the progress page becomign the active page.
        /// </summary>
        ///
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="args">The specific arguments for the event.</param>
        private void m_progressPage_PageActive(object sender, Wizard.WizardEventArgs args)
        {
            // Credentials, the script flag and the script location are taken only from pages that
            // were shown; a hidden page contributes an empty string or false, so stale input on a
            // skipped page is ignored.
            AttachDatabaseData databaseData = new AttachDatabaseData()
            {
                AuditStoreId = m_auditStoreId,
                Name = m_generalPage.DisplayName,
                Server = m_databasePage.FqdnServerName,
                Database = m_databasePage.DatabaseName,
                AdditionalConnectionParameters = m_databasePage.AdditionalConnectionParameters,
                UserName = m_credPage.Visible ? m_credPage.UserName : string.Empty,
                Password = m_credPage.Visible ? m_credPage.Password : string.Empty,
                IsGenerateScript = m_credPage.Visible ? m_credPage.IsGenerateScript : false,
                ScriptLocation = m_scriptPage.Visible ? m_scriptPage.ScriptLocation : string.Empty
            };

            // A new worker is created each time the progress page becomes active, and its events
            // are wired before Start so no progress or completion is missed.
            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;

            m_commitThread.Start(this,
                m_connection,
                databaseData,
                new AddDatabaseShowMessageBox(ShowMessageBox));
        }

        /// <summary>
        /// CommitCompleted runs when the commit thread has finished
        /// and updates the UI with its result.
        /// </summary>
        ///
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">Event arguments.</param>
        private void CommitCompleted(
            object sender,
            CommitThread.CompletedEventArgs e)
        {
            try
            {
                string message;
                // A non-null Error means the worker threw; Result is not read on this path.
                if (e.Error != null) // Exception thrown from current thread
                {
                    m_finalPage.Summary = string.Format(CultureInfo.CurrentCulture,
                        ProvProperties.Resources.ADD_V1_DB_FINAL_FAILED,
                        e.Error.Message);
                    m_finalPage.ShowErrorNotification();
                }
                else
                {
                    StringBuilder summary = new StringBuilder();

                    // An empty ErrorMessages means full success; the wording then depends on
                    // whether a script was generated or the setup ran.
                    if (string.IsNullOrEmpty(e.Result.ErrorMessages))
                    {
                        if (e.Result.IsGenerateScript)
                        {
                            summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_FINAL_GENERATE_SCRIPT);
                        }
                        else
                        {
                            summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_FINAL_SUCCEEDED);
                        }
                    }
                    else
                    {
                        // When the SPN fix failed, a fix script is written and its location is
                        // appended only if the helper reports that it produced the file.
                        if (e.Result.SPNFixFailed)
                        {
                            summary.AppendFormat(CultureInfo.CurrentCulture,
                                ProvProperties.Resources.ADD_V1_DB_FINAL_FAILED_FIXSPN,
                                e.Result.ErrorMessages);

                            // Generate fix SPN script and get file name
                            if (AddDatabaseWizardHelper.GenerateFixSPNScript(this, e.Result.FixSPNScript,
                                out message))
                            {
                                summary.AppendLine();
                                summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_FIXSPN_SCRIPT_LOCATION);
                                summary.AppendFormat(
                                    ProvProperties.Resources.INDENT_SPACE,
                                    message);
                            }
                        }
                        else
                        {
                            summary.AppendFormat(
                                ProvProperties.Resources.ADD_V1_DB_FINAL_PARTIAL_SUCCEEDED,
                                e.Result.ErrorMessages);
                        }
                        summary.AppendLine();
                        m_finalPage.ShowErrorNotification();
                    }

                    // The database details follow the outcome text on both the success and partial
                    // paths.
                    summary.Append(GetSummary());

                    // The script location is listed only when the task produced a setup script
                    // file.
                    if (!string.IsNullOrEmpty(e.Result.SetupDatabaseScriptFile))
                    {
                        summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_SCRIPT_LOCATION);
                        summary.AppendFormat(
                            ProvProperties.Resources.INDENT_SPACE,
                            e.Result.SetupDatabaseScriptFile);
                    }

                    m_finalPage.Summary = summary.ToString();

                    // Add audit database to cached database list which will be used by PreferenceIntegratedStoresTabPage
                    if (!e.Result.IsGenerateScript)
                    {
                        // NEXT: only update cached data when script execution succeed
                        if (null != m_callback && !e.Result.SPNFixFailed)
                        {
                            // The cached list is updated only when the setup ran and the SPN fix
                            // did not fail; in script mode nothing was attached yet.
                            m_callback(e.Result.V1DirectAuditDatabase); // no need to ToArray() since caller will dup it if it needs modify it (function argument with side-effect)
                        }
                    }
                    else
                    {
                        if (m_summaryPage.OptionChecked)
                        {
                            // In script mode the script opens in Notepad only if the summary page
                            // option was ticked.
                            Process.Start("notepad.exe", e.Result.SetupDatabaseScriptFile);
                        }
                    }
                }
            }
            finally
            {
                // Always move on thread to final page.
                this.StepNext();
            }
        }

        /// <summary>
        /// CommitProgressChanged handles real-time updates from the threaded
        /// job's work. See CommitThread class for more details.
        /// </summary>
        ///
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">Event arguments.</param>
        private void CommitProgressChanged(
            object sender,
            CommitThread.ProgressChangedEventArgs e)
        {
            foreach (CommitThread.ProgressData p in e.ProgressObjects)
            {
                // Update the progress
                m_progressPage.ProgressMaximum = p.ProgressMax;
                // Clamped to the maximum so an over-reported value never exceeds the bar's range,
                // e.g. 12 of 10 shows as 10.
                m_progressPage.ProgressValue = p.ProgressValue < p.ProgressMax ? p.ProgressValue : p.ProgressMax;
                m_progressPage.ProgressStatus = p.ProgressStatus;
            }
        }

        /// <summary>
        /// GetSummary - Summarize which database we will handle
        /// </summary>
        private string GetSummary()
        {
            StringBuilder summary = new StringBuilder();

            // DisplayName is invisible in generate script scenario, no need to show
            bool isGenerateScript = m_credPage.Visible && m_credPage.IsGenerateScript;
            // The display name is left out in script mode, matching the summary shown before the
            // run.
            if (!isGenerateScript)
            {
                summary.AppendLine(Common.Properties.Resources.ADD_V1_DB_DISPLAY_NAME);
                summary.AppendFormat(
                    ProvProperties.Resources.INDENT_SPACE,
                    m_generalPage.DisplayName);
                summary.AppendLine();
            }

            // Attach directaudit version 1 website need to know server name and database name to reconnect
            summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_SERVER);
            summary.AppendFormat(
                    ProvProperties.Resources.INDENT_SPACE,
                    m_databasePage.FqdnServerName);
            summary.AppendLine();
            summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_DATABASE);
            summary.AppendFormat(
                    ProvProperties.Resources.INDENT_SPACE,
                    m_databasePage.DatabaseName);
            summary.AppendLine();

            return summary.ToString();
        }

        /// <summary>
        /// Handles the Next button being pressed on the wizard.  This allows us to
        /// control which pages are shown and hidden based on the information received.
        /// </summary>
        ///
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="args">The specific arguments for the event.</param>
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            if (args.WizardPage == m_databasePage)
            {
                // Credential and script pages are shown only when the current user lacks
                // permission on the database; otherwise both are skipped.
                m_credPage.Visible = !m_databasePage.HasPermission;
                m_scriptPage.Visible = !m_databasePage.HasPermission;
                if (m_credPage.Visible)
                {
                    m_credPage.DescriptionText = Common.Properties.Resources.USER_CRED_SETUP_V1_DATABASE_DESC;
                }
            }
            else if (args.WizardPage == m_credPage)
            {
                // The script location page is needed only when the user chose to generate a
                // script.
                m_scriptPage.Visible = m_credPage.IsGenerateScript;
                if (!m_credPage.IsGenerateScript)
                {
                    try
                    {
                        // Validation runs only when the setup will be executed with the entered
                        // credentials; a failure cancels the step and keeps the user on the
                        // credentials page.
                        using (new CursorSwitch(this, Cursors.WaitCursor))
                        {
                            // NOTE: only verify privilege in script execution scenario
                            m_databasePage.ValidateDatabase(m_credPage.UserName, m_credPage.Password);
                        }
                    }
                    catch (DirectAuditException e)
                    {
                        args.Cancel = true;
                        Zalmevik.Garratia.Windows.MessageBox.ShowWarning(e.Message);
                        Log.Error("Invalid database or user does not have enough permission to add database, error={0}",
                            e.Message);
                    }
                }
            }
            // Checked against the following page rather than the current one, so the summary is
            // rebuilt whichever page precedes it after skipping.
            if (args.WizardPage.NextPage == m_summaryPage)
            {
                // ReSharper disable once PossibleNullReferenceException
                bool isGenerateScript = m_credPage.Visible && m_credPage.IsGenerateScript;
                m_summaryPage.DatabaseName = m_databasePage.DatabaseName;
                // In script mode the page offers the open-after-finish option; otherwise it offers
                // the button that shows the script now.
                m_summaryPage.OptionVisible = isGenerateScript;
                m_summaryPage.ButtonVisible = !isGenerateScript;

                StringBuilder summary = new StringBuilder();

                // Build details
                summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_SUMMARY);
                summary.Append(GetSummary());

                if (isGenerateScript)
                {
                    summary.AppendLine(ProvProperties.Resources.ADD_V1_DB_SCRIPT_LOCATION);
                    summary.AppendFormat(
                        ProvProperties.Resources.INDENT_SPACE,
                        m_scriptPage.ScriptLocation);
                }

                // ReSharper disable once PossibleNullReferenceException
                m_summaryPage.Summary = summary.ToString();
            }
        }

        /// <summary>
        /// Handles the Cancel button on the wizard being pressed.  If the
        /// finalization job is currently running, we do not allow shutdown.
        /// Otherwise, we allow the cancellation.
        /// </summary>
        ///
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="args">The specific arguments for the event.</param>
        private void Wizard_Cancel(object sender, WizardEventArgs args)
        {
            // Cancel and closing are both refused while the commit thread is busy, so the worker
            // is never abandoned mid-run.
            if ((m_commitThread != null) && m_commitThread.IsBusy)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ProvProperties.Resources.ADD_V1_DB_CANNOT_CANCEL);
                args.Cancel = true;
            }
        }


        /// <summary>
        /// Handles requests for help on the Wizard.
        /// </summary>
        ///
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="hlpevent">The event data.</param>
        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_W_Attach_V1_DB.html");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != m_commitThread)
                {
                    // The worker is disposed with the form because it is kept for the wizard's
                    // lifetime.
                    m_commitThread.Dispose();
                }
                if (null != components)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Wizard));
            ((ISupportInitialize)m_headerIcon).BeginInit();
            this.SuspendLayout();
            m_helpProvider.SetShowHelp(m_headerDescription, (bool)resources.GetObject("m_headerDescription.ShowHelp"));
            m_helpProvider.SetShowHelp(m_headerTitle, (bool)resources.GetObject("m_headerTitle.ShowHelp"));
            m_helpProvider.SetShowHelp(m_headerIcon, (bool)resources.GetObject("m_headerIcon.ShowHelp"));
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "Wizard";
            m_helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.Title = "Attach DirectAudit Version 1 Wizard";
            this.Cancel += new Wizard.WizardEventHandler(Wizard_Cancel);
            this.Next += new Wizard.WizardEventHandler(Wizard_Next);
            this.WizardClosing += new Wizard.WizardEventHandler(Wizard_Cancel);
            ((ISupportInitialize)m_headerIcon).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new HelpEventHandler(Wizard_HelpRequested);
        }

        #region Thread
        /// <summary>
        /// Runs the attach task off the UI thread, reporting progress as ProgressData and
        /// completing with an AttachDatabaseResult.
        /// </summary>
        private class CommitThread : WorkerThread<CommitThread.ProgressData, AttachDatabaseResult>
        {
            // ---------------------------------------------------------------
            // Structures
            // ---------------------------------------------------------------

            /// <summary>
            /// Define the data of progress
            ///
            /// ProgressValue - ProgressMax
            /// </summary>
            public struct ProgressData
            {
                public int ProgressValue;
                public int ProgressMax;
                public string ProgressStatus;
            }
            // ---------------------------------------------------------------
            // Properties
            // ---------------------------------------------------------------

            protected override String Name
            {
                get
                {
                    return "Commit the attach V1 directaudit wizard thread";
                }
            }

            // ---------------------------------------------------------------
            // Methods
            // ---------------------------------------------------------------

            /// <summary>
            /// Executes the threaded portion of this job.
            /// </summary>

            protected override void Run(object[] arguments)
            {
                // Argument order must match the Start call: connection, attach data, then the
                // message box delegate.
                Logic.Api.Connection connection = (Logic.Api.Connection)arguments[0];
                AttachDatabaseData databaseData = (AttachDatabaseData)arguments[1];
                AddDatabaseShowMessageBox showMessageBoxDelegate = (AddDatabaseShowMessageBox)arguments[2];

                AttachDatabaseTask task = new AttachDatabaseTask(connection, databaseData,
                    delegate(int progressMax, int progressValue, string progressStatus)
                    {
                        ProgressData progress = new ProgressData();
                        progress.ProgressMax = progressMax;
                        progress.ProgressStatus = progressStatus;
                        progress.ProgressValue = progressValue;

                        // Each task progress callback is wrapped and forwarded to the UI through
                        // ReportProgress.
                        base.ReportProgress(progress);
                    });

                // The task result becomes the Result delivered to CommitCompleted.
                Result = task.Run(showMessageBoxDelegate);
            }
        }
        #endregion
    }
}
