using System;

namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    /// <summary>
    /// Summary page for the Enable Reporting wizard.
    /// </summary>
    public class SummaryPage : Common.Wizards.SummaryPage
    {
        /// <summary> The reporting engine selected on the wizard. </summary>
        public string ReportingEngine { get; set; }

        #region constructor

        /// <summary> Constructor. </summary>
        public SummaryPage()
        {
            InitializeComponent();
        }

        #endregion
        #region methods

        #region private

        /// <summary>
        /// Format with four placeholders passed to CreateScriptTask, which fills them to build the
        /// file name; the database script uses its own prefix so the two files never share a name.
        /// </summary>
        const string SETUP_SERVER = "Script1_Reporting_Setup_Server_{0}_{1}_{2}{3}.sql";
        const string SETUP_DATABASE = "Script2_Reporting_Database_{0}_{1}_{2}{3}.sql";
           
        private string m_serverScriptFile;  // The fully qualified server script filename
        private string m_databaseScriptFile;  // The fully qualified database script filename
        private string m_previousDatabaseName;  // To track whether the db name was changed on varwize page
        private string m_previousReportingEngine;  // To track whether the reporting engine was changed

        // Generate a script based on inputs from wizard
        /// <summary>
        /// SummaryPage_ShowScriptClicked.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void SummaryPage_ShowScriptClicked(object sender, EventArgs e)
        {
            // Both scripts are written to the user's documents folder.
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // The server script is regenerated on the first click or when the database name
            // differs ignoring case; otherwise the file already written is reopened unchanged.
            if (string.IsNullOrEmpty(m_serverScriptFile) ||
                !string.Equals(m_previousDatabaseName, DatabaseName, StringComparison.OrdinalIgnoreCase))
            {
                m_serverScriptFile = CreateScriptTask.CreateReportingServerScriptFile(DatabaseName, sPath, SETUP_SERVER);
            }
            OpenScript(m_serverScriptFile);

            if (string.IsNullOrEmpty(m_databaseScriptFile) ||
                !string.Equals(m_previousDatabaseName, DatabaseName, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(m_previousReportingEngine, ReportingEngine))
            {
                // Same rule as the server script, and also regenerated when the selected reporting
                // engine changes; the engine is passed only to the database script.
                m_databaseScriptFile = CreateScriptTask.CreateReportingDatabaseScriptFile(DatabaseName, sPath, 
                                                                                          SETUP_DATABASE, ReportingEngine);
            }
            AddDatabaseWizardHelper.OpenScriptAndMove(m_databaseScriptFile);

            // Saved only after both scripts are written and opened, so the next click compares
            // against the name these scripts were built from; saving it earlier would make the
            // second check see no change and reuse a stale database script.
            m_previousDatabaseName = DatabaseName;
            m_previousReportingEngine = ReportingEngine;
        }

        /// <summary>
        /// The clean up resource.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region fields

        /// <summary>
        /// Field component's container.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        #region initialization

        /// <summary>
        /// The initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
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
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // SummaryPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SummaryPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.ShowScriptClicked += new System.EventHandler(this.SummaryPage_ShowScriptClicked);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
