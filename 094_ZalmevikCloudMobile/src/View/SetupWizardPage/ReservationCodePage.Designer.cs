namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    partial class ReservationCodePage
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReservationCodePage));
            this.m_descLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_cbEnableStrongEncryption = new System.Windows.Forms.CheckBox();
            this.m_adminPassLabel = new System.Windows.Forms.Label();
            this.m_adminPass = new System.Windows.Forms.TextBox();
            this.m_adminUser = new System.Windows.Forms.TextBox();
            this.m_adminUserLabel = new System.Windows.Forms.Label();
            this.m_advancedButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.panel1.SuspendLayout();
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
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            this.m_headerDescription.Click += new System.EventHandler(this.m_headerDescription_Click);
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
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_descLabel
            // 
            resources.ApplyResources(this.m_descLabel, "m_descLabel");
            this.m_descLabel.Name = "m_descLabel";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.m_cbEnableStrongEncryption);
            this.panel1.Controls.Add(this.m_adminPassLabel);
            this.panel1.Controls.Add(this.m_adminPass);
            this.panel1.Controls.Add(this.m_adminUser);
            this.panel1.Controls.Add(this.m_adminUserLabel);
            this.panel1.Controls.Add(this.m_advancedButton);
            this.panel1.Name = "panel1";
            // 
            // m_cbEnableStrongEncryption
            // 
            resources.ApplyResources(this.m_cbEnableStrongEncryption, "m_cbEnableStrongEncryption");
            this.m_cbEnableStrongEncryption.Checked = true;
            this.m_cbEnableStrongEncryption.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbEnableStrongEncryption.Name = "m_cbEnableStrongEncryption";
            this.ToolTip.SetToolTip(this.m_cbEnableStrongEncryption, resources.GetString("m_cbEnableStrongEncryption.ToolTip"));
            this.m_cbEnableStrongEncryption.UseVisualStyleBackColor = true;
            this.m_cbEnableStrongEncryption.CheckedChanged += new System.EventHandler(this.m_cbEnableStrongEncryption_CheckedChanged);
            // 
            // m_adminPassLabel
            // 
            resources.ApplyResources(this.m_adminPassLabel, "m_adminPassLabel");
            this.m_adminPassLabel.Name = "m_adminPassLabel";
            this.m_helpProvider.SetShowHelp(this.m_adminPassLabel, ((bool)(resources.GetObject("m_adminPassLabel.ShowHelp"))));
            this.m_adminPassLabel.Click += new System.EventHandler(this.m_adminPassLabel_Click);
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
            this.m_adminUserLabel.Click += new System.EventHandler(this.m_adminUserLabel_Click);
            // 
            // m_advancedButton
            // 
            resources.ApplyResources(this.m_advancedButton, "m_advancedButton");
            this.m_advancedButton.Name = "m_advancedButton";
            this.m_advancedButton.UseVisualStyleBackColor = true;
            this.m_advancedButton.Click += new System.EventHandler(this.m_advancedButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_descLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel4, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.m_helpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // ToolTip
            // 
            this.ToolTip.IsBalloon = true;
            // 
            // ReservationCodePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the Zalmevik Connector Administrator Credentials";
            this.Name = "ReservationCodePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Zalmevik Connector Configuration";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox m_adminUser;
        private System.Windows.Forms.Button m_advancedButton;
        protected System.Windows.Forms.Label m_descLabel;
        protected System.Windows.Forms.Label m_adminUserLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel4;
        protected System.Windows.Forms.Label m_adminPassLabel;
        private System.Windows.Forms.TextBox m_adminPass;
        private System.Windows.Forms.CheckBox m_cbEnableStrongEncryption;
        private System.Windows.Forms.ToolTip ToolTip;




        #endregion
    }
}
