namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    partial class WebProxyPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebProxyPage));
            this.m_webProxyOption = new System.Windows.Forms.CheckBox();
            this.m_webProxyPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_addressLabel = new System.Windows.Forms.Label();
            this.m_address = new System.Windows.Forms.TextBox();
            this.m_portLabel = new System.Windows.Forms.Label();
            this.m_port = new System.Windows.Forms.NumericUpDown();
            this.m_usernameLabel = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_password = new System.Windows.Forms.TextBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_webProxyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_port)).BeginInit();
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
            this.m_mainPanel.Controls.Add(this.m_webProxyPanel);
            this.m_mainPanel.Controls.Add(this.m_webProxyOption);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_webProxyOption
            // 
            resources.ApplyResources(this.m_webProxyOption, "m_webProxyOption");
            this.m_webProxyOption.Name = "m_webProxyOption";
            this.m_webProxyOption.UseVisualStyleBackColor = true;
            this.m_webProxyOption.CheckedChanged += new System.EventHandler(this.m_webProxyOption_CheckedChanged);
            // 
            // m_webProxyPanel
            // 
            resources.ApplyResources(this.m_webProxyPanel, "m_webProxyPanel");
            this.m_webProxyPanel.Controls.Add(this.m_addressLabel, 0, 0);
            this.m_webProxyPanel.Controls.Add(this.m_address, 1, 0);
            this.m_webProxyPanel.Controls.Add(this.m_portLabel, 2, 0);
            this.m_webProxyPanel.Controls.Add(this.m_port, 3, 0);
            this.m_webProxyPanel.Controls.Add(this.m_usernameLabel, 0, 1);
            this.m_webProxyPanel.Controls.Add(this.m_username, 1, 1);
            this.m_webProxyPanel.Controls.Add(this.m_passwordLabel, 0, 2);
            this.m_webProxyPanel.Controls.Add(this.m_password, 1, 2);
            this.m_webProxyPanel.Name = "m_webProxyPanel";
            // 
            // m_addressLabel
            // 
            resources.ApplyResources(this.m_addressLabel, "m_addressLabel");
            this.m_addressLabel.Name = "m_addressLabel";
            // 
            // m_address
            // 
            resources.ApplyResources(this.m_address, "m_address");
            this.m_address.Name = "m_address";
            this.m_address.TextChanged += new System.EventHandler(this.m_address_TextChanged);
            // 
            // m_portLabel
            // 
            resources.ApplyResources(this.m_portLabel, "m_portLabel");
            this.m_portLabel.Name = "m_portLabel";
            // 
            // m_port
            // 
            resources.ApplyResources(this.m_port, "m_port");
            this.m_port.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_port.Name = "m_port";
            this.m_port.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this.m_port.ValueChanged += new System.EventHandler(this.m_port_ValueChanged);
            this.m_port.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EscapeKeyPress);
            this.m_port.Leave += new System.EventHandler(this.CheckPortLeave);
            // 
            // m_usernameLabel
            // 
            resources.ApplyResources(this.m_usernameLabel, "m_usernameLabel");
            this.m_usernameLabel.Name = "m_usernameLabel";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            this.m_username.TextChanged += new System.EventHandler(this.m_username_TextChanged);
            // 
            // m_passwordLabel
            // 
            resources.ApplyResources(this.m_passwordLabel, "m_passwordLabel");
            this.m_passwordLabel.Name = "m_passwordLabel";
            // 
            // m_password
            // 
            resources.ApplyResources(this.m_password, "m_password");
            this.m_password.Name = "m_password";
            this.m_password.UseSystemPasswordChar = true;
            this.m_password.TextChanged += new System.EventHandler(this.m_password_TextChanged);
            // 
            // WebProxyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WebProxyPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_webProxyPanel.ResumeLayout(false);
            this.m_webProxyPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_port)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_webProxyPanel;
        private System.Windows.Forms.Label m_addressLabel;
        private System.Windows.Forms.TextBox m_address;
        private System.Windows.Forms.Label m_portLabel;
        private System.Windows.Forms.NumericUpDown m_port;
        private System.Windows.Forms.Label m_usernameLabel;
        private System.Windows.Forms.TextBox m_username;
        private System.Windows.Forms.Label m_passwordLabel;
        private System.Windows.Forms.TextBox m_password;
        protected System.Windows.Forms.CheckBox m_webProxyOption;
    }
}
