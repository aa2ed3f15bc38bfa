namespace Zalmevik.DirectAudit.Common.Wizards
{
    partial class SitePage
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SitePage));
            this.m_siteList = new System.Windows.Forms.ListView();
            this.m_siteColumn = new System.Windows.Forms.ColumnHeader();
            this.m_typeColumn = new System.Windows.Forms.ColumnHeader();
            this.m_siteButton = new System.Windows.Forms.Button();
            this.m_subnetButton = new System.Windows.Forms.Button();
            this.m_removeButton = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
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
            this.m_mainPanel.Controls.Add(this.m_removeButton);
            this.m_mainPanel.Controls.Add(this.m_subnetButton);
            this.m_mainPanel.Controls.Add(this.m_siteButton);
            this.m_mainPanel.Controls.Add(this.m_siteList);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_siteList
            // 
            resources.ApplyResources(this.m_siteList, "m_siteList");
            this.m_siteList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_siteColumn,
            this.m_typeColumn});
            this.m_siteList.FullRowSelect = true;
            this.m_siteList.Name = "m_siteList";
            this.m_siteList.UseCompatibleStateImageBehavior = false;
            this.m_siteList.View = System.Windows.Forms.View.Details;
            this.m_siteList.SelectedIndexChanged += new System.EventHandler(this.m_siteList_SelectedIndexChanged);
            // 
            // m_siteColumn
            // 
            resources.ApplyResources(this.m_siteColumn, "m_siteColumn");
            // 
            // m_typeColumn
            // 
            resources.ApplyResources(this.m_typeColumn, "m_typeColumn");
            // 
            // m_siteButton
            // 
            resources.ApplyResources(this.m_siteButton, "m_siteButton");
            this.m_siteButton.Name = "m_siteButton";
            this.m_siteButton.UseVisualStyleBackColor = true;
            this.m_siteButton.Click += new System.EventHandler(this.m_siteButton_Click);
            // 
            // m_subnetButton
            // 
            resources.ApplyResources(this.m_subnetButton, "m_subnetButton");
            this.m_subnetButton.Name = "m_subnetButton";
            this.m_subnetButton.UseVisualStyleBackColor = true;
            this.m_subnetButton.Click += new System.EventHandler(this.m_subnetButton_Click);
            // 
            // m_removeButton
            // 
            resources.ApplyResources(this.m_removeButton, "m_removeButton");
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.UseVisualStyleBackColor = true;
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // SitePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the sites this database will serve.";
            this.Name = "SitePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Select Sites or Subnets";
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.SitePage_Next);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button m_subnetButton;
        private System.Windows.Forms.Button m_siteButton;
        private System.Windows.Forms.ListView m_siteList;
        private System.Windows.Forms.Button m_removeButton;
        private System.Windows.Forms.ColumnHeader m_siteColumn;
        private System.Windows.Forms.ColumnHeader m_typeColumn;
    }
}
