/*
 * Specializes the shared add-database wizard pages for a management database. Each page overrides
 * validation hooks of its base class and sends them to management-database checks in Validation;
 * any failure surfaces as a thrown DirectAuditException. The general page fills in a default
 * display name on a background loader. The database page checks rights and the chosen existing
 * database. The site page checks every selected site and subnet. The summary page writes setup
 * scripts into the user's Personal folder and reuses them until the database name changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;
using Zalmevik.DirectAudit.Common.Wizards;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase
{
    /// <summary>
    /// Wizard page that prompts for the display name of the management database.
    /// </summary>
    public class DatabaseGeneralPage : Common.Wizards.DatabaseGeneralPage
    {
        /// <summary>
        /// Composite format with two placeholders and no separator, so the two values it is filled
        /// with are joined directly, e.g. "A" and "B" give "AB".
        /// </summary>
        private const string NAME_FORMAT = "{0}{1}";
        /// <summary>
        /// Set by StartLoad and kept here only so Dispose can release the loader.
        /// </summary>
        private LoadNameThread m_thread;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public DatabaseGeneralPage(Connection connection)
            : base(connection)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Kicks off a thread to load the default display name.
        /// </summary>
        protected override bool StartLoad()
        {
            // Completed is subscribed before Start so a loader that finishes at once cannot
            // complete unobserved; the untyped argument array is checked for order and types only
            // at run time by the receiver.
            this.m_thread = new LoadNameThread();
            this.m_thread.Completed += new EventHandler<LoadDefaultNameThread.CompletedEventArgs>(LoadDefaultNameCompleted);
            this.m_thread.Start(this, new object[] { this.m_connection, Resources.DEFAULT_MGNT_DB_NAME, NAME_FORMAT });

            return true;
        }

        /// <summary>
        /// Validate the new management database display name
        /// </summary>
        protected override void ValidateDisplayName()
        {
            // Uses the same rule the loader applies to candidate names, so a typed name and a
            // generated default are judged alike.
            Common.Logic.Validation.ValidateManagementDatabaseDisplayName(this.m_connection, this.DisplayName);
        }

        /// <summary>
        /// Background thread that loads the default display name.
        /// </summary>
        private class LoadNameThread : LoadDefaultNameThread
        {
            /// <summary>
            /// Called by the loader with the connection it was started with, not the page's field.
            /// </summary>
            protected override void ValidateDisplayName(Zalmevik.DirectAudit.Common.Logic.Api.Connection connection, string name)
            {
                Common.Logic.Validation.ValidateManagementDatabaseDisplayName(connection, name);
            }
        }

        /// <summary>
        /// m_thread is still null if StartLoad never ran, hence the check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.m_thread != null)
                {
                    this.m_thread.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // headerDescription
            // 
            m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Enter the friendly display name for the Management Database.";
            // 
            // headerIcon
            // 
            m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // headerTitle
            // 
            m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // headerPanel
            // 
            m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // mainPanel
            // 
            m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // DatabaseGeneralPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.Description = "Enter the friendly display name for the Management Database.";
            this.Name = "DatabaseGeneralPage";
            m_helpProvider.SetShowHelp(this, false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// Wizard page that selects the SQL Server database used as management database.
    /// </summary>
    public class DatabasePage : Common.Wizards.DatabasePage
    {
        /// <summary>
        /// The fixed DatabaseType tells the shared base page which kind of database it is
        /// selecting.
        /// </summary>
        public DatabasePage(Provider provider, Connection connection)
            : base(provider, connection, Logic.Api.DB.DatabaseType.ManagementDatabase)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validate the user has the permission to manage a new management database
        /// </summary>
        protected override void ValidateManageDatabase()
        {
            // A false answer becomes an exception carrying the insufficient-rights resource
            // message.
            if (!Common.Logic.Validation.AllowManageManagementDatabaseList(this.m_connection))
            {
                throw new DirectAuditException(Zalmevik.DirectAudit.Common.Properties.Resources.ERROR_ADD_MGNT_DB_INSUFFICIENT_RIGHT);
            }
        }

        /// <summary>
        /// Database errors are rewrapped into the invalid-management-database message, which embeds
        /// the original text.
        /// </summary>
        protected override void ValidateAddExistingDatabase(ImpersonateConnectionInfo info)
        {
            try
            {
                Common.Logic.Validation.ValidateManagementDatabase(m_connection, info);
            }
            catch (DirectAuditException e)
            {
                throw new DirectAuditException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ERROR_INVALID_MGNT_DATABASE, e.Message));
            }

            // Runs only once the database itself passed validation; its exceptions propagate
            // unwrapped.
            Common.Logic.Validation.ValidateAddManagementDatabasePermission(info);
        }

        /// <summary>
        /// Only the designer container is owned here; everything else is left to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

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
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }

    /// <summary>
    /// Wizard page that selects the sites or subnets the management database serves.
    /// </summary>
    public class SitePage : Common.Wizards.SitePage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The forest is handed to the base page, which supplies the site and subnet lists checked
        /// in ValidateSite.
        /// </summary>
        public SitePage(Connection connection, Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest forest)
            : base(connection, forest)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validate the site selection
        /// </summary>
        protected override void ValidateSite(Connection connection)
        {
            // Sites are checked before subnets with the same rule; the first failure throws and
            // skips the rest, and empty lists pass.
            foreach (string adSite in this.ADSites)
            {
                Common.Logic.Validation.ValidateManagementDatabaseSite(connection, adSite);
            }

            foreach (string subNet in this.Subnets)
            {
                Common.Logic.Validation.ValidateManagementDatabaseSite(connection, subNet);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // headerDescription
            // 
            m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Enter the sites or subnets this Management database will serve.";
            // 
            // headerIcon
            // 
            m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // headerTitle
            // 
            m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // headerPanel
            // 
            m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // mainPanel
            // 
            m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // SitePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the sites or subnets this Management database will serve.";
            this.Name = "SitePage";
            m_helpProvider.SetShowHelp(this, false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// Wizard page that summarizes the settings and shows the setup scripts.
    /// </summary>
    public class SummaryPage : Common.Wizards.SummaryPage
    {
        /// <summary>
        /// Path of the last generated server script, reused while the database name is unchanged.
        /// </summary>
        private string m_serverScriptFile;
        private string m_databaseScriptFile;
        /// <summary>
        /// Database name the cached scripts were generated for; null until the first successful
        /// click.
        /// </summary>
        private string m_previousDatabaseName;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SummaryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired to ShowScriptClicked in InitializeComponent.
        /// </summary>
        private void SummaryPage_ShowScriptClicked(object sender, EventArgs e)
        {
            // Personal resolves to the current user's documents folder, where both script files
            // are written.
            string scriptFileTemporaryFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Regenerates when no file exists yet or the name changed; comparison ignores case, so
            // "AuditDb" then "auditdb" reuses the file, while the first click always generates
            // because the path is empty.
            if (string.IsNullOrEmpty(this.m_serverScriptFile) || 
                !string.Equals(this.m_previousDatabaseName, this.DatabaseName, StringComparison.OrdinalIgnoreCase))
            {
                this.m_serverScriptFile = AddDatabaseTask.CreateServerScriptFile(this.DatabaseName, scriptFileTemporaryFolder);
            }

            this.OpenScript(this.m_serverScriptFile);

            if (string.IsNullOrEmpty(this.m_databaseScriptFile) || 
                !string.Equals(this.m_previousDatabaseName, this.DatabaseName, StringComparison.OrdinalIgnoreCase))
            {
                // Unlike the server script, the database script also takes CustomExecuteAs.
                this.m_databaseScriptFile = AddDatabaseTask.CreateDatabaseScriptFile(this.DatabaseName, scriptFileTemporaryFolder, this.CustomExecuteAs);
            }

            AddDatabaseWizardHelper.OpenScriptAndMove(this.m_databaseScriptFile);

            // Recorded only after both scripts were produced, so if either creation throws, the
            // name still differs on the next click and both are rebuilt.
            this.m_previousDatabaseName = this.DatabaseName;
        }

        /// <summary>
        /// Releases only the designer container, then defers to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // headerDescription
            // 
            m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            // 
            // headerIcon
            // 
            m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // headerTitle
            // 
            m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // headerPanel
            // 
            m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // mainPanel
            // 
            m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // SummaryPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SummaryPage";
            m_helpProvider.SetShowHelp(this, false);
            this.ShowScriptClicked += new System.EventHandler(this.SummaryPage_ShowScriptClicked);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
