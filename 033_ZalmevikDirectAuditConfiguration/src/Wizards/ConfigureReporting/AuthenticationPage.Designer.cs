namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureReporting
{
    partial class AuthenticationPage
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.m_sqlPanel = new System.Windows.Forms.Panel();
            this.m_sqlPassword = new Zalmevik.DirectAudit.Common.Controls.PasswordTextBox();
            this.m_sqlLogin = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_windowsPanel = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.m_windowsLogin = new System.Windows.Forms.TextBox();
            this.m_description = new System.Windows.Forms.Label();
            this.m_windowsOption = new System.Windows.Forms.RadioButton();
            this.m_sqlOption = new System.Windows.Forms.RadioButton();
            this.m_testConnection = new System.Windows.Forms.Button();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_sqlPanel.SuspendLayout();
            this.m_windowsPanel.SuspendLayout();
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
            this.m_headerDescription.Text = "Select the authentication type to authenticate with Reporting database.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(122, 13);
            this.m_headerTitle.Text = "Authentication Type";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_sqlPanel);
            this.m_mainPanel.Controls.Add(this.m_windowsPanel);
            this.m_mainPanel.Controls.Add(this.m_description);
            this.m_mainPanel.Controls.Add(this.m_windowsOption);
            this.m_mainPanel.Controls.Add(this.m_sqlOption);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            this.m_mainPanel.TabIndex = 0;
            // 
            // m_sqlPanel
            // 
            this.m_sqlPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right;
            this.m_sqlPanel.Controls.Add(this.m_testConnection);
            this.m_sqlPanel.Controls.Add(this.m_sqlPassword);
            this.m_sqlPanel.Controls.Add(this.m_sqlLogin);
            this.m_sqlPanel.Controls.Add(this.label1);
            this.m_sqlPanel.Controls.Add(this.label2);
            this.m_sqlPanel.Enabled = false;
            this.m_sqlPanel.Location = new System.Drawing.Point(27, 127);
            this.m_sqlPanel.Name = "m_sqlPanel";
            this.m_sqlPanel.Size = new System.Drawing.Size(397, 86);
            this.m_sqlPanel.TabIndex = 4;
            // 
            // m_sqlPassword
            // 
            this.m_sqlPassword.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            this.m_sqlPassword.Location = new System.Drawing.Point(100, 29);
            this.m_sqlPassword.Name = "m_sqlPassword";
            this.m_sqlPassword.Size = new System.Drawing.Size(297, 20);
            this.m_sqlPassword.TabIndex = 3;
            this.m_sqlPassword.PasswordChanged += new System.EventHandler(this.m_sqlPassword_PasswordChanged);
            // 
            // m_sqlLogin
            // 
            this.m_sqlLogin.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            this.m_sqlLogin.Location = new System.Drawing.Point(100, 3);
            this.m_sqlLogin.MaxLength = 128;
            this.m_sqlLogin.Name = "m_sqlLogin";
            this.m_sqlLogin.Size = new System.Drawing.Size(297, 20);
            this.m_sqlLogin.TabIndex = 1;
            this.m_sqlLogin.TextChanged += new System.EventHandler(this.m_sqlLogin_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(-3, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "&Password:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(-3, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "&Login name:";
            // 
            // m_windowsPanel
            // 
            this.m_windowsPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right;
            this.m_windowsPanel.Controls.Add(this.label8);
            this.m_windowsPanel.Controls.Add(this.m_windowsLogin);
            this.m_windowsPanel.Location = new System.Drawing.Point(27, 69);
            this.m_windowsPanel.Name = "m_windowsPanel";
            this.m_windowsPanel.Size = new System.Drawing.Size(397, 26);
            this.m_windowsPanel.TabIndex = 2;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label8.Location = new System.Drawing.Point(-3, 6);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(55, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Computer:";
            // 
            // m_windowsLogin
            // 
            this.m_windowsLogin.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            this.m_windowsLogin.Location = new System.Drawing.Point(100, 3);
            this.m_windowsLogin.Name = "m_windowsLogin";
            this.m_windowsLogin.ReadOnly = true;
            this.m_windowsLogin.Size = new System.Drawing.Size(297, 20);
            this.m_windowsLogin.TabIndex = 1;
            // 
            // m_description
            // 
            this.m_description.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_description.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_description.Location = new System.Drawing.Point(8, 0);
            this.m_description.Name = "m_description";
            this.m_description.Size = new System.Drawing.Size(434, 46);
            this.m_description.TabIndex = 0;
            this.m_description.Text = "Reporting can use either Windows Authentication or SQL Server Authentication to authenticate with the Reporting database. Please specify the authentication type and provide related information.";
            // 
            // m_windowsOption
            // 
            this.m_windowsOption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_windowsOption.AutoSize = true;
            this.m_windowsOption.Checked = true;
            this.m_windowsOption.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_windowsOption.Location = new System.Drawing.Point(11, 49);
            this.m_windowsOption.Name = "m_windowsOption";
            this.m_windowsOption.Size = new System.Drawing.Size(139, 17);
            this.m_windowsOption.TabIndex = 1;
            this.m_windowsOption.TabStop = true;
            this.m_windowsOption.Text = "&Windows authentication";
            this.m_windowsOption.UseVisualStyleBackColor = true;
            this.m_windowsOption.CheckedChanged += new System.EventHandler(this.m_option_CheckedChanged);
            // 
            // m_sqlOption
            // 
            this.m_sqlOption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_sqlOption.AutoSize = true;
            this.m_sqlOption.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_sqlOption.Location = new System.Drawing.Point(11, 104);
            this.m_sqlOption.Name = "m_sqlOption";
            this.m_sqlOption.Size = new System.Drawing.Size(148, 17);
            this.m_sqlOption.TabIndex = 3;
            this.m_sqlOption.TabStop = true;
            this.m_sqlOption.Text = "&SQL Server authentication";
            this.m_sqlOption.UseVisualStyleBackColor = true;
            this.m_sqlOption.CheckedChanged += new System.EventHandler(this.m_option_CheckedChanged);
            // 
            // m_testConnection
            // 
            this.m_testConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
            this.m_testConnection.Location = new System.Drawing.Point(287, 55);
            this.m_testConnection.Name = "m_testConnection";
            this.m_testConnection.Size = new System.Drawing.Size(110, 23);
            this.m_testConnection.TabIndex = 4;
            this.m_testConnection.Text = "Test Connection";
            this.m_testConnection.UseVisualStyleBackColor = true;
            this.m_testConnection.Enabled = false;
            this.m_testConnection.Click += new System.EventHandler(this.m_testConnection_Click);
            // 
            // AuthenticationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Select the authentication type to authenticate with Reporting database.";
            this.Name = "AuthenticationPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Authentication Type";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_sqlPanel.ResumeLayout(false);
            this.m_sqlPanel.PerformLayout();
            this.m_windowsPanel.ResumeLayout(false);
            this.m_windowsPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel m_sqlPanel;
        private System.Windows.Forms.TextBox m_sqlLogin;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel m_windowsPanel;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox m_windowsLogin;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.RadioButton m_windowsOption;
        private System.Windows.Forms.RadioButton m_sqlOption;
        private Zalmevik.DirectAudit.Common.Controls.PasswordTextBox m_sqlPassword;
        private System.Windows.Forms.Button m_testConnection;
    }
}
