namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    partial class DatabasePage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabasePage));
            this.m_discoverOption = new System.Windows.Forms.RadioButton();
            this.m_selectOption = new System.Windows.Forms.RadioButton();
            this.m_selectPanel = new System.Windows.Forms.Panel();
            this.m_database = new global::Zalmevik.DirectAudit.Common.Controls.DatabaseList();
            this.m_server = new global::Zalmevik.DirectAudit.Common.Controls.ServerList();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_discoverPanel = new System.Windows.Forms.Panel();
            this.m_databaseList = new global::Zalmevik.DirectAudit.Common.Controls.V1DirectAuditList();
            this.m_btnAdvanced = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_selectPanel.SuspendLayout();
            this.m_discoverPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_discoverPanel);
            this.m_mainPanel.Controls.Add(this.m_selectPanel);
            this.m_mainPanel.Controls.Add(this.m_selectOption);
            this.m_mainPanel.Controls.Add(this.m_discoverOption);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // m_discoverOption
            // 
            resources.ApplyResources(this.m_discoverOption, "m_discoverOption");
            this.m_discoverOption.Checked = true;
            this.m_discoverOption.Name = "m_discoverOption";
            this.m_discoverOption.TabStop = true;
            this.m_discoverOption.UseVisualStyleBackColor = true;
            this.m_discoverOption.CheckedChanged += new System.EventHandler(this.m_discoverOption_CheckedChanged);
            // 
            // m_selectOption
            // 
            resources.ApplyResources(this.m_selectOption, "m_selectOption");
            this.m_selectOption.Name = "m_selectOption";
            this.m_selectOption.TabStop = true;
            this.m_selectOption.UseVisualStyleBackColor = true;
            this.m_selectOption.CheckedChanged += new System.EventHandler(this.m_selectOption_CheckedChanged);
            // 
            // m_selectPanel
            // 
            resources.ApplyResources(this.m_selectPanel, "m_selectPanel");
            this.m_selectPanel.Controls.Add(this.m_btnAdvanced);
            this.m_selectPanel.Controls.Add(this.m_database);
            this.m_selectPanel.Controls.Add(this.m_server);
            this.m_selectPanel.Controls.Add(this.label5);
            this.m_selectPanel.Controls.Add(this.label4);
            this.m_selectPanel.Name = "m_selectPanel";
            this.m_helpProvider.SetShowHelp(this.m_selectPanel, ((bool)(resources.GetObject("m_selectPanel.ShowHelp"))));
            // 
            // m_database
            // 
            this.m_database.AdditionalConnectionParameters = null;
            this.m_database.AllowAccessDeniedDatabase = true;
            this.m_database.AllowEmptyDatabase = false;
            resources.ApplyResources(this.m_database, "m_database");
            this.m_database.CheckDatabaseGuid = false;
            this.m_database.Connection = null;
            this.m_database.DatabaseType = global::Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType.V1DirectAudit;
            this.m_database.IsV1DirectAudit = true;
            this.m_database.MaxLength = 0;
            this.m_database.Name = "m_database";
            this.m_database.Provider = null;
            this.m_database.ServerName = null;
            this.m_helpProvider.SetShowHelp(this.m_database, ((bool)(resources.GetObject("m_database.ShowHelp"))));
            this.m_database.SelectedItemChanged += new System.EventHandler(this.m_database_SelectedItemChanged);
            // 
            // m_server
            // 
            resources.ApplyResources(this.m_server, "m_server");
            this.m_server.DefaultServerFqdn = null;
            this.m_server.MaxLength = 126;
            this.m_server.Name = "m_server";
            this.m_helpProvider.SetShowHelp(this.m_server, ((bool)(resources.GetObject("m_server.ShowHelp"))));
            this.m_server.SelectedItemChanged += new System.EventHandler(this.m_server_SelectedItemChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.m_helpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.m_helpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // m_discoverPanel
            // 
            resources.ApplyResources(this.m_discoverPanel, "m_discoverPanel");
            this.m_discoverPanel.Controls.Add(this.m_databaseList);
            this.m_discoverPanel.Name = "m_discoverPanel";
            // 
            // m_databaseList
            // 
            resources.ApplyResources(this.m_databaseList, "m_databaseList");
            this.m_databaseList.Name = "m_databaseList";
            this.m_databaseList.ItemSelectionChanged += new System.EventHandler(this.m_databaseList_ItemSelectionChanged);
            // 
            // m_btnAdvanced
            // 
            resources.ApplyResources(this.m_btnAdvanced, "m_btnAdvanced");
            this.m_btnAdvanced.Name = "m_btnAdvanced";
            this.m_helpProvider.SetShowHelp(this.m_btnAdvanced, ((bool)(resources.GetObject("m_btnAdvanced.ShowHelp"))));
            this.m_btnAdvanced.UseVisualStyleBackColor = true;
            this.m_btnAdvanced.Click += new System.EventHandler(this.m_btnAdvanced_Click);
            // 
            // DatabasePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Specify the DirectAudit version 1 database you want to attach.";
            this.Name = "DatabasePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Database";
            this.Next += new global::Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.DatabasePage_Next);
            this.Load += new System.EventHandler(this.DatabasePage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_selectPanel.ResumeLayout(false);
            this.m_selectPanel.PerformLayout();
            this.m_discoverPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.RadioButton m_discoverOption;
        private System.Windows.Forms.RadioButton m_selectOption;
        private System.Windows.Forms.Panel m_selectPanel;
        private global::Zalmevik.DirectAudit.Common.Controls.DatabaseList m_database;
        private global::Zalmevik.DirectAudit.Common.Controls.ServerList m_server;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private global::Zalmevik.DirectAudit.Common.Controls.V1DirectAuditList m_databaseList;
        private System.Windows.Forms.Panel m_discoverPanel;
        private System.Windows.Forms.Button m_btnAdvanced;
    }
}
