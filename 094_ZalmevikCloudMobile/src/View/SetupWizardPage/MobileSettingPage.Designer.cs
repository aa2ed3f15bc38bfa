namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    partial class MobileSettingPage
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

        #region WIN32

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MobileSettingPage));
            this.m_descriptions = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.m_containerListView = new System.Windows.Forms.ListView();
            this.m_columnContainer = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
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
            this.m_mainPanel.Controls.Add(this.m_containerListView);
            this.m_mainPanel.Controls.Add(this.checkBox1);
            this.m_mainPanel.Controls.Add(this.m_descriptions);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_descriptions
            // 
            resources.ApplyResources(this.m_descriptions, "m_descriptions");
            this.m_descriptions.Name = "m_descriptions";
            this.m_helpProvider.SetShowHelp(this.m_descriptions, ((bool)(resources.GetObject("m_descriptions.ShowHelp"))));
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // m_containerListView
            // 
            resources.ApplyResources(this.m_containerListView, "m_containerListView");
            this.m_containerListView.BackColor = System.Drawing.SystemColors.Window;
            this.m_containerListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnContainer});
            this.m_containerListView.FullRowSelect = true;
            this.m_containerListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_containerListView.MultiSelect = false;
            this.m_containerListView.Name = "m_containerListView";
            this.m_helpProvider.SetShowHelp(this.m_containerListView, ((bool)(resources.GetObject("m_containerListView.ShowHelp"))));
            this.m_containerListView.TabStop = false;
            this.m_containerListView.UseCompatibleStateImageBehavior = false;
            this.m_containerListView.View = System.Windows.Forms.View.Details;
            // 
            // m_columnContainer
            // 
            resources.ApplyResources(this.m_columnContainer, "m_columnContainer");
            // 
            // MobileSettingPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Assign permission to connector for enrollment.";
            this.Name = "MobileSettingPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Configuring Permission Settings";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.Label m_descriptions;
        protected System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.ColumnHeader m_columnContainer;
        protected System.Windows.Forms.ListView m_containerListView;
    }
}
