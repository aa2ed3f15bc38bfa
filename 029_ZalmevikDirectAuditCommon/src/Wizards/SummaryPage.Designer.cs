namespace Zalmevik.DirectAudit.Common.Wizards
{
    partial class SummaryPage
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryPage));
            this.m_summaryField = new System.Windows.Forms.TextBox();
            this.m_button = new System.Windows.Forms.Button();
            this.m_option = new System.Windows.Forms.CheckBox();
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
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_option);
            this.m_mainPanel.Controls.Add(this.m_button);
            this.m_mainPanel.Controls.Add(this.m_summaryField);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_summaryField
            // 
            resources.ApplyResources(this.m_summaryField, "m_summaryField");
            this.m_summaryField.Name = "m_summaryField";
            this.m_summaryField.ReadOnly = true;
            this.m_helpProvider.SetShowHelp(this.m_summaryField, ((bool)(resources.GetObject("m_summaryField.ShowHelp"))));
            this.m_summaryField.TabStop = false;
            // 
            // m_button
            // 
            resources.ApplyResources(this.m_button, "m_button");
            this.m_button.Name = "m_button";
            this.m_button.UseVisualStyleBackColor = true;
            this.m_button.Click += new System.EventHandler(this.m_scriptButton_Click);
            // 
            // m_option
            // 
            resources.ApplyResources(this.m_option, "m_option");
            this.m_option.Checked = true;
            this.m_option.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_option.Name = "m_option";
            this.m_helpProvider.SetShowHelp(this.m_option, ((bool)(resources.GetObject("m_option.ShowHelp"))));
            // 
            // SummaryPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SummaryPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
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

        private System.Windows.Forms.TextBox m_summaryField;
        private System.Windows.Forms.Button m_button;
        private System.Windows.Forms.CheckBox m_option;
    }
}
