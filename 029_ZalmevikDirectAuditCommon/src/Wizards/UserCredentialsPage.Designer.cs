namespace Zalmevik.DirectAudit.Common.Wizards
{
    partial class UserCredentialsPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserCredentialsPage));
            this.m_credentialPanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.m_password = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_text = new System.Windows.Forms.Label();
            this.m_credentialsOption = new System.Windows.Forms.RadioButton();
            this.m_scriptOption = new System.Windows.Forms.RadioButton();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_credentialPanel.SuspendLayout();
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
            this.m_mainPanel.Controls.Add(this.m_scriptOption);
            this.m_mainPanel.Controls.Add(this.m_credentialsOption);
            this.m_mainPanel.Controls.Add(this.m_credentialPanel);
            this.m_mainPanel.Controls.Add(this.m_text);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            // 
            // m_credentialPanel
            // 
            resources.ApplyResources(this.m_credentialPanel, "m_credentialPanel");
            this.m_credentialPanel.Controls.Add(this.label2);
            this.m_credentialPanel.Controls.Add(this.m_password);
            this.m_credentialPanel.Controls.Add(this.label3);
            this.m_credentialPanel.Controls.Add(this.m_username);
            this.m_credentialPanel.Name = "m_credentialPanel";
            this.m_helpProvider.SetShowHelp(this.m_credentialPanel, ((bool)(resources.GetObject("m_credentialPanel.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.m_helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // m_password
            // 
            resources.ApplyResources(this.m_password, "m_password");
            this.m_password.Name = "m_password";
            this.m_helpProvider.SetShowHelp(this.m_password, ((bool)(resources.GetObject("m_password.ShowHelp"))));
            this.m_password.UseSystemPasswordChar = true;
            this.m_password.TextChanged += new System.EventHandler(this.m_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.m_helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            this.m_helpProvider.SetShowHelp(this.m_username, ((bool)(resources.GetObject("m_username.ShowHelp"))));
            this.m_username.TextChanged += new System.EventHandler(this.m_TextChanged);
            // 
            // m_text
            // 
            resources.ApplyResources(this.m_text, "m_text");
            this.m_text.Name = "m_text";
            this.m_helpProvider.SetShowHelp(this.m_text, ((bool)(resources.GetObject("m_text.ShowHelp"))));
            // 
            // m_credentialsOption
            // 
            resources.ApplyResources(this.m_credentialsOption, "m_credentialsOption");
            this.m_credentialsOption.Checked = true;
            this.m_credentialsOption.Name = "m_credentialsOption";
            this.m_credentialsOption.TabStop = true;
            this.m_credentialsOption.UseVisualStyleBackColor = true;
            this.m_credentialsOption.CheckedChanged += new System.EventHandler(this.m_option_CheckedChanged);
            // 
            // m_scriptOption
            // 
            resources.ApplyResources(this.m_scriptOption, "m_scriptOption");
            this.m_scriptOption.Name = "m_scriptOption";
            this.m_helpProvider.SetShowHelp(this.m_scriptOption, ((bool)(resources.GetObject("m_scriptOption.ShowHelp"))));
            this.m_scriptOption.UseVisualStyleBackColor = true;
            // 
            // UserCredentialsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the user credentials to be used";
            this.Name = "UserCredentialsPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "User credentials";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_credentialPanel.ResumeLayout(false);
            this.m_credentialPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_text;
        private System.Windows.Forms.Panel m_credentialPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_password;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_username;
        private System.Windows.Forms.RadioButton m_scriptOption;
        private System.Windows.Forms.RadioButton m_credentialsOption;
    }
}
