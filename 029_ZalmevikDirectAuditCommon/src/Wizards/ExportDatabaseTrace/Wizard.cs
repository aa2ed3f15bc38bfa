extern alias gateway;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using System.IO;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    /// <summary>
    /// Export Database Trace Wizard is used to export database trace from AuditStore
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        //
        // Data
        //
        public bool IsFinished
        {
            // This is true only once the wizard has stepped onto the final page, which happens
            // after the export completes, whether it succeeded or failed.
            get { return CurrentWizardPage.Equals(m_finalPage); }
        }

        /// <summary>
        /// The file name extension and the default file name extension for support file format
        /// </summary>
        public static readonly string SupportFileFormatExtension = ".csv";


        //
        // Wizard members
        //
        private Logic.Api.AD.Provider m_provider;
        private Connection m_connection;
        private IList<SelectedDatabase> m_selectedDatabases;
        private DatabaseType? m_selectedDatabaseType;
        private CommitThread m_commitThread;

        private CriteriaPage m_criteriaPage;
        private IncomingUserPage m_incomingUserPage;
        private IncomingCollectorPage m_incomingCollectorPage;
        private IncomingDatabasePage m_incomingDatabasePage;
        private FilePathPage m_filePathPage;
        private SummaryPage m_summaryPage;
        private WizardProgressPage m_progressPage;
        private WizardFinalPage m_finalPage;

        private System.ComponentModel.IContainer components;


        //
        // Constructor/Destructor
        //
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">The connection to the AuditStore</param>
        /// <param name="selectedDatabases">The databases whose trace is exported</param>
        public Wizard(Logic.Api.AD.Provider provider, Connection connection, IList<SelectedDatabase> selectedDatabases)
        {
            // Required by the Windows Form designer
            InitializeComponent();

            // Initialize
            m_provider = provider;
            m_connection = connection;
            m_selectedDatabases = selectedDatabases;

            // Initialize ExportDatabaseTraceData
            foreach (SelectedDatabase database in selectedDatabases)
            {
                // Works out whether every selected database has the same type. The first database
                // sets the type; the first one that differs clears it back to null and stops the
                // loop, so a mixed selection leaves null and an empty selection also leaves null.
                if (m_selectedDatabaseType.HasValue && m_selectedDatabaseType!=database.DatabaseType)
                {
                    m_selectedDatabaseType = null;
                    break;
                }
                m_selectedDatabaseType = database.DatabaseType;
            }

            InitializePages();
        }


        private void InitializePages()
        {
            m_criteriaPage = new CriteriaPage();
            m_incomingUserPage = new IncomingUserPage();
            m_incomingCollectorPage = new IncomingCollectorPage(m_connection);
            m_incomingDatabasePage = new IncomingDatabasePage(m_connection);
            m_filePathPage = new FilePathPage();
            m_summaryPage = new SummaryPage();
            m_progressPage = new WizardProgressPage();
            m_finalPage = new WizardFinalPage();

            // Criteria Page
            m_criteriaPage.Title = Resources.EXPORT_TRACE_CRITERIA_TITLE;
            m_criteriaPage.Description = Resources.EXPORT_TRACE_DATETIME_DESC;

            // Incoming User Page
            m_incomingUserPage.Title = Resources.EXPORT_TRACE_CRITERIA_TITLE;
            m_incomingUserPage.Description = Resources.EXPORT_TRACE_INCOMING_USER_DESC;
            
            // Incoming Collector Page
            m_incomingCollectorPage.Title = Resources.EXPORT_TRACE_CRITERIA_TITLE;
            m_incomingCollectorPage.Description = Resources.EXPORT_TRACE_INCOMING_COLLECTOR_DESC;

            // Incoming Database Page
            m_incomingDatabasePage.Title = Resources.EXPORT_TRACE_CRITERIA_TITLE;
            m_incomingDatabasePage.Description = Resources.EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTER_DESC;
            
            // A. Summary Page
            m_summaryPage.Title = Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.WIZARD_SUMMARY_DESC;
            m_summaryPage.OptionVisible = true;
            m_summaryPage.OptionChecked = true;
            m_summaryPage.OptionText = Resources.OPEN_EXPORT_FOLDER_OPTION;
            m_summaryPage.ButtonVisible = false;

            // C. Progress Page
            m_progressPage.Title = Resources.WIZARD_PROGRESS_TITLE;
            m_progressPage.ProgressStatus = Resources.EXPORT_TRACE_PROGRESS;
            m_progressPage.PageActive += new Wizard.WizardEventHandler(m_progressPage_PageActive);

            // H. Final Page
            m_finalPage.Title = Resources.EXPORT_TRACE_FINAL_TITLE;
            m_finalPage.OptionVisible = false;

            this.FirstWizardPage = m_criteriaPage;
            // The page chain depends on the common database type: Normalized adds the
            // incoming-user filter, Raw adds the incoming collector and audit server filters, and
            // a mixed selection or any other type goes straight from the criteria page to the file
            // path page.
            if (m_selectedDatabaseType.HasValue)
            {
                switch (m_selectedDatabaseType.Value)
                {
                    case DatabaseType.Management:
                        m_criteriaPage.NextPage = m_incomingUserPage;
                        m_incomingUserPage.NextPage = m_filePathPage;
                        break;
                    case DatabaseType.Audit:
                        m_criteriaPage.NextPage = m_incomingCollectorPage;
                        m_incomingCollectorPage.NextPage = m_incomingDatabasePage;
                        m_incomingDatabasePage.NextPage = m_filePathPage;
                        break;
                    default:
                        m_criteriaPage.NextPage = m_filePathPage;
                        break;
                }
            }
            else
            {
                m_criteriaPage.NextPage = m_filePathPage;
            }

            m_filePathPage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            // Once the export has started there is no way back; Previous is cleared so the user
            // cannot step back from the progress page into pages whose values have already been
            // read.
            m_progressPage.PreviousPage = null;
        }


        private void m_progressPage_PageActive(object sender, Wizard.WizardEventArgs args)
        {
            // The filter values are read once, before the worker starts, and every database gets
            // the same lists. Pages that were not in the chain for this database type are still
            // read, so their default values go into the export data as well.
            List<ExportDatabaseTraceData> exportDataList = new List<ExportDatabaseTraceData>(m_selectedDatabases.Count);

            var traceFromDateTime = m_criteriaPage.TraceFromDateTime;
            var traceToDateTime = m_criteriaPage.TraceToDateTime;
            IList<string> incomingUsers = m_incomingUserPage.IncomingUsers;
            IList<string> incomingCollectors = m_incomingCollectorPage.IncomingCollectors;
            IList<string> incomingDatabases = m_incomingDatabasePage.IncomingAuditServers;

            foreach (SelectedDatabase database in m_selectedDatabases)
            {
                exportDataList.Add(new ExportDatabaseTraceData()
                {
                    DatabaseId = database.Id,
                    DatabaseType = database.DatabaseType,
                    DatabaseName = database.DatabaseName,
                    FromDateTime = traceFromDateTime,
                    ToDateTime = traceToDateTime,
                    IncomingUsers = incomingUsers,
                    IncomingCollectors = incomingCollectors,
                    IncomingDatabases = incomingDatabases,
                    ExportFilePath = GetExportFilePathName(m_filePathPage.FilePath, database.DatabaseName)
                });
            }

            // A new worker is created each time the progress page becomes active, and
            // Wizard_Cancel checks this field. The worker receives the wizard, the connection and
            // the list of export data.
            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;
            m_commitThread.Start(this, m_connection, exportDataList);
        }


        void CommitCompleted(object sender, Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, ExportDatabaseTraceResult>.CompletedEventArgs e)
        {
            try
            {
                // Success needs both no exception from the worker and an empty ErrorMessages from
                // the task result. If the task reported even one error message, the whole export
                // is shown as failed. When Error is set, e.Result is not read.
                if (e.Error == null && string.IsNullOrEmpty(e.Result.ErrorMessages))
                {
                    StringBuilder summary = new StringBuilder();
                    summary.AppendLine(Resources.EXPORT_TRACE_FINAL_SUCCEEDED);
                    summary.AppendLine();
                    summary.Append(GetSummary());
                    m_finalPage.Summary = summary.ToString();

                    if (m_summaryPage.OptionChecked)
                    {
                        // The folder opens only on success and only if the option on the summary
                        // page is still checked. The option is checked by default.
                        Process.Start("explorer.exe", m_filePathPage.FilePath);
                    }
                }
                else
                {
                    m_finalPage.Summary = string.Format(
                        CultureInfo.CurrentCulture,
                       Resources.EXPORT_TRACE_FINAL_FAILED,
                       e.Error != null ? e.Error.Message : e.Result.ErrorMessages);
                    m_finalPage.ShowErrorNotification();
                }
            }
            finally
            {
                // The wizard moves on to the final page whatever happened, including when building
                // the summary throws, so it cannot stay on the progress page.
                StepNext();
            }
        }


        private void CommitProgressChanged(object sender, Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, ExportDatabaseTraceResult>.ProgressChangedEventArgs e)
        {
            foreach (CommitThread.ProgressData progressData in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progressData.ProgressMax;
                // The value is capped at the maximum so that a task reporting progress past
                // ProgressMax cannot push the bar out of range. Only the last report in a batch is
                // left on screen.
                m_progressPage.ProgressValue = (progressData.ProgressValue < progressData.ProgressMax) ? progressData.ProgressValue : progressData.ProgressMax;
                m_progressPage.ProgressStatus = progressData.ProgressStatus;
            }
        }
        
        
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            if (!args.Cancel)
            {
                // The summary text is rebuilt whenever the page that leads to the summary page is
                // left with Next, so it reflects the latest values, including after going back and
                // changing them.
                if (args.WizardPage.NextPage == m_summaryPage)
                {
                    StringBuilder summary = new StringBuilder();
                    summary.AppendLine(Resources.EXPORT_TRACE_SUMMARY);
                    summary.AppendLine();
                    summary.Append(GetSummary());
                    m_summaryPage.Summary = summary.ToString();
                }
            }
        }


        private void Wizard_Cancel(object sender, WizardEventArgs args)
        {
            // An export that is running cannot be stopped. This handler is hooked to both Cancel
            // and WizardClosing, so closing the window is blocked the same way.
            if (m_commitThread != null && m_commitThread.IsBusy)
            {
                MessageBox.ShowWarning(Resources.EXPORT_TRACE_CANNOT_CANCEL);
                args.Cancel = true;
            }
        }


        private void Wizard_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_W_Export_DBTrace.html");
        }


        /// <summary>
        /// Gets the Export summary.
        /// </summary>
        /// <returns>Export summary.</returns>
        private string GetSummary()
        {
            StringBuilder summary = new StringBuilder();

            //Append Add Audit Stores
            summary.AppendLine(m_selectedDatabases.Count > 1 ? Resources.EXPORT_TRACE_AUDIT_SERVER_COMPUTER_NAMES : Resources.EXPORT_TRACE_AUDIT_SERVER_COMPUTER_NAME);
            foreach (SelectedDatabase database in m_selectedDatabases)
            {
                summary.AppendFormat(Resources.INDENT_SPACE, database.DatabaseName);
            }
            summary.AppendLine();

            //Append Date
            summary.AppendLine(Resources.EXPORT_TRACE_FROM_DATETIME);
            summary.AppendFormat(Resources.INDENT_SPACE, m_criteriaPage.TraceFromDateTime.ToString());
            summary.AppendLine();
            summary.AppendLine(Resources.EXPORT_TRACE_TO_DATETIME);
            summary.AppendFormat(Resources.INDENT_SPACE, m_criteriaPage.TraceToDateTime.ToString());
            summary.AppendLine();

            // Append Criteria
            if (m_selectedDatabaseType.HasValue)
            {
                switch (m_selectedDatabaseType.Value)
                {
                    case DatabaseType.Management:
                        {
                            IList<string> incomingUsers = m_incomingUserPage.IncomingUsers;
                            summary.AppendLine(incomingUsers.Count>1 ? Resources.EXPORT_TRACE_INCOMING_USERS : Resources.EXPORT_TRACE_INCOMING_USER);
                            foreach (string incomingUser in incomingUsers)
                            {
                                summary.AppendFormat(Resources.INDENT_SPACE, incomingUser);
                            }
                        }
                        break;
                    case DatabaseType.Audit:
                        {
                            IList<string> incomingCollectors = m_incomingCollectorPage.IncomingCollectors;
                            summary.AppendLine(incomingCollectors.Count > 1 ? Resources.EXPORT_TRACE_INCOMING_COLLECTORS : Resources.EXPORT_TRACE_INCOMING_COLLECTOR);
                            foreach (string incomingCollector in incomingCollectors)
                            {
                                summary.AppendFormat(Resources.INDENT_SPACE, incomingCollector);
                            }
                            summary.AppendLine();

                            IList<string> incomingDatabases = m_incomingDatabasePage.IncomingAuditServers;
                            summary.AppendLine(incomingDatabases.Count > 1 ? Resources.EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTERS : Resources.EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTER);
                            foreach (string incomingDatabase in incomingDatabases)
                            {
                                summary.AppendFormat(Resources.INDENT_SPACE, incomingDatabase);
                            }
                        }
                        break;
                }
                summary.AppendLine();
            }

            // Append File
            summary.AppendLine(m_selectedDatabases.Count > 1 ? Resources.EXPORT_TRACE_EXPORT_FILES : Resources.EXPORT_TRACE_EXPORT_FILE);
            foreach (SelectedDatabase database in m_selectedDatabases)
            {
                summary.AppendFormat(Resources.INDENT_SPACE, GetExportFilePathName(m_filePathPage.FilePath, database.DatabaseName));
            }
            summary.AppendLine();

            return summary.ToString();
        }

        private static string GetExportFilePathName(string filePath, string databaseName)
        {
            // A bare drive such as "D:" gets a trailing backslash first, because
            // Path.Combine("D:", "x.csv") yields the drive-relative "D:x.csv" rather than
            // "D:\x.csv". Each database writes to its own file named after DatabaseName, so two
            // selected databases with the same DatabaseName resolve to the same path.
            if (filePath.Trim().EndsWith(":"))
            {
                filePath = filePath + "\\";
            }

            return Path.Combine(filePath, databaseName + SupportFileFormatExtension);
        }



        #region Wizard Clean-up

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_filePathPage",
            Justification = "The wizard pages are in the Controls collection.")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_summaryPage",
            Justification = "The wizard pages are in the Controls collection.")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_progressPage",
            Justification = "The wizard pages are in the Controls collection.")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "m_finalPage",
            Justification = "The wizard pages are in the Controls collection.")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The worker exists only once the progress page has been shown. The pages
                // themselves are freed through the Controls collection, as the attributes state.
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

        #endregion


        #region Wizard Generated code

        /// <summary>
        /// Required method for Designer support -- do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Wizard));
            ((System.ComponentModel.ISupportInitialize)(m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_helpProvider
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Export Database Trace Wizard";
            this.Cancel += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Next);
            this.WizardClosing += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(Wizard_HelpRequested);
        }

        #endregion


        #region Audit Store Commit Thread

        private class CommitThread : Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, ExportDatabaseTraceResult>
        {
            protected override string Name
            {
                get { return "Commit the export database trace wizard thread";}
            }

            /// <summary>
            /// The arguments come in the order that m_progressPage_PageActive passes after the
            /// wizard: the connection, then the list of export data.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                Connection connection = (Connection)arguments[0];
                IList<ExportDatabaseTraceData> exportDataList = ((IList<ExportDatabaseTraceData>)arguments[1]);

                // The callback turns each progress report from the task into a ProgressData, which
                // is then delivered to CommitProgressChanged.
                ExportDatabaseTraceTask task = new ExportDatabaseTraceTask(connection, exportDataList, (int progressMax, int progressValue, string progressStatus) =>
                {
                    ProgressData progressData=new ProgressData();
                    progressData.ProgressMax = progressMax;
                    progressData.ProgressStatus = progressStatus;
                    progressData.ProgressValue = progressValue;
                    ReportProgress(progressData);
                });

                // The result of the task becomes the worker's Result, which CommitCompleted reads
                // as e.Result.
                Result = task.Run();
            }


            #region Classes

            /// <summary>
            /// Progress report object class
            /// </summary>
            public struct ProgressData
            {
                /// <summary>
                /// Gets or set the progress value
                /// </summary>
                public int ProgressValue;
                /// <summary>
                /// Gets or set the max of the progress
                /// </summary>
                public int ProgressMax;
                /// <summary>
                /// Gets or set the progress statue
                /// </summary>
                public string ProgressStatus;
            }

            #endregion
        }

        #endregion


        #region SelectedDatabase

        public class SelectedDatabase
        {
            /// <summary>
            /// Gets or sets The AuditStoreId of the cluster which contains this database.
            /// </summary>
            public int AuditStoreId { get; set; }

            /// <summary>
            /// Gets or sets the Id of the database.
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets the type of the database.
            /// </summary>
            public DatabaseType DatabaseType { get; set; }

            /// <summary>
            /// Gets or sets the name of the database
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the database server name.
            /// </summary>
            public string ServerName { get; set; }

            /// <summary>
            /// Gets or sets the database name.
            /// </summary>
            public string DatabaseName { get; set; }
        }

        #endregion
    }
}
