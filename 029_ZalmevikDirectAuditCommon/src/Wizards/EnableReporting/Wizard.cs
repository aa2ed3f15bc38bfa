/*
 * Runs a Windows Forms wizard that collects reporting-database settings, credentials, an optional
 * script location, selected audit stores and a sync schedule, then applies them through an
 * EnableReportingTask. InitializePages chains the pages, and Wizard_Next changes which pages are
 * visible and fills in the summary before it appears. When the detect page becomes active, it
 * builds a ReportingConfigurationData from the pages and runs DetectThread. The thread's result is
 * stored in m_detectResult and handed to CommitThread once the progress page becomes active. Each
 * thread's completion handler calls StepNext, so the wizard moves forward on its own when
 * background work ends, and the final page's text is built from the commit result.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text;
using System.Diagnostics;
using System.Globalization;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using ADResult = System.Collections.Generic.KeyValuePair<string, string[]>;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using static Zalmevik.DirectAudit.Common.Logic.Task;
using Zalmevik.DirectAudit.Common.Logic.Api;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;
using Zalmevik.Garratia.Windows.Threading;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;

namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    /// <summary>
    /// Holds every page instance and both worker threads as fields. Each thread is created in its
    /// page's PageActive handler, and debug builds assert there that the field is still null.
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="connection"></param>
        public Wizard(Provider provider, Connection connection)
            : base()
        {
            // Wires the Next, Cancel, Finish and WizardClosing handlers on this form. The pages
            // themselves are created afterwards by InitializePages.
            InitializeComponent();
            // The provider is only passed on to the database page. The connection goes to the
            // database page, the audit store selection page and the commit thread, and
            // Wizard_Finish also checks it for null.
            this.m_provider = provider;
            this.m_connection = connection;

            this.InitializePages();
        }

        #region Public members

        /// <summary>
        /// Get the connection
        /// </summary>
        public Connection Connection
        {
            get
            {
                return this.m_connection;
            }
        }

        //
        // Indicate if the add audit store wizard should be launched after the wizard
        //
        public bool LaunchAddAuditStoreWizard
        {
            // Stays false unless Wizard_Finish has run and found a connection plus a visible,
            // checked option on the final page.
            get
            {
                return m_launchAddAuditStoreWizard;
            }
        }
        
        #endregion

        #region Private thread classes

        /// <summary>
        /// Commit reporting configuration thread class
        /// </summary>
        private class CommitThread : WorkerThread<CommitThread.ProgressData, EnableReportingResult>
        {
            /// <summary>
            /// Connection handed to EnableReportingTask, set once in the constructor.
            /// </summary>
            private readonly Connection m_connection;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="connection"></param>
            public CommitThread(Connection connection)
            {
                this.m_connection = connection;
            }

            /// <summary>
            /// <see cref="Zalmevik.Cfw.WorkerThread.Name"/>
            /// </summary>
            protected override string Name
            {
                get
                {
                    return "Commit the Configure Reporting Wizard thread";
                }
            }

            /// <summary>
            /// <see cref="Zalmevik.Cfw.WorkerThread.Run"/>
            /// </summary>
            /// <param name="arguments"></param>
            protected override void Run(object[] arguments)
            {
                Log.Verbose("Running EnableReporting Wizard Commit thread.");

                // Start passes the configuration as the only argument, so arguments[0] is the
                // ReportingConfigurationData taken from m_detectResult. An object of any other
                // type here would throw InvalidCastException.
                ReportingConfigurationData data = (ReportingConfigurationData)arguments[0];
                // The task reports progress through this callback. Each call is packed into a new
                // ProgressData and handed to ReportProgress, and the wizard receives these as
                // e.ProgressObjects in m_commitThread_ProgressChanged, possibly several per event.
                var task = new EnableReportingTask(data, m_connection, delegate(int progressMax, int progressValue, string progressStatus)
                {
                    ProgressData progress = new ProgressData();
                    progress.ProgressMax = progressMax;
                    progress.ProgressStatus = progressStatus;
                    progress.ProgressValue = progressValue;
                    ReportProgress(progress);
                });

                // m_commitThread_Completed reads this EnableReportingResult as e.Result, and only
                // when e.Error is null.
                this.Result = task.Run();
            }

            // Structure for passing progress updates
            public struct ProgressData
            {
                /// <summary>
                /// Value and maximum are stored exactly as the task reports them. The UI handler
                /// clamps the value to the maximum before display.
                /// </summary>
                public int ProgressValue;
                public int ProgressMax;
                public string ProgressStatus;
            }
        }

        /// <summary>
        /// Commit Completed Detection thread class
        /// </summary>
        private class DetectThread : WorkerThread<DetectThread.ProgressData, DetectThread.ResultData>
        {
            // Constants
            private const int PROGRESS_MAX = 1;

            /// <summary>
            /// One progress record reused for every report. StepProgress changes it and passes the
            /// struct by value, so each report carries a copy taken at that moment.
            /// </summary>
            private ProgressData m_progress;

            /// <summary>
            /// Constructor
            /// </summary>
            public DetectThread()
            {
                m_progress = new ProgressData();
                m_progress.ProgressMax = PROGRESS_MAX;
                // Status starts as the same detecting-settings text that m_detectPage shows before
                // the first report arrives.
                m_progress.ProgressStatus = Properties.Resources.STRING_DETECTING_SETTINGS;
                UpdateInterval = 0;
            }

            /// <summary>
            /// <see cref="Zalmevik.Cfw.WorkerThread.Name"/>
            /// </summary>
            protected override string Name
            {
                get
                {
                    return "Configure Reporting detect thread";
                }
            }

            /// <summary>
            /// Increment the progress value and report it
            /// </summary>
            private void StepProgress()
            {
                // Advances by one but never past ProgressMax. With PROGRESS_MAX of 1, the first
                // call moves 0 to 1, and any later call would leave it at 1.
                m_progress.ProgressValue = (m_progress.ProgressValue < m_progress.ProgressMax) ? m_progress.ProgressValue + 1 : m_progress.ProgressValue;
                ReportProgress(m_progress);
            }

            #region Private structures

            // Structure for passing progress updates
            public struct ProgressData
            {
                public int ProgressMax;
                public string ProgressStatus;
                public int ProgressValue;

                /// <summary>
                /// Multi-line text used by the Log.Trace call in DetectProgressChanged. It gives
                /// the type name first, then the value, maximum and status lines in that order.
                /// </summary>
                public override string ToString()
                {
                    StringBuilder text = new StringBuilder();
                    text.AppendLine(typeof(ProgressData).FullName);
                    text.Append("> ProgressValue = ");
                    text.AppendLine(ProgressValue.ToString());
                    text.Append("> ProgressMax = ");
                    text.AppendLine(ProgressMax.ToString());
                    text.Append("> ProgressStatus = ");
                    text.AppendLine(ProgressStatus);
                    return text.ToString();
                }
            }

            /// <summary>
            /// Carries the configuration back to the UI side. DetectCompleted stores it in
            /// m_detectResult, and the commit step reads ReportingConfiguration from there.
            /// </summary>
            public struct ResultData
            {
                public ReportingConfigurationData ReportingConfiguration;
            }

            #endregion

            /// <summary>
            /// <see cref="Zalmevik.Cfw.WorkerThread.Run"/>
            /// </summary>
            /// <param name="arguments"></param>
            protected override void Run(object[] arguments)
            {
                // Start must be given the configuration as the first argument. An empty array
                // fails here with ArgumentException rather than with an index error on the next
                // line.
                if (arguments.Length < 1)
                {
                    throw new ArgumentException("arguments");
                }
                ReportingConfigurationData reportingConfigurationData = (ReportingConfigurationData)arguments[0];

                // The result holds the same configuration object that was passed in, and Run
                // changes none of its settings.
                ResultData threadResult = new ResultData();
                threadResult.ReportingConfiguration = reportingConfigurationData;
                
                // A single step brings the bar from 0 to its maximum of 1 before the result is
                // set.
                StepProgress();

                // Return results
                this.Result = threadResult;
            }
        }
        #endregion

        #region Private event handlers
        /// <summary>
        /// Handle a help request for the wizard
        /// </summary>
        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initialize wizard pages
        /// </summary>
        private void InitializePages()
        {
            // Create pages
            m_reportingServerDatabasePage = new DatabasePage(m_provider, m_connection, DatabaseType.ReportingDatabase);
            m_selectPublishersPage = new SelectPublishersPage(m_connection);
            m_schedulingPage = new SchedulingPage();
            m_credPage = new UserCredentialsPage();
            m_scriptPage = new ScriptFilePage();
            m_summaryPage = new SummaryPage();
            m_progressPage = new WizardProgressPage();
            // Two separate WizardProgressPage instances: m_detectPage shows the detection step and
            // m_progressPage shows the commit. Each has its own PageActive handler that starts its
            // thread.
            m_detectPage = new WizardProgressPage();
            m_finalPage = new WizardFinalPage();


            // Initialize wizard page titles and text
            m_reportingServerDatabasePage.Title = Properties.Resources.WIZARD_REPORTING_DB_TITLE;
            m_selectPublishersPage.Title = Properties.Resources.WIZARD_REPORTING_SELECT_AUDIT_STORES;
            m_schedulingPage.Title = Properties.Resources.WIZARD_REPORTING_SELECT_SCHEDULE;
            m_summaryPage.Title = Properties.Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = Properties.Resources.WIZARD_SUMMARY_DESC;
            m_summaryPage.OptionText = Properties.Resources.SHOW_SQL_SCRIPTS_OPTION;
            m_summaryPage.ButtonText = Properties.Resources.SHOW_SQL_SCRIPTS_BUTTON;

            // Configure progress page
            m_progressPage.Title = Properties.Resources.WIZARD_PROGRESS_TITLE;
            m_progressPage.ProgressStatus = Properties.Resources.WIZARD_REPORTING_PROGRESS;
            // Entering the progress page starts the commit thread.
            m_progressPage.PageActive += new WizardEventHandler(m_progressPage_PageActive);

            // Configure detect page
            m_detectPage.Title = Properties.Resources.WIZARD_PROGRESS_TITLE;
            m_detectPage.ProgressStatus = Properties.Resources.STRING_DETECTING_SETTINGS;
            m_detectPage.PageActive += new WizardEventHandler(m_detectPage_PageActive);

            // Configure final page
            m_finalPage.Title = Properties.Resources.WIZARD_REPORTING_PROGRESS_FINAL;

            // Link pages
            this.FirstWizardPage = m_reportingServerDatabasePage;
            // Page order is database, credentials, script, audit stores, schedule, detect,
            // summary, progress, final. Wizard_Next switches Visible on the credential and script
            // pages depending on SQL roles and the script choice.
            m_reportingServerDatabasePage.NextPage = m_credPage;
            m_credPage.NextPage = m_scriptPage;
            m_scriptPage.NextPage = m_selectPublishersPage;
            m_selectPublishersPage.NextPage = m_schedulingPage;
            m_schedulingPage.NextPage = m_detectPage;
            m_detectPage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            // No way back from the progress page. m_progressPage_PageActive clears this link again
            // when the page is entered.
            m_progressPage.PreviousPage = null;
        }

        /// <summary>
        /// Collect the reporting configuration and start the detection thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void m_detectPage_PageActive(object sender, WizardEventArgs args)
        {
            // Debug builds assert that no detection thread exists yet when this page is entered.
            Debug.Assert(m_detectThread == null);

            // Previous page is not allowed
            m_detectPage.PreviousPage = null;
            
            // Start detection thread
            m_detectThread = new DetectThread();
            // Both events are subscribed before Start, so progress and completion reports always
            // find a handler.
            m_detectThread.ProgressChanged += new System.EventHandler<WorkerThread<DetectThread.ProgressData, DetectThread.ResultData>.ProgressChangedEventArgs>(DetectProgressChanged);
            m_detectThread.Completed += new System.EventHandler<WorkerThread<DetectThread.ProgressData, DetectThread.ResultData>.CompletedEventArgs>(DetectCompleted);
            ReportingConfigurationData data = new ReportingConfigurationData();
            // User name and password are taken only when the credential page was shown, that is,
            // when neither the sysadmin nor the db_owner check succeeded. Otherwise
            // ImpersonateConnectionInfo gets null for both.
            data.ReportingServer = new ImpersonateConnectionInfo(m_reportingServerDatabasePage.FqdnServerName, 
                m_reportingServerDatabasePage.DatabaseName, 
                m_credPage.Visible ? m_credPage.UserName : null,
                m_credPage.Visible ? m_credPage.Password : null,
                null);
            // Script generation is off whenever the credential page was hidden, whatever state its
            // checkbox holds.
            data.IsGenerateScript = m_credPage.Visible ? m_credPage.IsGenerateScript : false;
            // Script location stays null unless the script page is visible, and Wizard_Next ties
            // that to the credential page's generate-script choice.
            data.ScriptLocation = m_scriptPage.Visible ? m_scriptPage.ScriptLocation : null;
            data.AuditStores = m_selectPublishersPage.GetSelectedAuditStores();
            data.SyncSchedule = m_schedulingPage.SyncStartSchedule;
            int syncInterval;
            ReportingSyncIntervalUnitType syncIntervalUnit;
            // Interval and unit come from one call through out parameters and are stored as a
            // pair.
            m_schedulingPage.GetSyncFrequency(out syncInterval, out syncIntervalUnit);
            data.SyncInterval = syncInterval;
            data.SyncIntervalUnit = syncIntervalUnit;
            data.ReportingEngine = this.m_selectPublishersPage.ReportingEngine;
            // The data passed here is what DetectThread.Run reads back as arguments[0].
            m_detectThread.Start(this, data);
        }

        /// <summary>
        /// Detection complete
        /// </summary>
        /// <param name="e"></param>
        void DetectCompleted(object sender, WorkerThread<DetectThread.ProgressData, DetectThread.ResultData>.CompletedEventArgs e)
        {
            // Keeps the result for the commit step. It then points the summary page's Back at the
            // scheduling page, so stepping back skips the detect page, and advances without user
            // input.
            m_detectResult = e.Result;

            // Allow the user to step back to the scheduling page
            m_summaryPage.PreviousPage = m_schedulingPage;
            
            // Move to the summary page
            StepNext();
        }

        /// <summary>
        /// Report progress of detection
        /// </summary>
        void DetectProgressChanged(object sender, WorkerThread<DetectThread.ProgressData, DetectThread.ResultData>.ProgressChangedEventArgs e)
        {
            // Several progress reports can arrive in one event. Applying them in order leaves the
            // page showing the latest one.
            Log.Trace("ProgressObjects.Count = {0}", e.ProgressObjects.Count);
            foreach (DetectThread.ProgressData progress in e.ProgressObjects)
            {
                Log.Trace("ProgressData = {0}", progress);
                m_detectPage.ProgressStatus = progress.ProgressStatus;
                m_detectPage.ProgressMaximum = progress.ProgressMax;
                m_detectPage.ProgressValue = progress.ProgressValue;
            }
        }

        /// <summary>
        /// Start new thread for committing the reporting configuration
        /// </summary>
        void m_progressPage_PageActive(object sender, WizardEventArgs args)
        {
            // Debug builds assert that this wizard has not already started a commit.
            Debug.Assert(m_commitThread == null);

            // Previous page is not allowed
            m_progressPage.PreviousPage = null;

            // Start thread to commit the configuration
            ReportingConfigurationData data = m_detectResult.ReportingConfiguration;
            // Commits the configuration that DetectThread returned, so detection must have
            // completed before this page is reached. In the chain, the summary page sits between
            // the two.
            m_commitThread = new CommitThread(m_connection);
            m_commitThread.ProgressChanged += new System.EventHandler<WorkerThread<CommitThread.ProgressData, EnableReportingResult>.ProgressChangedEventArgs>(m_commitThread_ProgressChanged);
            m_commitThread.Completed += new System.EventHandler<WorkerThread<CommitThread.ProgressData, EnableReportingResult>.CompletedEventArgs>(m_commitThread_Completed);
            m_commitThread.Start(this, data);
        }

        /// <summary>
        /// Commit thread finished, display the result or the error message
        /// on the completion page and proceed to it
        /// </summary>
        void m_commitThread_Completed(object sender, WorkerThread<CommitThread.ProgressData, EnableReportingResult>.CompletedEventArgs e)
        {
            // StepNext is in finally, so the wizard moves to the final page even if building the
            // message or opening the scripts throws.
            try
            {
                if (e.Error != null)
                {
                    // A thread error shows only the formatted error text, without the settings
                    // summary that the other branch adds.
                    m_finalPage.Summary = string.Format(CultureInfo.CurrentCulture, Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_FINAL_FAILED, e.Error.Message);
                    m_finalPage.ShowErrorNotification();
                }
                else
                {
                    StringBuilder finalMessage = new StringBuilder();
                    // When ErrorMessages is empty, the text is the generate-script or succeeded
                    // message depending on IsGenerateScript. Otherwise the partial-success text is
                    // formatted with the errors and the error notification is shown.
                    if (string.IsNullOrEmpty(e.Result.ErrorMessages))
                    {
                        if (e.Result.IsGenerateScript)
                        {
                            finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_FINAL_GENERATE_SCRIPT);
                        }
                        else
                        {
                            finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_FINAL_SUCCEEDED);
                        }
                    }
                    else
                    {
                        finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_FINAL_PARTIAL_SUCCEEDED, e.Result.ErrorMessages);
                        finalMessage.AppendLine();
                        m_finalPage.ShowErrorNotification();
                    }

                    // The same settings block shown on the summary page, read again from the pages
                    // rather than from the commit result.
                    finalMessage.Append(GetSummary());
                    
                    // Script paths are listed only when a server script path came back. The server
                    // and database script paths are then each written through the INDENT_SPACE
                    // format.
                    if (!string.IsNullOrEmpty(e.Result.SetupServerScriptFile))
                    {
                        finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_SCRIPT_LOCATION);
                        finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, e.Result.SetupServerScriptFile);
                        finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, e.Result.SetupDatabaseScriptFile);
                    }

                    m_finalPage.Summary = finalMessage.ToString();
                    // Scripts are opened only when they were generated and the summary page's
                    // option was ticked. The server script opens with notepad.exe, and the
                    // database script is passed to AddDatabaseWizardHelper.OpenScriptAndMove.
                    if (e.Result.IsGenerateScript && this.m_summaryPage.OptionChecked)
                    { 
                        // Open the server script in Notepad if they ask for it
                        System.Diagnostics.Process.Start("notepad.exe", e.Result.SetupServerScriptFile);

                        // Open the database script and move it
                        AddDatabaseWizardHelper.OpenScriptAndMove(e.Result.SetupDatabaseScriptFile);
                    }
                }
            }
            finally
            {
                StepNext();
            }
        }

        /// <summary>
        /// Commit thread has progress updates, display them and update the progress value
        /// as well as the status
        /// </summary>
        void m_commitThread_ProgressChanged(object sender, WorkerThread<CommitThread.ProgressData, EnableReportingResult>.ProgressChangedEventArgs e)
        {
            // Applies every report in order. The value is clamped, so a task reporting 12 of 10
            // shows a full bar at 10 instead of a value above the maximum.
            foreach (CommitThread.ProgressData progress in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progress.ProgressMax;
                m_progressPage.ProgressValue = (progress.ProgressValue < progress.ProgressMax) ? progress.ProgressValue : progress.ProgressMax;
                m_progressPage.ProgressStatus = progress.ProgressStatus;
            }
        }

        /// <summary>
        /// Builds the label and value block shared by the summary page and the final page. Each
        /// label line is followed by its value formatted through INDENT_SPACE and a line break, for
        /// server, database, reporting engine and selected audit stores.
        /// </summary>
        private string GetSummary()
        {
            StringBuilder finalMessage = new StringBuilder();

            finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.REPORTING_DATABASE_SERVER_NAME);
            finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, m_reportingServerDatabasePage.FqdnServerName);
            finalMessage.AppendLine();
            finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.REPORTING_DATABASE_DATABASE_NAME);
            finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, m_reportingServerDatabasePage.DatabaseName);
            finalMessage.AppendLine();
            finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.REPORTING_ENGINE_NAME);
            finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, m_selectPublishersPage.ReportingEngine);
            finalMessage.AppendLine();

            // Store names are joined with a bare comma, so stores named A and B give "A,B", and
            // with none selected the value is empty.
            List<string> auditStores = new List<string>();
            var dataSources = m_selectPublishersPage.GetSelectedAuditStores();
            foreach (var dataSource in dataSources)
            {
                auditStores.Add(dataSource.AuditStoreName);
            }
            finalMessage.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.REPORTING_AUDIT_STORES);
            finalMessage.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, String.Join(",", auditStores.ToArray()));
            finalMessage.AppendLine();

            return finalMessage.ToString();
        }

        /// <summary>
        /// User pressed next. Check the settings of the current page and
        /// prepare the summary page when it comes next
        /// </summary>
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            // Role checks run only when leaving the database page and only if no earlier handler
            // has already cancelled the step.
            if (args.WizardPage == m_reportingServerDatabasePage && !args.Cancel)
            {
                // Check if we are owner of this database, if so, there is no need to create the login 
                // for the reporting services.  
                SqlPermission sqlprotector = new SqlPermission(m_reportingServerDatabasePage.FqdnServerName, m_reportingServerDatabasePage.DatabaseName, m_reportingServerDatabasePage.AdditionalConnectionParameters);
                bool isDBOwner = false;
                try
                {
                    // A failed check is logged and counts as not a member. If both fail, the
                    // credential page is shown.
                    isDBOwner = sqlprotector.IsRoleMember(SqlDatabaseRole.DBOwner);
                }
                catch (Exception ex)
                {
                    Log.Warning("Failed to detect if user is owner of database {0}-{1} {2}", m_reportingServerDatabasePage.FqdnServerName, m_reportingServerDatabasePage.DatabaseName, ex.Message);
                }
                bool isSysAdmin = false;
                try
                {
                    isSysAdmin = sqlprotector.IsRoleMember(SqlServerRole.SysAdmin);
                }
                catch (Exception ex)
                {
                    Log.Warning("Failed to detect if user is administrator of server {0} {1}", m_reportingServerDatabasePage.FqdnServerName, ex.Message);
                }
                
                // If user is sysadmin or DBOwner, there is no need to collect credential.
                m_credPage.Visible = !isSysAdmin && !isDBOwner;

                // script should only be generated when the user is not sa or dbowner
                m_scriptPage.Visible = m_credPage.Visible;
            }
            else if (args.WizardPage == m_credPage)
            {
                // When leaving the credential page, the script page stays visible only if the user
                // chose to generate a script.
                m_scriptPage.Visible = m_credPage.IsGenerateScript;
                // Without script generation, the entered credentials are tested now. A
                // DirectAuditException cancels the step so the user stays on the credential page
                // and sees a warning.
                if (!m_credPage.IsGenerateScript)
                {
                    // If we do not need to generate script, we need to make sure 
                    // the user credential has the enough permission. If not, stay in the credential page

                    try
                    {
                        // The wait cursor is switched back when the using block ends, also when
                        // validation throws.
                        using (new CursorSwitch(this, Cursors.WaitCursor))
                        {
                            m_reportingServerDatabasePage.ValidateDatabase(m_credPage.UserName, m_credPage.Password);
                        }
                    }
                    catch (DirectAuditException e)
                    {
                        args.Cancel = true;
                        MessageBox.ShowWarning(e.Message);
                        Log.Error("Invalid database or user does not have enough permission to add database, error={0}", e.Message);
                    }
                }
            }
            else if (args.WizardPage == m_selectPublishersPage)
            {
                // At least one selected store must have EnableReporting set. A selection whose
                // stores all have it off is rejected the same way as an empty selection.
                bool hasSelectedStore = false;
                foreach (var dataSource in m_selectPublishersPage.GetSelectedAuditStores())
                {
                    if (dataSource.EnableReporting)
                    {
                        hasSelectedStore = true;
                        break;
                    }
                }
                if (!hasSelectedStore)
                {
                    MessageBox.ShowError(Zalmevik.DirectAudit.Common.Properties.Resources.ERROR_REPORTING_NO_AUDIT_STORES_SELECTED);
                    args.Cancel = true;
                }
            }
            else if (args.WizardPage == m_schedulingPage)
            {
                // Points the schedule page at the detect page on every pass, so moving forward
                // from scheduling always goes through detection before the summary.
                m_schedulingPage.NextPage = m_detectPage;
            }

            // Runs for any page whose next page is the summary, after the page-specific checks
            // above. In the chain built by InitializePages, only m_detectPage links there.
            if (args.WizardPage.NextPage == m_summaryPage)
            {
                // Script mode needs both a visible credential page and the generate-script choice.
                // It decides whether the summary page shows its option checkbox or its button,
                // never both.
                bool showscript = m_credPage.Visible && m_credPage.IsGenerateScript;
                m_summaryPage.DatabaseName = this.m_reportingServerDatabasePage.DatabaseName;
                m_summaryPage.ReportingEngine = this.m_selectPublishersPage.ReportingEngine;

                // Set up summary page to show/hide script generation option
                m_summaryPage.OptionVisible = showscript;
                m_summaryPage.ButtonVisible = !showscript;

                StringBuilder sb = new StringBuilder();

                // The opening line is the script wording in script mode. Otherwise it is the
                // add-database or existing-database wording, chosen by the database page's
                // TaskType, followed by a blank line and the shared settings block.
                if (showscript)
                {
                    sb.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_SUMMARY_SCRIPT);
                }
                else if (this.m_reportingServerDatabasePage.TaskType == DatabaseTaskType.AddDatabase)
                {
                    sb.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_SUMMARY);
                }
                else
                {
                    sb.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_SUMMARY_DATABASE);
                }
                sb.AppendLine();
                sb.Append(GetSummary());
                // In script mode the chosen script location is added after the settings block.
                if (showscript == true)
                {
                    sb.AppendLine(Zalmevik.DirectAudit.Common.Properties.Resources.ENABLE_REPORTING_SCRIPT_LOCATION);
                    sb.AppendFormat(Zalmevik.DirectAudit.Common.Properties.Resources.INDENT_SPACE, m_scriptPage.ScriptLocation);
                }
                m_summaryPage.Summary = sb.ToString();
            }
        }

        /// <summary>
        /// Display a warning if the commit thread is still running
        /// as it cannot be canceled
        /// </summary>
        private void Wizard_Cancel(object sender, WizardEventArgs args)
        {
            // Both the Cancel event and WizardClosing are wired to this handler. While the commit
            // thread is busy, closing the window is refused the same way as pressing Cancel.
            if (m_commitThread != null && m_commitThread.IsBusy)
            {
                MessageBox.ShowWarning(Properties.Resources.ENABLE_REPORTING_CANNOT_CANCEL);
                args.Cancel = true;
            }
        }

        /// <summary>
        /// User selected OK, set a flag if the add new audit store wizard should be
        /// run when this wizard exits
        /// </summary>
        private void Wizard_Finish(object sender, WizardEventArgs args)
        {
            // The flag needs a connection plus a visible and checked option on the final page. Any
            // one of them missing leaves it false.
            m_launchAddAuditStoreWizard = (m_connection != null &&
                                        m_finalPage.OptionVisible == true &&
                                        m_finalPage.OptionChecked == true);
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Dispose the commit thread if wizard is cancelled
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases both worker threads only when disposing and only if they were created, then
            // the designer container, before the base form disposes itself.
            if (disposing)
            {
                if (m_commitThread != null)
                {
                    m_commitThread.Dispose();
                }
                if (m_detectThread != null)
                {
                    m_detectThread.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component initialization

        /// <summary>
        /// Applies form resources and help settings and sets the title. It wires Cancel and
        /// WizardClosing both to Wizard_Cancel, Next to Wizard_Next, Finish to Wizard_Finish, and
        /// HelpRequested to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Configure Audit Management Wizard";
            this.Cancel += new WizardEventHandler(this.Wizard_Cancel);
            this.Next += new WizardEventHandler(this.Wizard_Next);
            this.Finish += new WizardEventHandler(this.Wizard_Finish);
            this.WizardClosing += new WizardEventHandler(this.Wizard_Cancel);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new HelpEventHandler(this.Wizard_HelpRequested);
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Created when the progress page becomes active. Wizard_Cancel checks IsBusy on it, and
        /// Dispose checks it for null.
        /// </summary>
        private CommitThread m_commitThread;
        /// <summary>
        /// A struct, so until DetectCompleted assigns it, its ReportingConfiguration is null.
        /// m_progressPage_PageActive reads it, so detection has to finish first.
        /// </summary>
        private DetectThread.ResultData m_detectResult;
        private DatabasePage m_reportingServerDatabasePage;
        private SelectPublishersPage m_selectPublishersPage;
        private SchedulingPage m_schedulingPage;
        private UserCredentialsPage m_credPage;
        private ScriptFilePage m_scriptPage;
        private SummaryPage m_summaryPage;
        private WizardProgressPage m_progressPage;
        private WizardProgressPage m_detectPage;
        /// <summary>
        /// Created when the detect page becomes active and null until then, which Dispose checks.
        /// </summary>
        private DetectThread m_detectThread;
        private WizardFinalPage m_finalPage;
        private Connection m_connection;
        private Provider m_provider;
        /// <summary>
        /// Set only in Wizard_Finish and exposed read-only as LaunchAddAuditStoreWizard.
        /// </summary>
        private bool m_launchAddAuditStoreWizard;
        /// <summary>
        /// Container disposed in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion
    }

}
