namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    partial class TenantSelectionPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TenantSelectionPage));
            this.m_descLabel = new System.Windows.Forms.Label();
            this.m_proxyIdLabel = new System.Windows.Forms.Label();
            this.m_proxyIdSelector = new System.Windows.Forms.ComboBox();
            this.m_oldProxyIdOption = new System.Windows.Forms.RadioButton();
            this.m_newProxyIdOption = new System.Windows.Forms.RadioButton();
            this.m_tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_tableLayout.SuspendLayout();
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
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_tableLayout);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_descLabel
            // 
            this.m_tableLayout.SetColumnSpan(this.m_descLabel, 2);
            resources.ApplyResources(this.m_descLabel, "m_descLabel");
            this.m_descLabel.Name = "m_descLabel";
            this.m_helpProvider.SetShowHelp(this.m_descLabel, ((bool)(resources.GetObject("m_descLabel.ShowHelp"))));
            // 
            // m_proxyIdLabel
            // 
            resources.ApplyResources(this.m_proxyIdLabel, "m_proxyIdLabel");
            this.m_proxyIdLabel.Name = "m_proxyIdLabel";
            this.m_helpProvider.SetShowHelp(this.m_proxyIdLabel, ((bool)(resources.GetObject("m_proxyIdLabel.ShowHelp"))));
            // 
            // m_proxyIdSelector
            // 
            this.m_proxyIdSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_proxyIdSelector.FormattingEnabled = true;
            resources.ApplyResources(this.m_proxyIdSelector, "m_proxyIdSelector");
            this.m_proxyIdSelector.Name = "m_proxyIdSelector";
            this.m_helpProvider.SetShowHelp(this.m_proxyIdSelector, ((bool)(resources.GetObject("m_proxyIdSelector.ShowHelp"))));
            this.m_proxyIdSelector.SelectedIndexChanged += new System.EventHandler(this.m_proxyIdSelector_SelectedIndexChanged);
            // 
            // m_oldProxyIdOption
            // 
            resources.ApplyResources(this.m_oldProxyIdOption, "m_oldProxyIdOption");
            this.m_oldProxyIdOption.Checked = true;
            this.m_tableLayout.SetColumnSpan(this.m_oldProxyIdOption, 2);
            this.m_oldProxyIdOption.Name = "m_oldProxyIdOption";
            this.m_helpProvider.SetShowHelp(this.m_oldProxyIdOption, ((bool)(resources.GetObject("m_oldProxyIdOption.ShowHelp"))));
            this.m_oldProxyIdOption.TabStop = true;
            this.m_oldProxyIdOption.UseVisualStyleBackColor = true;
            this.m_oldProxyIdOption.CheckedChanged += new System.EventHandler(this.m_oldProxyIdOption_CheckedChanged);
            // 
            // m_newProxyIdOption
            // 
            resources.ApplyResources(this.m_newProxyIdOption, "m_newProxyIdOption");
            this.m_tableLayout.SetColumnSpan(this.m_newProxyIdOption, 2);
            this.m_newProxyIdOption.Name = "m_newProxyIdOption";
            this.m_helpProvider.SetShowHelp(this.m_newProxyIdOption, ((bool)(resources.GetObject("m_newProxyIdOption.ShowHelp"))));
            this.m_newProxyIdOption.UseVisualStyleBackColor = true;
            // 
            // m_tableLayout
            // 
            resources.ApplyResources(this.m_tableLayout, "m_tableLayout");
            this.m_tableLayout.Controls.Add(this.m_descLabel, 0, 0);
            this.m_tableLayout.Controls.Add(this.m_oldProxyIdOption, 0, 1);
            this.m_tableLayout.Controls.Add(this.m_proxyIdLabel, 0, 2);
            this.m_tableLayout.Controls.Add(this.m_proxyIdSelector, 1, 2);
            this.m_tableLayout.Controls.Add(this.m_newProxyIdOption, 0, 3);
            this.m_tableLayout.Name = "m_tableLayout";
            // 
            // TenantSelectionPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TenantSelectionPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_tableLayout.ResumeLayout(false);
            this.m_tableLayout.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.TableLayoutPanel m_tableLayout;
        protected System.Windows.Forms.Label m_descLabel;
        protected System.Windows.Forms.RadioButton m_oldProxyIdOption;
        protected System.Windows.Forms.Label m_proxyIdLabel;
        private System.Windows.Forms.ComboBox m_proxyIdSelector;
        protected System.Windows.Forms.RadioButton m_newProxyIdOption;

        #endregion
    }
}
