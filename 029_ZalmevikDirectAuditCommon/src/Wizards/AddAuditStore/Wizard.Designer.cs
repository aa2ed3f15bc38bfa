namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStore
{
    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.DirectAudit.Common.Logic.Api;
    using Zalmevik.DirectAudit.Common.Properties;
    using System.Security;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Wizard to add an Audit Store.
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        private Connection m_connection;
        private Callback m_callback;

        private CommitThread m_commitThread;

        // Wizard pages
        private GeneralPage m_generalPage;
        private SitePage m_sitePage;
        private AffinityPage m_affinityPage;
        private WizardSummaryPage m_summaryPage;
        private WizardProgressPage m_progressPage;
        private WizardFinalPage m_finalPage;
        private string[] m_defaultSites;
        private string[] m_defaultSubnets;

        private bool m_launchAddDatabaseWizard;
        private int m_auditStoreId;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="Wizard"/> class.
        /// Use this constructor rather than the underlying default constructor.
        /// </summary>
        /// <param name="connection">The API Connection.</param>
        /// <param name="callback">Callback function for a successfully added Audit Store</param>
        public Wizard(Connection connection, Callback callback)
            : this(connection, callback, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Wizard"/> class.
        /// Use this constructor rather than the underlying default constructor.
        /// </summary>
        /// <param name="connection">The API Connection.</param>
        /// <param name="callback">Callback function for a successfully added Audit Store</param>
        /// <param name="defaultSites">Default selected Ad Sites</param>
        /// <param name="defaultSubnets">Default seldcted Subnets</param>
        public Wizard(Connection connection, Callback callback, string[] defaultSites, string[] defaultSubnets)
        {
            m_connection = connection;
            m_callback = callback;
            m_defaultSites = defaultSites;
            m_defaultSubnets = defaultSubnets;

            this.InitializeComponent();
            InitializePages();
        }

        /// <summary>
        /// Initializes each of the wizard pages and connects them
        /// together in proper order.
        /// </summary>
        private void InitializePages()
        {
            m_generalPage = new GeneralPage(m_connection);
            m_affinityPage = new AffinityPage();
            m_sitePage = new SitePage(m_connection, m_connection.ADForest, m_defaultSites, m_defaultSubnets);
            m_summaryPage = new WizardSummaryPage();
            m_progressPage = new WizardProgressPage();
            m_finalPage = new WizardFinalPage();

            m_summaryPage.Title = Resources.WIZARD_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.WIZARD_SUMMARY_DESC;

            // progress page
            m_progressPage.Title = Resources.WIZARD_PROGRESS_TITLE;
            m_progressPage.ProgressStatus = Resources.ADD_AUDIT_STORE_PROGRESS;
            m_progressPage.PageActive += this.m_progressPage_PageActive;

            // final page
            m_finalPage.Title = Resources.ADD_AUDIT_STORE_FINAL_TITLE;
            m_finalPage.ShowOptionPanel(Resources.LAUNCH_ADD_AUDIT_STORE_DATABASE_WIZARD);
            m_finalPage.OptionChecked = true;

            // lay them all out in order
            this.FirstWizardPage = m_generalPage;
            m_generalPage.NextPage = m_affinityPage;
            m_affinityPage.NextPage = m_sitePage;
            m_sitePage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;

            m_progressPage.PreviousPage = null;
        }

        /// <summary>
        /// Gts a value indicating whether to launch the Add Audit Stroe Database wizard.
        /// </summary>
        public bool LaunchAddDatabaseWizard
        {
            get { return m_launchAddDatabaseWizard; }
        }

        /// <summary>
        /// The ID of the newly added Audit Store.
        /// </summary>
        public int AuditStoreId
        {
            get { return m_auditStoreId; }
        }

        /// <summary>
        /// UI function that handles progress of this page.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="args">The wizard event args.</param>
        private void m_progressPage_PageActive(object sender, WizardEventArgs args)
        {
            AddAuditStoreData data = new AddAuditStoreData();
            data.Name = m_generalPage.DisplayName;
            data.ADSites = m_sitePage.ADSites;
            data.Subnets = m_sitePage.Subnets;
            data.EnableReporting = m_generalPage.EnableReporting;
            data.Affinity = m_affinityPage.Affinity;

            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += this.CommitProgressChanged;
            m_commitThread.Completed += this.CommitCompleted;

            m_commitThread.Start(this, m_connection, data);
        }

        /// <summary>
        /// Callback function when add audit store thread complete.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="e">The event argument.</param>
        private void CommitCompleted(
            object sender,
            CommitThread.CompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    m_finalPage.Summary = string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Resources.ADD_AUDIT_STORE_FINAL_FAILED,
                        e.Error.Message);
                    m_finalPage.ShowErrorNotification();
                }
                else
                {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    builder.AppendLine(Resources.ADD_AUDIT_STORE_FINAL_SUCCEEDED);
                    builder.Append(GetSummary());
                    m_finalPage.Summary = builder.ToString();

                    m_auditStoreId = e.Result.AuditStore.Id;
                    // Callback the result info
                    if (null != m_callback)
                    {
                        m_callback(e.Result.AuditStore);
                    }
                }
            }
            finally
            {
                StepNext();
            }
        }

        /// <summary>
        /// Commit thread works progress report.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="e">The event argument.</param>
        private void CommitProgressChanged(object sender, CommitThread.ProgressChangedEventArgs e)
        {
            foreach (var progress in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progress.ProgressMax;
                m_progressPage.ProgressValue = progress.ProgressValue < progress.ProgressMax ? progress.ProgressValue : progress.ProgressMax;
                m_progressPage.ProgressStatus = progress.ProgressStatus;
            }
        }

        /// <summary>
        /// Get the summary from all the pages.
        /// </summary>
        /// <returns>The string for the summary.</returns>
        private string GetSummary()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine(Resources.ADD_AUDIT_STORE_DISPLAY_NAME);
            builder.AppendFormat(Resources.INDENT_SPACE, m_generalPage.DisplayName);
            builder.AppendLine();
            builder.AppendLine(Resources.ADD_AUDIT_STORE_AFFINITY);
            builder.AppendFormat(Resources.INDENT_SPACE, Logic.DisplayString.Get(m_affinityPage.Affinity));
            builder.AppendLine();
            builder.AppendLine(Resources.ADD_AUDIT_STORE_SITE);
            builder.AppendLine(m_sitePage.SiteSummary);

            return builder.ToString();
        }

        /// <summary>
        /// Wizard_Next event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="args">args.</param>
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            // SitePage specific
            if (args.WizardPage.NextPage == m_sitePage)
            {
                m_sitePage.Affinity = ((AffinityPage)args.WizardPage).Affinity;
            }
            // SummaryPage specific
            else if (args.WizardPage.NextPage == m_summaryPage)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendLine(Resources.ADD_AUDIT_STORE_SUMMARY);
                builder.Append(GetSummary());
                m_summaryPage.Summary = builder.ToString();
            }
        }

        /// <summary>
        /// Wizard_Cancel event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="args">args.</param>
        private void Wizard_Cancel(object sender, WizardEventArgs args)
        {
            // Cannot cancel while worker threads are still running
            if (m_commitThread != null && m_commitThread.IsBusy)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Resources.OPERATION_CANNOT_CANCEL);
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Wizard_Finish event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="args">args.</param>
        private void Wizard_Finish(object sender, WizardEventArgs args)
        {
            m_launchAddDatabaseWizard = (m_connection != null) && m_finalPage.OptionVisible && m_finalPage.OptionChecked;
        }

        /// <summary>
        /// Wizard_HelpRequested event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="hlpevent">args.</param>
        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_W_Add_AuditStore.html");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_commitThread != null)
                    m_commitThread.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Add Audit Store Wizard";
            this.Cancel += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Next);
            this.Finish += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Finish);
            this.WizardClosing += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += new HelpEventHandler(this.Wizard_HelpRequested);
        }

        #endregion

        /// <summary>
        /// Custom thread that performs the add audit store operation.
        /// </summary>
        private class CommitThread : Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, AddAuditStoreResult>
        {
            /// <summary>
            /// Progress data reported by the thread.
            /// </summary>
            public struct ProgressData
            {
                /// <summary>
                /// The progress value
                /// </summary>
                public int ProgressValue;

                /// <summary>
                /// The progress max
                /// </summary>
                public int ProgressMax;

                /// <summary>
                /// The progress status
                /// </summary>
                public string ProgressStatus;
            }

            /// <summary>
            /// Gets the name of the thread that is shown to the user.
            /// </summary>
            protected override string Name
            {
                get { return "Commit the Add Audit Store wizard thread"; }
            }

            /// <summary>
            /// Runs the task on the thread.
            /// </summary>
            /// <param name="arguments">Thread arguments.</param>
            protected override void Run(object[] arguments)
            {
                Connection connection       = (Connection)arguments[0];
                AddAuditStoreData data      = (AddAuditStoreData)arguments[1];

                AddAuditStoreTask task = new AddAuditStoreTask(connection, data, delegate(int progressMax, int progressValue, string progressStatus)
                    {
                        ProgressData progress;
                        progress.ProgressMax = progressMax;
                        progress.ProgressStatus = progressStatus;
                        progress.ProgressValue = progressValue;

                        ReportProgress(progress);
                    });

                Result = task.Run();
            }
        }

    }
}
