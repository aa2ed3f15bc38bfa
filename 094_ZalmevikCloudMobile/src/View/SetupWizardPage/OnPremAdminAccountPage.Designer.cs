namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    partial class OnPremAdminAccountPage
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnPremAdminAccountPage));
            this.m_descLabel = new System.Windows.Forms.Label();
            this.m_adminPassLabel = new System.Windows.Forms.Label();
            this.m_adminPass = new System.Windows.Forms.TextBox();
            this.m_adminUser = new System.Windows.Forms.TextBox();
            this.m_adminUserLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_cloudServiceLabel = new System.Windows.Forms.Label();
            this.m_cloudService = new System.Windows.Forms.TextBox();
            this.m_cbEnableStrongEncryption = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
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
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // m_descLabel
            // 
            resources.ApplyResources(this.m_descLabel, "m_descLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.m_descLabel, 2);
            this.m_descLabel.Name = "m_descLabel";
            // 
            // m_adminPassLabel
            // 
            resources.ApplyResources(this.m_adminPassLabel, "m_adminPassLabel");
            this.m_adminPassLabel.Name = "m_adminPassLabel";
            this.m_helpProvider.SetShowHelp(this.m_adminPassLabel, ((bool)(resources.GetObject("m_adminPassLabel.ShowHelp"))));
            // 
            // m_adminPass
            // 
            resources.ApplyResources(this.m_adminPass, "m_adminPass");
            this.m_adminPass.Name = "m_adminPass";
            this.m_helpProvider.SetShowHelp(this.m_adminPass, ((bool)(resources.GetObject("m_adminPass.ShowHelp"))));
            this.m_adminPass.UseSystemPasswordChar = true;
            this.m_adminPass.TextChanged += new System.EventHandler(this.m_adminPass_TextChanged);
            // 
            // m_adminUser
            // 
            resources.ApplyResources(this.m_adminUser, "m_adminUser");
            this.m_adminUser.Name = "m_adminUser";
            this.m_adminUser.TextChanged += new System.EventHandler(this.m_adminUser_TextChanged);
            // 
            // m_adminUserLabel
            // 
            resources.ApplyResources(this.m_adminUserLabel, "m_adminUserLabel");
            this.m_adminUserLabel.Name = "m_adminUserLabel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_cloudServiceLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_adminUserLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_adminPassLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_descLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_cloudService, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_adminPass, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_adminUser, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_cbEnableStrongEncryption, 1, 5);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.m_helpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
            // 
            // m_cloudServiceLabel
            // 
            resources.ApplyResources(this.m_cloudServiceLabel, "m_cloudServiceLabel");
            this.m_cloudServiceLabel.Name = "m_cloudServiceLabel";
            this.m_helpProvider.SetShowHelp(this.m_cloudServiceLabel, ((bool)(resources.GetObject("m_cloudServiceLabel.ShowHelp"))));
            // 
            // m_cloudService
            // 
            resources.ApplyResources(this.m_cloudService, "m_cloudService");
            this.m_cloudService.Name = "m_cloudService";
            this.m_helpProvider.SetShowHelp(this.m_cloudService, ((bool)(resources.GetObject("m_cloudService.ShowHelp"))));
            this.m_cloudService.TextChanged += new System.EventHandler(this.m_cloudService_TextChanged);
            // 
            // m_cbEnableStrongEncryption
            // 
            resources.ApplyResources(this.m_cbEnableStrongEncryption, "m_cbEnableStrongEncryption");
            this.m_cbEnableStrongEncryption.Name = "m_cbEnableStrongEncryption";
            this.toolTip.SetToolTip(this.m_cbEnableStrongEncryption, resources.GetString("m_cbEnableStrongEncryption.ToolTip"));
            this.m_cbEnableStrongEncryption.UseVisualStyleBackColor = true;
            this.m_cbEnableStrongEncryption.CheckedChanged += new System.EventHandler(this.m_cbEnableStrongEncryption_CheckedChanged);
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            // 
            // OnPremAdminAccountPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the Zalmevik Connector Administrator Credentials";
            this.Name = "OnPremAdminAccountPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Zalmevik Connector Configuration";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TextBox m_adminUser;
        protected System.Windows.Forms.Label m_descLabel;
        protected System.Windows.Forms.Label m_adminUserLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        protected System.Windows.Forms.Label m_adminPassLabel;
        private System.Windows.Forms.TextBox m_adminPass;
        protected System.Windows.Forms.Label m_cloudServiceLabel;
        private System.Windows.Forms.TextBox m_cloudService;
        private System.Windows.Forms.CheckBox m_cbEnableStrongEncryption;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
