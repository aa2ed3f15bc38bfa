/*
 * Shows the script files for creating the audit store database from the wizard's summary page.
 * Each click writes a server script and a database script under the user's Personal folder, or
 * reopens the files from the previous click when nothing relevant has changed. The decision
 * compares the current database name and options with values recorded at the end of the last
 * click. The RDS flag and integrity flag are set on the page by its owner before the click.
 */
extern alias gateway;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;

using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase;

namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
    public class SummaryPage : Zalmevik.DirectAudit.Common.Wizards.SummaryPage
    {
        private string m_serverScriptFile;
        private string m_databaseScriptFile;
        /// <summary>
        /// Only the database script generation uses this connection.
        /// </summary>
        private Connection m_connection;
        /// <summary>
        /// These record the inputs from the end of the last completed click and are compared on the
        /// next one. They start as null or false.
        /// </summary>
        private string m_previousDatabaseName;
        private bool m_previousIsAwsRdsSqlServer;
        private bool m_previousIntegrityCheckEnabled;
        private object m_previousCustomExecuteAs;
        /// <summary>
        /// Set by the wizard before the page is shown; it affects only the database script.
        /// </summary>
        public bool IntegrityCheckEnabled;
        private System.ComponentModel.IContainer components;

        public SummaryPage(Connection connection)
        {
            InitializeComponent();
            m_connection = connection;
        }
        /// <summary>
        /// Write-only from outside; the page reads it only when building scripts.
        /// </summary>
        public bool IsAwsRdsSqlServer { private get; set; }

        private void SummaryPage_ShowScriptClicked(object sender, EventArgs e)
        {
            // Both scripts are written to SpecialFolder.Personal, whatever the variable name
            // suggests.
            string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // A script is written again only when none exists yet, the database name changed
            // (ignoring case) or a script option changed since the last click; otherwise the
            // earlier file is reopened.
            bool rdsChanged = m_previousIsAwsRdsSqlServer != IsAwsRdsSqlServer;
            bool optionsChanged = rdsChanged
                || m_previousIntegrityCheckEnabled != IntegrityCheckEnabled
                || !object.Equals(m_previousCustomExecuteAs, CustomExecuteAs);
            if (string.IsNullOrEmpty(m_serverScriptFile)
                || !string.Equals(m_previousDatabaseName, DatabaseName, StringComparison.OrdinalIgnoreCase)
                || rdsChanged)
            {
                m_serverScriptFile = AddDatabaseTask.CreateServerScriptFile(DatabaseName, desktopFolder, IsAwsRdsSqlServer);
            }
            OpenScript(m_serverScriptFile);

            if (string.IsNullOrEmpty(m_databaseScriptFile)
                || !string.Equals(m_previousDatabaseName, DatabaseName, StringComparison.OrdinalIgnoreCase)
                || optionsChanged)
            {
                // CustomExecuteAs, IntegrityCheckEnabled and IsAwsRdsSqlServer are part of the
                // reuse test, so changing any of them rewrites an existing script.
                m_databaseScriptFile = AddDatabaseTask.CreateDatabaseScriptFile(m_connection,
                                                           DatabaseName, desktopFolder, CustomExecuteAs, IsAwsRdsSqlServer, IntegrityCheckEnabled);
            }
            // The database script is opened through a helper, while the server script uses the
            // page's own OpenScript.
            AddDatabaseWizardHelper.OpenScriptAndMove(m_databaseScriptFile);
            // These are recorded only after both scripts are handled, so a failure earlier in the
            // handler forces both to be written again on the next click.
            m_previousDatabaseName = DatabaseName;
            m_previousIsAwsRdsSqlServer = IsAwsRdsSqlServer;
            m_previousIntegrityCheckEnabled = IntegrityCheckEnabled;
            m_previousCustomExecuteAs = CustomExecuteAs;
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built setup that hooks the show-script event to the handler above.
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
