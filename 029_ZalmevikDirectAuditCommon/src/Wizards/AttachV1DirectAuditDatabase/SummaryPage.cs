/*
 * Extends the shared wizard summary page so that clicking its show-script button writes a database
 * script file for the entered database name into the user's Personal folder and opens it. The
 * generated path is cached along with the database name it was built for, so repeated clicks reuse
 * the file. The constructor's connection is held only for that script generation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    /// <summary>
    /// Wizard page to display summary screen.
    /// </summary>
    public class SummaryPage : Common.Wizards.SummaryPage
    {
        private string m_databaseScriptFile;
        private Logic.Api.Connection       m_connection;
        private string                     m_previousDatabaseName;
        private IContainer                 components;


        #region Constructor
        public SummaryPage(Logic.Api.Connection connection)
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            m_connection = connection;
        }
        #endregion

        #region Event Handler

        private void SummaryPage_ShowScriptClicked(object sender, EventArgs e)
        {
            // ReSharper disable AssignNullToNotNullAttribute
            string exportScriptFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // ReSharper restore AssignNullToNotNullAttribute

            // Generate script only when user click on it if it's not generated as same database name
            if (string.IsNullOrEmpty(m_databaseScriptFile) || !string.Equals(m_previousDatabaseName, this.DatabaseName, StringComparison.OrdinalIgnoreCase))
            {
                // Regenerates when no file exists yet or the name differs ignoring case. For
                // example, "Audit" then "AUDIT" reuses the old file, but "Audit" then "Audit2"
                // writes a new one.
                m_databaseScriptFile = AttachDatabaseTask.CreateDatabaseScriptFile(m_connection, DatabaseName,
                    exportScriptFolder);
            }

            OpenScript(m_databaseScriptFile);
            // Recorded after the script is opened, and the next click compares against it to
            // decide whether the cached file still fits.
            m_previousDatabaseName = this.DatabaseName;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panel3.SuspendLayout();
            panel2.SuspendLayout();
            ((ISupportInitialize)m_headerIcon).BeginInit();
            m_headerPanel.SuspendLayout();
            this.SuspendLayout();
            m_helpProvider.SetShowHelp(panel3, false);
            m_helpProvider.SetShowHelp(panel2, false);
            m_helpProvider.SetShowHelp(m_headerDescription, false);
            m_helpProvider.SetShowHelp(m_headerIcon, false);
            m_helpProvider.SetShowHelp(m_headerTitle, false);
            m_helpProvider.SetShowHelp(m_headerPanel, false);
            m_helpProvider.SetShowHelp(m_mainPanel, false);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "SummaryPage";
            m_helpProvider.SetShowHelp(this, false);
            this.ShowScriptClicked += new EventHandler(SummaryPage_ShowScriptClicked);
            panel3.ResumeLayout(false);
            panel2.ResumeLayout(false);
            ((ISupportInitialize)m_headerIcon).EndInit();
            m_headerPanel.ResumeLayout(false);
            m_headerPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
