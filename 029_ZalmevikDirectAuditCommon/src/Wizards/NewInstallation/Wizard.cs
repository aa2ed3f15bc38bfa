/*
 * Drives a wizard that creates a new management installation. The constructor builds the pages
 * once and chains them. As the user advances, the Next handler changes which later pages are
 * visible and validates credentials and accounts. When the progress page becomes active, every
 * page's values are gathered into a CreateInstallData, which a CommitThread runs in the
 * background. Progress and completion events from that thread update the progress and final pages,
 * and completion always steps to the final page. Finish records whether a follow-up wizard should
 * launch; the caller reads this through Connection and LaunchAddAuditStoreWizard.
 */
extern alias gateway;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.Garratia.Windows.Threading;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// Class of the new installation wizard.
    /// </summary>
    public partial class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        #region Private members
        /// <summary>
        /// Supplies the provider, the domain controller and the Connect call used across the
        /// wizard.
        /// </summary>
        Session m_session;
        /// <summary>
        /// Created only when the progress page becomes active and null before that, which
        /// Wizard_Cancel and Dispose both check.
        /// </summary>
        CommitThread m_commitThread = null;
        /// <summary>
        /// Pages are kept in fields because later handlers read their values and compare
        /// args.WizardPage against them by reference.
        /// </summary>
        GeneralPage m_generalPage = null;
        DatabasePage m_databasePage = null;
        DatabaseAdvancedSettingsPage m_databaseAdvancedSettingsPage = null;
        UserCredentialsPage m_credPage = null;
        ScriptFilePage m_scriptPage = null;
        PublicationPage m_publicationPage = null;
        LicensePage m_licensePage = null;
        SummaryPage m_summaryPage = null;
        WizardProgressPage m_progressPage = null;
        WizardFinalPage m_finalPage = null;
        AuditOptionPage m_auditOptionPage = null;

        //
        // connection will be returned to caller for calling of AddAuditStore 
        // wizard
        //
        Logic.Api.Connection m_connection = null;

        //
        // updated in wizard Finish handler based on whether the option to launch
        // AddAuditStore wizard was checked
        //
        bool m_launchAddAuditStoreWizard = false;

        #endregion

        /// <summary>
        /// Constructor
        /// Intializes the wizard
        /// </summary>
        /// <param name="session">Audit and deposit session.</param>
        public Wizard(Session session)
        {
            // InitializeComponent runs first so the handlers are wired; m_session must be assigned
            // before InitializePages, which reads m_session.Provider.
            InitializeComponent();
            m_session = session;
            InitializePages();
        }

        #region Private Methods
        /// <summary>
        /// Initializes the wizard pages.
        /// </summary>
        private void InitializePages()
        {
            //
            // initialize pages
            //
            m_generalPage = new GeneralPage(m_session.Provider);
            // This DatabasePage is told to target the management database.
            m_databasePage = new DatabasePage(m_session.Provider, DatabaseType.ManagementDatabase);
            m_databaseAdvancedSettingsPage = new DatabaseAdvancedSettingsPage();
            m_credPage = new UserCredentialsPage();
            m_scriptPage = new ScriptFilePage();
            m_publicationPage = new PublicationPage(m_session.Provider);
            m_licensePage = new LicensePage();
            // The summary page type comes from the AddManagementDatabase namespace.
            m_summaryPage = new AddManagementDatabase.SummaryPage();
            m_summaryPage.HelpRequested += new HelpEventHandler(SummaryPage_HelpRequested);
            m_progressPage = new WizardProgressPage();
            m_finalPage = new WizardFinalPage();
            m_finalPage.HelpRequested += new HelpEventHandler(FinalPage_HelpRequested);
            m_auditOptionPage = new AuditOptionPage();
            
            //
            //initialize text on page
            m_databasePage.Title = Resources.WIZARD_MGNT_DB_TITLE;

            m_summaryPage.Title = Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.WIZARD_SUMMARY_DESC;
            m_summaryPage.OptionText = Resources.SHOW_SQL_SCRIPTS_OPTION;
            m_summaryPage.ButtonText = Resources.SHOW_SQL_SCRIPTS_BUTTON;    
            m_progressPage.Title = Resources.WIZARD_PROGRESS_TITLE;
            m_progressPage.ProgressStatus = Resources.NEW_INSTALL_PROGRESS_INSTALL;
            // The commit starts when this page becomes active, not on the Next click from the
            // summary page.
            m_progressPage.PageActive += new WizardEventHandler(m_progressPage_PageActive);
            m_finalPage.Title = Resources.NEW_INSTALL_FINAL_TITLE;
            m_finalPage.ShowOptionPanel(Resources.LAUNCH_ADD_AUDIT_STORE_WIZARD);
            // The follow-up wizard option starts checked; Wizard_Finish still requires a
            // connection and a visible option before it sets the launch flag.
            m_finalPage.OptionChecked = true;

            // Pages are chained in this fixed order; the Next handler hides or shows pages through
            // Visible instead of relinking them.
            this.FirstWizardPage = m_generalPage;
            m_generalPage.NextPage = m_databasePage;
            m_databasePage.NextPage = m_credPage;
            m_credPage.NextPage = m_scriptPage;
            m_scriptPage.NextPage = m_databaseAdvancedSettingsPage;
            m_databaseAdvancedSettingsPage.NextPage = m_licensePage;
            m_licensePage.NextPage = m_publicationPage;
            m_publicationPage.NextPage = m_auditOptionPage;
            m_auditOptionPage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            // Leaves the progress page with no previous page, so it has no link back to the
            // summary.
            m_progressPage.PreviousPage = null;
        }
        /// <summary>
        /// Called when the help for the summary page is requested (i.e., F1 pressed.)
        /// </summary>
        /// <param name="sender">The object sending this message.</param>
        /// <param name="hlpevent">The <see cref="System.Windows.Forms.HelpEventArgs"/> that came with this message.</param>
        private void SummaryPage_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "Audit_Mgr_W_Summary.html");
        }
        /// <summary>
        /// Called when the help for the final page is requested (i.e., F1 pressed.)
        /// </summary>
        /// <param name="sender">The object sending this message.</param>
        /// <param name="hlpevent">The <see cref="System.Windows.Forms.HelpEventArgs"/> that came with this message.</param>
        private void FinalPage_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "Audit_Mgr_W_Complete.html");
        }
        /// <summary>
        /// Called when progress page is active.
        /// </summary>
        /// <param name="sender">Object sending this message.</param>
        /// <param name="args">Event args.</param>
        private void m_progressPage_PageActive(object sender, Wizard.WizardEventArgs args)
        {
            // Takes a snapshot of every page's values once, when progress starts; later edits on
            // the pages do not reach the task.
            CreateInstallData createInstallData = new CreateInstallData();
            createInstallData.DomainController = m_session.DomainController;
            createInstallData.Name = m_generalPage.DisplayName;
            createInstallData.Server = m_databasePage.FqdnServerName;
            createInstallData.Database = m_databasePage.DatabaseName;
            createInstallData.AdditionalConnectionParameters = m_databasePage.AdditionalConnectionParameters;
            // Credentials, the script flag and the script location are used only when their pages
            // are visible; otherwise they are empty or false, so leftover input on a hidden page
            // is ignored.
            createInstallData.UserName = m_credPage.Visible ? m_credPage.UserName : String.Empty;
            createInstallData.Password = m_credPage.Visible ? m_credPage.Password : String.Empty;
            createInstallData.IsGenerateScript = m_credPage.Visible ? m_credPage.IsGenerateScript : false;
            createInstallData.ScriptLocation = m_scriptPage.Visible ? m_scriptPage.ScriptLocation : String.Empty;
            createInstallData.LicenseKeys = m_licensePage.LicenseKeys;
            // The page exposes an enable flag while the data expects a disable flag, hence the
            // negation.
            createInstallData.DisableVideoAudit = !m_auditOptionPage.EnableVideoAudit;
            createInstallData.PublicationLocation = m_publicationPage.PublicationLocation;
            createInstallData.DisableSelfReview = m_auditOptionPage.DisableSelfReview;
            createInstallData.DisableSelfDelete = m_auditOptionPage.DisableSelfDelete;
            createInstallData.CustomExecuteAs = m_databaseAdvancedSettingsPage.ExecuteAs;

            // A new thread is created on each activation; its handlers are attached before Start
            // is called.
            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;
            
            // send in UI context 
            //
            m_commitThread.Start(this, createInstallData);
        }
        /// <summary>
        /// Event happened when implement the commit.
        /// </summary>
        /// <param name="sender">Object sending this message.</param>
        /// <param name="e">CommitThread completed event args.</param>
        private void CommitCompleted(object sender, CommitThread.CompletedEventArgs e)
        {
            // The finally block makes StepNext run on every path, including the early return on
            // error, so the wizard always reaches the final page.
            try
            {
                // Error is set when the task failed outright; e.Result is not read in that case.
                if (e.Error != null)
                {
                    m_finalPage.Summary = string.Format(CultureInfo.CurrentCulture, Resources.NEW_INSTALL_FINAL_FAILED, e.Error.Message);
                    m_finalPage.ShowErrorNotification();
                    return;
                }
                StringBuilder finalResult = new StringBuilder();
                // Non-empty ErrorMessages means the task completed but reported errors, which is
                // shown as a partial success.
                if (String.IsNullOrEmpty(e.Result.ErrorMessages))
                {
                    if (e.Result.IsGenerateScript)
                    {
                        finalResult.AppendLine(Resources.ADD_INSTALLATION_DB_FINAL_GENERATE_SCRIPT);
                        // Only scripts were generated, so the option to launch the follow-up
                        // wizard is hidden.
                        m_finalPage.OptionVisible = false;
                    }
                    else
                    {
                        finalResult.AppendLine(Resources.NEW_INSTALL_FINAL_SUCCEEDED);
                    }
                }
                else
                {
                    finalResult.AppendFormat(Resources.NEW_INSTALL_FINAL_PARTIAL_SUCCEEDED, e.Result.ErrorMessages);
                    finalResult.AppendLine();
                    m_finalPage.ShowErrorNotification();
                }

                // GetSummary reads the page values again, so the final text lists the same
                // settings as the summary page did.
                finalResult.Append(GetSummary());


                if (!String.IsNullOrEmpty(e.Result.PublicationLocation))
                {
                    finalResult.AppendLine(Resources.NEW_INSTALL_ADLOCATION);
                    finalResult.AppendFormat(Resources.INDENT_SPACE, e.Result.PublicationLocation);
                }

                // Both script paths are listed under one heading, and only when the server script
                // path is set.
                if (!String.IsNullOrEmpty(e.Result.SetupServerScriptFile))
                {
                    finalResult.AppendLine(Resources.NEW_INSTALL_SCRIPT_LOCATION);
                    finalResult.AppendFormat(Resources.INDENT_SPACE, e.Result.SetupServerScriptFile);
                    finalResult.AppendFormat(Resources.INDENT_SPACE, e.Result.SetupDatabaseScriptFile);
                }
                m_finalPage.Summary = finalResult.ToString();
                // A connection is opened only after a real install; in script mode it stays null,
                // and Wizard_Finish then leaves the launch flag false.
                if (!e.Result.IsGenerateScript)
                {
                    m_connection = m_session.Connect(e.Result.Server, e.Result.Database, e.Result.AdditionalConnectionParameters);
                }
                else if(m_summaryPage.OptionChecked)
                {
                    // In script mode with the summary page option checked, the server script opens
                    // in Notepad and the database script is passed to the helper.
                    Process.Start("notepad.exe", e.Result.SetupServerScriptFile);
                    AddDatabaseWizardHelper.OpenScriptAndMove(e.Result.SetupDatabaseScriptFile);                     
                }
            }
            finally
            {
                StepNext();
            }
        }

        /// <summary>
        /// Event happened when commit progress.
        /// </summary>
        /// <param name="sender">Object sending this message.</param>
        /// <param name="e">CommitThread progress changed event args.</param>
        private void CommitProgressChanged(object sender, CommitThread.ProgressChangedEventArgs e)
        {
            // Each progress object overwrites the page, so the last one in the batch is what stays
            // on screen.
            foreach (CommitThread.ProgressData pro in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = pro.ProgressMax;
                // The value is capped at the maximum; e.g. a value of 12 with a maximum of 10
                // shows 10.
                m_progressPage.ProgressValue = pro.ProgressValue < pro.ProgressMax ? pro.ProgressValue : pro.ProgressMax;
                m_progressPage.ProgressStatus = pro.ProgressStatus;
            }
        }
        /// <summary>
        /// Used to a summary string.
        /// </summary>
        /// <returns>A summary of the source information.</returns>
        private string GetSummary()
        {
            StringBuilder finalResult = new StringBuilder();
            // Same test the Next handler uses for script mode: the credentials page must be
            // visible and set to generate scripts.
            bool generateScript = m_credPage.Visible && m_credPage.IsGenerateScript;
            // In script mode the name, audit options and licences are left out; the server,
            // database, execute-as account and connection parameters are always listed.
            if (!generateScript)
            {
                finalResult.AppendLine(Resources.NEW_INSTALL_NAME);
                finalResult.AppendFormat(Resources.INDENT_SPACE, m_generalPage.DisplayName);
                finalResult.AppendLine();

                finalResult.AppendLine(Resources.ENABLE_VIDEO_AUDIT);
                finalResult.AppendFormat(Resources.INDENT_SPACE, m_auditOptionPage.EnableVideoAudit);
                finalResult.AppendLine(Resources.DISABLE_SELF_REVIEW);
                finalResult.AppendFormat(Resources.INDENT_SPACE, m_auditOptionPage.DisableSelfReview);
                finalResult.AppendLine(Resources.DISABLE_SELF_DELETE);
                finalResult.AppendFormat(Resources.INDENT_SPACE, m_auditOptionPage.DisableSelfDelete);
                finalResult.AppendLine();
            }
            finalResult.AppendLine(Resources.NEW_INSTALL_SERVER);
            finalResult.AppendFormat(Resources.INDENT_SPACE, m_databasePage.FqdnServerName);
            finalResult.AppendLine();
            finalResult.AppendLine(Resources.NEW_INSTALL_DATABASE);
            finalResult.AppendFormat(Resources.INDENT_SPACE, m_databasePage.DatabaseName);
            finalResult.AppendLine();
            finalResult.AppendLine(Resources.WIZARD_SUMMARY_DB_SERVICE_ACCOUNT);
            finalResult.AppendFormat(Resources.INDENT_SPACE, m_databaseAdvancedSettingsPage.ExecuteAsDisplayName);
            finalResult.AppendLine();
            finalResult.AppendLine(Resources.WIZARD_SUMMARY_ADDITIONAL_CONNECTION_PARAMETERS);
            finalResult.AppendFormat(Resources.INDENT_SPACE, m_databasePage.AdditionalConnectionParametersDisplayName);
            finalResult.AppendLine();

            if (!generateScript)
            {
                finalResult.AppendLine(Resources.NEW_INSTAL_LICENSE);
                finalResult.AppendLine(m_licensePage.LicenseKeySummary);
            }
            return finalResult.ToString();
        }

        /// <summary>
        /// Called when moving to the next page. Updates the visibility of the following pages,
        /// validates the entered settings and prepares the summary.
        /// </summary>
        /// <param name="sender">Object sending this message.</param>
        /// <param name="args">Event args.</param>
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            if (args.WizardPage == m_databasePage)
            {
                // Advanced settings apply only when creating a database; the credential and script
                // pages appear only when the current login lacks permission.
                m_databaseAdvancedSettingsPage.Visible = m_databasePage.TaskType == DatabaseTaskType.CreateDatabase;
                m_credPage.Visible = !m_databasePage.HasPermission;
                m_scriptPage.Visible = !m_databasePage.HasPermission;
                // The licence page is shown again here because the credentials branch may have
                // hidden it on an earlier pass.
                m_licensePage.Visible = true;

                if (m_credPage.Visible)
                {
                    // Adjust the inital page description based on the chosen database task type.
                    m_credPage.DescriptionText = m_databasePage.TaskType == DatabaseTaskType.CreateDatabase ?
                        Resources.USER_CRED_CREATE_DATABASE_DESC : Resources.USER_CRED_SETUP_DATABASE_DESC;
                }
                else
                {
                    //Use the current login to connect to the database
                    m_databaseAdvancedSettingsPage.PotentialExecuteAsLogins =
                        Logic.Validation.GetExecuteAsSysadmins(m_databasePage.FqdnServerName, null, null, m_databasePage.AdditionalConnectionParameters);
                }
            }

            else if (args.WizardPage == m_databaseAdvancedSettingsPage)
            {
                // The summary receives the raw ExecuteAs value, which may be null; the fallback
                // below is used only for the check and the warning text.
                m_summaryPage.CustomExecuteAs = m_databaseAdvancedSettingsPage.ExecuteAs;
                // A null ExecuteAs stands for the local system account, which is translated from
                // its well-known SID to an account name.
                string executeAs = m_databaseAdvancedSettingsPage.ExecuteAs ?? new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
                // In script mode the check is skipped and the warning always shows; otherwise it
                // shows only when validation fails. The warning does not cancel the step.
                if ((m_credPage.Visible && m_credPage.IsGenerateScript) || !Logic.Validation.ValidateSysadminRights(m_databasePage.FqdnServerName, m_credPage.UserName, m_credPage.Password, m_databasePage.AdditionalConnectionParameters, executeAs))
                {
                    MessageBox.ShowWarning(string.Format(Resources.WARN_EXECUTEAS_ACCOUNT_VALIDATION_FAILED, executeAs));
                }
            }

            else if (args.WizardPage == m_credPage)
            {
                // Script mode shows the script page and hides the licence, audit option and
                // publication pages; otherwise the reverse applies.
                m_scriptPage.Visible = m_credPage.IsGenerateScript;
                m_licensePage.Visible = !m_credPage.IsGenerateScript;
                m_auditOptionPage.Visible = !m_credPage.IsGenerateScript;
                m_publicationPage.Visible = !m_credPage.IsGenerateScript;
                if (!m_credPage.IsGenerateScript)
                {
                    try
                    {
                        using (new CursorSwitch(this, Cursors.WaitCursor))
                        {
                            // Validation failures here arrive as DirectAuditException and are
                            // handled by the catch below.
                            m_databasePage.ValidateDatabase(m_credPage.UserName, m_credPage.Password);

                            m_databaseAdvancedSettingsPage.PotentialExecuteAsLogins =
                                Logic.Validation.GetExecuteAsSysadmins(m_databasePage.FqdnServerName, 
                                m_credPage.UserName, m_credPage.Password, m_databasePage.AdditionalConnectionParameters);
                        }
                    }
                    catch (DirectAuditException ex)
                    {
                        // Clears the entered credentials, and the cancel below keeps the user on
                        // this page to enter them again.
                        m_credPage.UserName = string.Empty;
                        m_credPage.Password = string.Empty;

                        // Clear the username and password and cacnel the event.
                        args.Cancel = true;
                        MessageBox.ShowWarning(ex.Message);
                        Log.Error("Invalid database or user does not have enough permission to add database, error={0}", ex.Message);

                        // Adjust the inital page description based on the chosen database task type.
                        m_credPage.DescriptionText = m_databasePage.TaskType == DatabaseTaskType.CreateDatabase ?
                            Resources.USER_CRED_CREATE_DATABASE_DESC : Resources.USER_CRED_SETUP_DATABASE_DESC;
                    }
                }
                else
                {
                    // No execute-as logins are offered in script mode because no connection is
                    // made.
                    m_databaseAdvancedSettingsPage.PotentialExecuteAsLogins = null;
                }
            }

            //
            // initialize the summary before summary page
            //
            if (args.WizardPage.NextPage == m_summaryPage)
            {
                // Runs for whichever visible path leads to the summary, after any branch above, so
                // the summary is rebuilt each time it is approached.
                bool generateScript = m_credPage.Visible && m_credPage.IsGenerateScript;
                m_summaryPage.DatabaseName = m_databasePage.DatabaseName;
                // The summary option to open scripts is shown only in script mode; the summary
                // button and the final page's launch option are shown only otherwise.
                m_summaryPage.OptionVisible = generateScript;
                m_summaryPage.ButtonVisible = !generateScript;
                m_finalPage.OptionVisible = !generateScript;
                StringBuilder finalResult = new StringBuilder();
                // The heading is chosen by mode: script generation, adding an existing database,
                // or creating one.
                if (generateScript)
                {
                    finalResult.AppendLine(Resources.NEW_INSTALL_SUMMARY_SCRIPT);
                }
                else if (m_databasePage.TaskType == DatabaseTaskType.AddDatabase)
                {
                    finalResult.AppendLine(Resources.NEW_INSTALL_SUMMARY_INSTALL);
                }
                else
                {
                    finalResult.AppendLine(Resources.NEW_INSTALL_SUMMARY_DATABASE);
                }
                finalResult.Append(GetSummary());
                if (generateScript)
                {
                    finalResult.AppendLine(Resources.NEW_INSTALL_SCRIPT_LOCATION);
                    finalResult.AppendFormat(Resources.INDENT_SPACE, m_scriptPage.ScriptLocation);
                }
                m_summaryPage.Summary = finalResult.ToString();
            }
        }
        /// <summary>
        /// Called when the wizard is cancelled or closing. 
        /// Prevents cancelling while the installation is being committed.
        /// </summary>
        private void Wizard_Cancel(object sender, WizardEventArgs args)
        {
            // If the commit thread is busy, check if we can cancel it.
            if (m_commitThread != null && m_commitThread.IsBusy)
            {
                //Can not cancel while the installation is being committed
                MessageBox.ShowWarning(Resources.NEW_INSTALL_CANNOT_CANCEL);
                // This handler is wired to both Cancel and WizardClosing, so closing the window is
                // also blocked while the commit is busy.
                args.Cancel = true;
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// connection object also used to determine whether add audit store wizard should be started after wizard closed 
        /// </summary>
        public Zalmevik.DirectAudit.Common.Logic.Api.Connection Connection
        {
            // Non-null only after an install that succeeded without script mode.
            get { return m_connection; }
        }


        /// <summary>
        /// if true then a AddAuditStore wizard should be started after wizard closed
        /// </summary>
        public bool LaunchAddAuditStoreWizard
        {
            get { return m_launchAddAuditStoreWizard; }
        }
        #endregion

        private void Wizard_Finish(object sender, WizardEventArgs args)
        {
            // The flag is recomputed on every Finish and set only when a connection exists and the
            // final-page option is both visible and checked.
            if (m_connection != null && m_finalPage.OptionVisible && m_finalPage.OptionChecked)
            {
                m_launchAddAuditStoreWizard = true;
            }
            else
            {
                m_launchAddAuditStoreWizard = false;
            }
        }

        void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_W_New_Inst.html");
        }

        /// <summary>
        /// Background worker that runs a CreateInstallTask, passes on its progress callbacks as
        /// ProgressData and stores the task's result.
        /// </summary>
        class CommitThread : WorkerThread<CommitThread.ProgressData, CreateInstallResult>
        {
            protected override string Name
            {
                get { return "Commit the new installation wizard thread"; }
            }

            protected override void Run(object[] arguments)
            {
                // arguments[0] is the CreateInstallData passed to Start by the progress page
                // handler.
                CreateInstallTask task = new CreateInstallTask(
                    (CreateInstallData)arguments[0],
                    delegate(int progressMax, int progressValue, string progressStatus)
                                      {
                                          // Each callback becomes one ProgressData passed to
                                          // ReportProgress, and CommitProgressChanged receives
                                          // these in e.ProgressObjects.
                                          ProgressData p = new ProgressData();
                                          p.ProgressMax = progressMax;
                                          p.ProgressStatus = progressStatus;
                                          p.ProgressValue = progressValue;

                                          //
                                          // report progress
                                          //
                                          this.ReportProgress(p);
                                      });
                
                // If we failed, the exceptions will be carried back in the result
                //
                this.Result = task.Run();
            }

            /// <summary>
            /// A value type, so each report carries its own copy of the three fields.
            /// </summary>
            public struct ProgressData
            {
                public int ProgressValue;
                public int ProgressMax;
                public string ProgressStatus;               
            }
        }
    }
}
