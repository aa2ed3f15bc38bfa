using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachAuditStoreDatabase
{
    partial class DatabasePage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_existingDatabase = new DatabaseList();
            this.m_existingServer = new ServerList();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_setActiveDatabaseOption = new SetActiveDatabaseOption();
            this.m_btnAdvanced = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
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
            this.m_headerDescription.Text = "Enter the SQL Server and database name.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(61, 13);
            this.m_headerTitle.Text = "Database";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_btnAdvanced);
            this.m_mainPanel.Controls.Add(this.m_setActiveDatabaseOption);
            this.m_mainPanel.Controls.Add(this.label3);
            this.m_mainPanel.Controls.Add(this.m_existingDatabase);
            this.m_mainPanel.Controls.Add(this.m_existingServer);
            this.m_mainPanel.Controls.Add(this.label5);
            this.m_mainPanel.Controls.Add(this.label4);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_existingDatabase
            // 
            this.m_existingDatabase.AdditionalConnectionParameters = null;
            this.m_existingDatabase.AllowAccessDeniedDatabase = false;
            this.m_existingDatabase.AllowEmptyDatabase = false;
            this.m_existingDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_existingDatabase.CheckDatabaseGuid = false;
            this.m_existingDatabase.Connection = null;
            this.m_existingDatabase.DatabaseType = default(DatabaseType);
            this.m_existingDatabase.IsV1DirectAudit = false;
            this.m_existingDatabase.Location = new System.Drawing.Point(105, 48);
            this.m_existingDatabase.MaxLength = 0;
            this.m_existingDatabase.Name = "m_existingDatabase";
            this.m_existingDatabase.Provider = null;
            this.m_existingDatabase.ServerName = null;
            this.m_helpProvider.SetShowHelp(this.m_existingDatabase, true);
            this.m_existingDatabase.Size = new System.Drawing.Size(265, 21);
            this.m_existingDatabase.TabIndex = 7;
            this.m_existingDatabase.SelectedItemChanged += new System.EventHandler(this.m_existingDatabase_SelectedItemChanged);
            // 
            // m_existingServer
            // 
            this.m_existingServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_existingServer.DefaultServerFqdn = null;
            this.m_existingServer.Location = new System.Drawing.Point(105, 21);
            this.m_existingServer.MaxLength = 126;
            this.m_existingServer.Name = "m_existingServer";
            this.m_helpProvider.SetShowHelp(this.m_existingServer, true);
            this.m_existingServer.Size = new System.Drawing.Size(199, 21);
            this.m_existingServer.TabIndex = 5;
            this.m_existingServer.SelectedItemChanged += new System.EventHandler(this.m_existingServer_SelectedItemChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(8, 24);
            this.label5.Name = "label5";
            this.m_helpProvider.SetShowHelp(this.label5, true);
            this.label5.Size = new System.Drawing.Size(70, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "S&erver name:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label4.Location = new System.Drawing.Point(8, 51);
            this.label4.Name = "label4";
            this.m_helpProvider.SetShowHelp(this.label4, true);
            this.label4.Size = new System.Drawing.Size(85, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "D&atabase name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(8, 0);
            this.label3.Name = "label3";
            this.m_helpProvider.SetShowHelp(this.label3, true);
            this.label3.Size = new System.Drawing.Size(235, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Please choose an existing Audit Store database.";
            // 
            // m_setActiveDatabaseOption
            // 
            this.m_setActiveDatabaseOption.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_setActiveDatabaseOption.Location = new System.Drawing.Point(11, 78);
            this.m_setActiveDatabaseOption.Name = "m_setActiveDatabaseOption";
            this.m_setActiveDatabaseOption.Size = new System.Drawing.Size(428, 47);
            this.m_setActiveDatabaseOption.TabIndex = 9;
            this.m_setActiveDatabaseOption.LoadCompleted += new System.EventHandler<LoadCompletedEventArgs>(this.m_setActiveDatabaseOption_LoadCompleted);
            // 
            // m_btnAdvanced
            // 
            this.m_btnAdvanced.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_btnAdvanced.Location = new System.Drawing.Point(310, 21);
            this.m_btnAdvanced.Name = "m_btnAdvanced";
            this.m_helpProvider.SetShowHelp(this.m_btnAdvanced, true);
            this.m_btnAdvanced.Size = new System.Drawing.Size(60, 21);
            this.m_btnAdvanced.TabIndex = 10;
            this.m_btnAdvanced.Text = "&Options...";
            this.m_btnAdvanced.UseVisualStyleBackColor = true;
            this.m_btnAdvanced.Click += new System.EventHandler(this.m_btnAdvanced_Click);
            // 
            // DatabasePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the SQL Server and database name.";
            this.Name = "DatabasePage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Database";
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.DatabasePage_Next);
            this.Load += new System.EventHandler(this.DatabasePage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        private DatabaseList m_existingDatabase;
        private ServerList m_existingServer;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private SetActiveDatabaseOption m_setActiveDatabaseOption;
        private System.Windows.Forms.Button m_btnAdvanced;
    }
}
