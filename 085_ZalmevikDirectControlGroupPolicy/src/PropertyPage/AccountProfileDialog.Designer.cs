namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
	partial class AccountProfileDialog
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountProfileDialog));
            this.m_principalURL = new System.Windows.Forms.TextBox();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_accountNameLabel = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_usernameLabel = new System.Windows.Forms.Label();
            this.m_ssl = new System.Windows.Forms.CheckBox();
            this.m_port = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
            this.m_host = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_basicPanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.m_advancePanel = new System.Windows.Forms.Panel();
            this.m_principalUrlPanel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_port)).BeginInit();
            this.m_basicPanel.SuspendLayout();
            this.m_advancePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_advanced
            // 
            resources.ApplyResources(this.m_advanced, "m_advanced");
            this.m_advanced.Click += new System.EventHandler(this.m_advanced_Click);
            // 
            // m_principalURL
            // 
            resources.ApplyResources(this.m_principalURL, "m_principalURL");
            this.m_principalURL.Name = "m_principalURL";
            this.m_principalURL.TextChanged += new System.EventHandler(this.m_principalURL_TextChanged);
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // m_accountNameLabel
            // 
            resources.ApplyResources(this.m_accountNameLabel, "m_accountNameLabel");
            this.m_accountNameLabel.Name = "m_accountNameLabel";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            // 
            // m_usernameLabel
            // 
            resources.ApplyResources(this.m_usernameLabel, "m_usernameLabel");
            this.m_usernameLabel.Name = "m_usernameLabel";
            // 
            // m_ssl
            // 
            resources.ApplyResources(this.m_ssl, "m_ssl");
            this.m_ssl.Name = "m_ssl";
            this.m_ssl.UseVisualStyleBackColor = true;
            // 
            // m_port
            // 
            resources.ApplyResources(this.m_port, "m_port");
            this.m_port.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_port.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_port.Name = "m_port";
            this.m_port.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // m_host
            // 
            resources.ApplyResources(this.m_host, "m_host");
            this.m_host.Name = "m_host";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_basicPanel
            // 
            this.m_basicPanel.Controls.Add(this.label2);
            this.m_basicPanel.Controls.Add(this.m_host);
            this.m_basicPanel.Controls.Add(this.label1);
            this.m_basicPanel.Controls.Add(this.m_ssl);
            this.m_basicPanel.Controls.Add(this.m_port);
            resources.ApplyResources(this.m_basicPanel, "m_basicPanel");
            this.m_basicPanel.Name = "m_basicPanel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_advancePanel
            // 
            this.m_advancePanel.Controls.Add(this.m_principalUrlPanel);
            this.m_advancePanel.Controls.Add(this.m_principalURL);
            resources.ApplyResources(this.m_advancePanel, "m_advancePanel");
            this.m_advancePanel.Name = "m_advancePanel";
            // 
            // m_principalUrlPanel
            // 
            resources.ApplyResources(this.m_principalUrlPanel, "m_principalUrlPanel");
            this.m_principalUrlPanel.Name = "m_principalUrlPanel";
            // 
            // AccountProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_basicPanel);
            this.Controls.Add(this.m_advancePanel);
            this.Controls.Add(this.m_username);
            this.Controls.Add(this.m_usernameLabel);
            this.Controls.Add(this.m_name);
            this.Controls.Add(this.m_accountNameLabel);
            this.Name = "AccountProfileDialog";
            this.Controls.SetChildIndex(this.m_accountNameLabel, 0);
            this.Controls.SetChildIndex(this.m_name, 0);
            this.Controls.SetChildIndex(this.m_usernameLabel, 0);
            this.Controls.SetChildIndex(this.m_username, 0);
            this.Controls.SetChildIndex(this.m_advancePanel, 0);
            this.Controls.SetChildIndex(this.m_basicPanel, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_port)).EndInit();
            this.m_basicPanel.ResumeLayout(false);
            this.m_basicPanel.PerformLayout();
            this.m_advancePanel.ResumeLayout(false);
            this.m_advancePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox m_principalURL;
        private System.Windows.Forms.TextBox m_name;
        private System.Windows.Forms.Label m_accountNameLabel;
        private System.Windows.Forms.TextBox m_username;
        private System.Windows.Forms.Label m_usernameLabel;
        private System.Windows.Forms.CheckBox m_ssl;
        private EnhancedNumericUpDown m_port;
        private System.Windows.Forms.TextBox m_host;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel m_basicPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel m_advancePanel;
        private System.Windows.Forms.Label m_principalUrlPanel;
    }
}
