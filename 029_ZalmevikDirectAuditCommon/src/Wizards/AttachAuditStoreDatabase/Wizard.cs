/*
 * Runs a wizard that collects a display name and connection details for an audit store database,
 * shows a summary, and then attaches the database on a background worker. The pages are chained
 * general, database, summary, progress, final. Activating the progress page builds the attach data
 * and starts a CommitThread, which runs an AddDatabaseTask and relays its progress events back to
 * the progress page. When the worker completes, CommitCompleted writes the outcome to the final
 * page, may notify the caller's callback, and advances the wizard. Cancelling or closing is
 * refused while the worker is busy.
 */
extern alias gateway;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachAuditStoreDatabase
{
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        private Provider m_provider;
        private Connection m_connection;
        /// <summary>
        /// Identifies the target audit store; it is given to both input pages and copied into the
        /// attach data.
        /// </summary>
        private int m_auditStoreId;
        /// <summary>
        /// May be null; it is called with the attached database only when the attach finished
        /// without an SPN fix failure.
        /// </summary>
        private Callback m_callback;
        /// <summary>
        /// Stays null until the progress page is first activated; the cancel handler and Dispose
        /// both check for null before using it.
        /// </summary>
        private CommitThread m_commitThread;

        private AddAuditStoreDatabase.DatabaseGeneralPage m_generalPage;
        private DatabasePage m_databasePage;
        private WizardSummaryPage m_summaryPage;
        private WizardProgressPage m_progressPage;
        private WizardFinalPage m_finalPage;

        private System.ComponentModel.IContainer components;

        public Wizard(Provider provider, Connection connection, int auditStoreId, Callback callback)
        {
            m_provider = provider;
            m_connection = connection;
            m_auditStoreId = auditStoreId;
            m_callback = callback;

            InitializeComponent();
            InitializePages();
        }

        /// <summary>
        /// Builds the pages and links them into the fixed forward order. The summary and final
        /// texts are filled in later by the Next and completion handlers.
        /// </summary>
        private void InitializePages()
        {
            m_generalPage = new AddAuditStoreDatabase.DatabaseGeneralPage(m_connection, m_auditStoreId);

            m_databasePage = new DatabasePage(m_provider, m_connection, m_auditStoreId);

            m_summaryPage = new WizardSummaryPage();
            m_summaryPage.Title = Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.WIZARD_SUMMARY_DESC;

            m_progressPage = new WizardProgressPage();
            m_progressPage.Title = Resources.WIZARD_PROGRESS_TITLE;
            m_progressPage.ProgressStatus = Resources.ATTACH_AUDIT_STORE_DB_PROGRESS;
            m_progressPage.PageActive += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(m_progressPage_PageActive);

            m_finalPage = new WizardFinalPage();
            m_finalPage.Title = Resources.ATTACH_AUDIT_STORE_DB_FINAL_TITLE;

            this.FirstWizardPage = m_generalPage;
            m_generalPage.NextPage = m_databasePage;
            m_databasePage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;

            // Clearing the back link means the user cannot return to the input pages once the
            // commit has started from the progress page.
            m_progressPage.PreviousPage = null;
        }

        /// <summary>
        /// Passes the form and this method itself to the helper. The worker receives it as an
        /// AddDatabaseShowMessageBox delegate and can then show a message through the wizard.
        /// </summary>
        private void ShowMessageBox(string message)
        {
            AddDatabaseWizardHelper.InvokeShowMessageBox(this, ShowMessageBox, message);
        }

        /// <summary>
        /// Fires when the progress page becomes active, so reaching it is what starts the commit.
        /// Each activation builds new data and a new worker thread.
        /// </summary>
        private void m_progressPage_PageActive(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            AddDatabaseData data = new AddDatabaseData();
            data.AuditStoreId = m_auditStoreId;
            data.Name = m_generalPage.DisplayName;
            data.Server = m_databasePage.FqdnServerName;
            data.Database = m_databasePage.DatabaseName;
            data.AdditionalConnectionParameters = m_databasePage.AdditionalConnectionParameters;
            data.SetActive = m_databasePage.SetActive;
            //v1 databases don't need these.
            data.UserName = String.Empty;
            data.Password = String.Empty;
            // The script and credential fields are fixed to empty or false, and IsAttach marks the
            // task as attaching rather than creating.
            data.IsGenerateScript = false;
            data.ScriptLocation = String.Empty;
            data.IsAttach = true;

            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += new EventHandler<CommitThread.ProgressChangedEventArgs>(CommitProgressChanged);
            m_commitThread.Completed += new EventHandler<CommitThread.CompletedEventArgs>(CommitCompleted);
            // The values after the wizard must stay in this order. CommitThread.Run casts index 0
            // to Connection, 1 to the data and 2 to the message box delegate.
            m_commitThread.Start(this, m_connection, data, new AddDatabaseShowMessageBox(ShowMessageBox));
        }

        /// <summary>
        /// Produces one of several final texts: an outright failure from e.Error, a clean success,
        /// an SPN fix failure with an optional script path, or a partial success.
        /// </summary>
        private void CommitCompleted(object sender, CommitThread.CompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // Following code must be in try/finally block so that we can reset the wizard.
                    m_finalPage.Summary = String.Format(CultureInfo.CurrentCulture, Resources.ATTACH_AUDIT_STORE_DB_FINAL_FAILED, e.Error.Message);
                    m_finalPage.ShowErrorNotification();
                }
                else
                {
                    StringBuilder builder = new StringBuilder();
                    if (String.IsNullOrEmpty(e.Result.ErrorMessages))
                    {
                        builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_FINAL_SUCCEEDED);
                    }
                    else
                    {
                        // In the SPN case the helper may write a fix script; the location lines
                        // are added only when it reports that the file was created.
                        if (e.Result.SPNFixFailed)
                        {
                            builder.AppendFormat(CultureInfo.CurrentCulture, Resources.ATTACH_AUDIT_STORE_DB_FINAL_FAILED_FIXSPN, e.Result.ErrorMessages);
                            string filepath;
                            if (AddDatabaseWizardHelper.GenerateFixSPNScript(this, e.Result.FixSPNScript, out filepath))
                            {
                                builder.AppendLine();
                                builder.AppendLine(Resources.ADD_V1_DB_FIXSPN_SCRIPT_LOCATION);
                                builder.AppendFormat(Resources.INDENT_SPACE, filepath);
                            }
                        }
                        else
                        {
                            // All exceptions collected in e.Result.ErrorMessages are based on the situation that the new Database successfully created
                            builder.AppendFormat(Resources.ATTACH_AUDIT_STORE_DB_FINAL_PARTIAL_SUCCEEDED, e.Result.ErrorMessages);
                        }
                        // Whether success or not, we still have new created Database in DB properties to show
                        builder.AppendLine();
                        m_finalPage.ShowErrorNotification();
                    }
                    builder.Append(GetSummary());
                    // Appends a note when the attached database came back active, after the shared
                    // connection summary.
                    if (e.Result.AuditStoreDatabase.IsActive)
                    {
                        builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_ACTIVE_DB);
                    }
                    m_finalPage.Summary = builder.ToString();
                    // The callback is skipped when SPNFixFailed is set, even if other error
                    // messages were collected alongside it.
                    if (m_callback != null)
                    {
                        if (!e.Result.SPNFixFailed)
                        {    // Create a new Database successfully             
                            m_callback(e.Result.AuditStoreDatabase);
                        }                        
                    }
                }
            }
            finally
            {
                // Advancing in finally ensures the wizard moves to the final page even if building
                // the summary throws.
                this.StepNext();
            }
        }

        /// <summary>
        /// Every batched progress object is applied in turn, so the last one in the batch is what
        /// the page shows.
        /// </summary>
        private void CommitProgressChanged(object sender, CommitThread.ProgressChangedEventArgs e)
        {
            foreach (CommitThread.ProgressData data in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = data.ProgressMax;
                // Clamps the value to the maximum. For example, a value of 9 with a maximum of 7
                // shows 7, so the bar never overflows.
                m_progressPage.ProgressValue = data.ProgressValue < data.ProgressMax ? data.ProgressValue : data.ProgressMax;
                m_progressPage.ProgressStatus = data.ProgressStatus;
            }
        }

        /// <summary>
        /// Used by both the summary page and the final page, so the two list the same name, server,
        /// database and connection parameters.
        /// </summary>
        private string GetSummary()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_DISPLAY_NAME);
            builder.AppendFormat(Resources.INDENT_SPACE, m_generalPage.DisplayName);
            builder.AppendLine();

            builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_SERVER);
            builder.AppendFormat(Resources.INDENT_SPACE, m_databasePage.FqdnServerName);
            builder.AppendLine();

            builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_DATABASE);
            builder.AppendFormat(Resources.INDENT_SPACE, m_databasePage.DatabaseName);
            builder.AppendLine();

            builder.AppendLine(Resources.WIZARD_SUMMARY_ADDITIONAL_CONNECTION_PARAMETERS);
            builder.AppendFormat(Resources.INDENT_SPACE, m_databasePage.AdditionalConnectionParametersDisplayName);
            builder.AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Rebuilds the summary whenever the user moves onto the summary page. Edits made after
        /// going Back are therefore picked up.
        /// </summary>
        private void Wizard_Next(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            if (args.WizardPage.NextPage == m_summaryPage)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_SUMMARY);
                builder.Append(GetSummary());
                if (m_databasePage.SetActive)
                {
                    builder.AppendLine(Resources.ATTACH_AUDIT_STORE_DB_SET_ACTIVE_DB);
                }
                m_summaryPage.Summary = builder.ToString();
            }
        }

        /// <summary>
        /// Wired to both the Cancel and WizardClosing events in InitializeComponent, so it blocks
        /// the close button as well as the Cancel button.
        /// </summary>
        private void Wizard_Cancel(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            if (m_commitThread != null && m_commitThread.IsBusy)
            {
                // We do not allow user to exit the wizard while we are publishing changes.
                // Use can not cancel the progress page even if that progress has been completed.
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Resources.ATTACH_AUDIT_STORE_DB_CANNOT_CANCEL);
                args.Cancel = true;
            }
        }

        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_W_Attach_AuditStore_DB.html");
        }

        /// <summary>
        /// Disposes the worker only if one was created, then the designer components, then the base
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_commitThread != null)
                {
                    m_commitThread.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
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
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Attach Audit Store Database Wizard";
            this.Cancel += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Next);
            this.WizardClosing += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Wizard_HelpRequested);
        }

        /// <summary>
        /// A background worker that reports ProgressData objects and produces an AddDatabaseResult,
        /// which CommitCompleted reads from e.Result.
        /// </summary>
        private class CommitThread : WorkerThread<CommitThread.ProgressData, AddDatabaseResult>
        {
            protected override string Name
            {
                get
                {
                    return "Commit the attach Audit Store database wizard thread";
                }
            }

            protected override void Run(params object[] arguments)
            {
                Connection connection = (Connection)arguments[0];
                AddDatabaseData data = (AddDatabaseData)arguments[1];
                AddDatabaseShowMessageBox showMessageBox = (AddDatabaseShowMessageBox)arguments[2];
                // The lambda turns each progress callback from the task into a ProgressData, and
                // ReportProgress delivers it to CommitProgressChanged.
                AddDatabaseTask task = new AddDatabaseTask(connection, data, (int progressMax, int progressValue, string progressStatus) =>
                {
                    ProgressData progressData = new ProgressData();
                    progressData.ProgressMax = progressMax;
                    progressData.ProgressStatus = progressStatus;
                    progressData.ProgressValue = progressValue;
                    this.ReportProgress(progressData);
                });

                // The task's result is stored as the worker's Result, which is what
                // CommitCompleted later reads from its event arguments.
                this.Result = task.Run(showMessageBox);
            }

            /// <summary>
            /// Carries one progress update, with value, maximum and status text, from the task to
            /// the progress page.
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
