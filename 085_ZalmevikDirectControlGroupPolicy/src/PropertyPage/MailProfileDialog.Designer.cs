namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
	partial class MailProfileDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MailProfileDialog));
			this.m_tabControl = new System.Windows.Forms.TabControl();
			this.m_generalPage = new System.Windows.Forms.TabPage();
			this.m_pathPrefix = new System.Windows.Forms.TextBox();
			this.m_pathPrefixLabel = new System.Windows.Forms.Label();
			this.m_smime = new System.Windows.Forms.CheckBox();
			this.m_addressSync = new System.Windows.Forms.CheckBox();
			this.m_appsheet = new System.Windows.Forms.CheckBox();
			this.m_move = new System.Windows.Forms.CheckBox();
			this.m_emailAddr = new System.Windows.Forms.TextBox();
			this.m_displayName = new System.Windows.Forms.TextBox();
			this.m_emailLabel = new System.Windows.Forms.Label();
			this.m_userLabel = new System.Windows.Forms.Label();
			this.m_accountType = new System.Windows.Forms.ComboBox();
			this.m_accountLabel = new System.Windows.Forms.Label();
			this.m_name = new System.Windows.Forms.TextBox();
			this.m_nameLabel = new System.Windows.Forms.Label();
			this.m_incomingPage = new System.Windows.Forms.TabPage();
			this.m_inPort = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.m_inSsl = new System.Windows.Forms.CheckBox();
			this.m_inHost = new System.Windows.Forms.TextBox();
			this.m_inServerLabel = new System.Windows.Forms.Label();
			this.m_passwordLabel = new System.Windows.Forms.Label();
			this.m_inAuthenticationType = new System.Windows.Forms.ComboBox();
			this.m_inAuthenticationLabel = new System.Windows.Forms.Label();
			this.m_outgoingPage = new System.Windows.Forms.TabPage();
			this.m_outPort = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
			this.m_outSsl = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.m_outHost = new System.Windows.Forms.TextBox();
			this.m_outServerLabel = new System.Windows.Forms.Label();
			this.m_outAuthenticationType = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.m_tabControl.SuspendLayout();
			this.m_generalPage.SuspendLayout();
			this.m_incomingPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_inPort)).BeginInit();
			this.m_outgoingPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_outPort)).BeginInit();
			this.SuspendLayout();
			// 
			// m_tabControl
			// 
			resources.ApplyResources(this.m_tabControl, "m_tabControl");
			this.m_tabControl.Controls.Add(this.m_generalPage);
			this.m_tabControl.Controls.Add(this.m_incomingPage);
			this.m_tabControl.Controls.Add(this.m_outgoingPage);
			this.m_tabControl.Name = "m_tabControl";
			this.m_tabControl.SelectedIndex = 0;
			// 
			// m_generalPage
			// 
			this.m_generalPage.Controls.Add(this.m_pathPrefix);
			this.m_generalPage.Controls.Add(this.m_pathPrefixLabel);
			this.m_generalPage.Controls.Add(this.m_smime);
			this.m_generalPage.Controls.Add(this.m_addressSync);
			this.m_generalPage.Controls.Add(this.m_appsheet);
			this.m_generalPage.Controls.Add(this.m_move);
			this.m_generalPage.Controls.Add(this.m_emailAddr);
			this.m_generalPage.Controls.Add(this.m_displayName);
			this.m_generalPage.Controls.Add(this.m_emailLabel);
			this.m_generalPage.Controls.Add(this.m_userLabel);
			this.m_generalPage.Controls.Add(this.m_accountType);
			this.m_generalPage.Controls.Add(this.m_accountLabel);
			this.m_generalPage.Controls.Add(this.m_name);
			this.m_generalPage.Controls.Add(this.m_nameLabel);
			resources.ApplyResources(this.m_generalPage, "m_generalPage");
			this.m_generalPage.Name = "m_generalPage";
			this.m_generalPage.UseVisualStyleBackColor = true;
			// 
			// m_pathPrefix
			// 
			resources.ApplyResources(this.m_pathPrefix, "m_pathPrefix");
			this.m_pathPrefix.Name = "m_pathPrefix";
			// 
			// m_pathPrefixLabel
			// 
			resources.ApplyResources(this.m_pathPrefixLabel, "m_pathPrefixLabel");
			this.m_pathPrefixLabel.Name = "m_pathPrefixLabel";
			// 
			// m_smime
			// 
			resources.ApplyResources(this.m_smime, "m_smime");
			this.m_smime.Name = "m_smime";
			this.m_smime.UseVisualStyleBackColor = true;
			// 
			// m_addressSync
			// 
			resources.ApplyResources(this.m_addressSync, "m_addressSync");
			this.m_addressSync.Name = "m_addressSync";
			this.m_addressSync.UseVisualStyleBackColor = true;
			// 
			// m_appsheet
			// 
			resources.ApplyResources(this.m_appsheet, "m_appsheet");
			this.m_appsheet.Name = "m_appsheet";
			this.m_appsheet.UseVisualStyleBackColor = true;
			// 
			// m_move
			// 
			resources.ApplyResources(this.m_move, "m_move");
			this.m_move.Name = "m_move";
			this.m_move.UseVisualStyleBackColor = true;
			// 
			// m_emailAddr
			// 
			resources.ApplyResources(this.m_emailAddr, "m_emailAddr");
			this.m_emailAddr.Name = "m_emailAddr";
			// 
			// m_displayName
			// 
			resources.ApplyResources(this.m_displayName, "m_displayName");
			this.m_displayName.Name = "m_displayName";
			// 
			// m_emailLabel
			// 
			resources.ApplyResources(this.m_emailLabel, "m_emailLabel");
			this.m_emailLabel.Name = "m_emailLabel";
			// 
			// m_userLabel
			// 
			resources.ApplyResources(this.m_userLabel, "m_userLabel");
			this.m_userLabel.Name = "m_userLabel";
			// 
			// m_accountType
			// 
			this.m_accountType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_accountType.FormattingEnabled = true;
			this.m_accountType.Items.AddRange(new object[] {
            resources.GetString("m_accountType.Items"),
            resources.GetString("m_accountType.Items1")});
			resources.ApplyResources(this.m_accountType, "m_accountType");
			this.m_accountType.Name = "m_accountType";
			this.m_accountType.SelectedIndexChanged += new System.EventHandler(this.m_accountType_SelectedIndexChanged);
			// 
			// m_accountLabel
			// 
			resources.ApplyResources(this.m_accountLabel, "m_accountLabel");
			this.m_accountLabel.Name = "m_accountLabel";
			// 
			// m_name
			// 
			resources.ApplyResources(this.m_name, "m_name");
			this.m_name.Name = "m_name";
			// 
			// m_nameLabel
			// 
			resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
			this.m_nameLabel.Name = "m_nameLabel";
			// 
			// m_incomingPage
			// 
			this.m_incomingPage.Controls.Add(this.m_inPort);
			this.m_incomingPage.Controls.Add(this.label4);
			this.m_incomingPage.Controls.Add(this.m_inSsl);
			this.m_incomingPage.Controls.Add(this.m_inHost);
			this.m_incomingPage.Controls.Add(this.m_inServerLabel);
			this.m_incomingPage.Controls.Add(this.m_passwordLabel);
			this.m_incomingPage.Controls.Add(this.m_inAuthenticationType);
			this.m_incomingPage.Controls.Add(this.m_inAuthenticationLabel);
			resources.ApplyResources(this.m_incomingPage, "m_incomingPage");
			this.m_incomingPage.Name = "m_incomingPage";
			this.m_incomingPage.UseVisualStyleBackColor = true;
			// 
			// m_inPort
			// 
			resources.ApplyResources(this.m_inPort, "m_inPort");
			this.m_inPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.m_inPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.m_inPort.Name = "m_inPort";
			this.m_inPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// m_inSsl
			// 
			resources.ApplyResources(this.m_inSsl, "m_inSsl");
			this.m_inSsl.Name = "m_inSsl";
			this.m_inSsl.UseVisualStyleBackColor = true;
			// 
			// m_inHost
			// 
			resources.ApplyResources(this.m_inHost, "m_inHost");
			this.m_inHost.Name = "m_inHost";
			// 
			// m_inServerLabel
			// 
			resources.ApplyResources(this.m_inServerLabel, "m_inServerLabel");
			this.m_inServerLabel.Name = "m_inServerLabel";
			// 
			// m_passwordLabel
			// 
			resources.ApplyResources(this.m_passwordLabel, "m_passwordLabel");
			this.m_passwordLabel.Name = "m_passwordLabel";
			// 
			// m_inAuthenticationType
			// 
			this.m_inAuthenticationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_inAuthenticationType.FormattingEnabled = true;
			this.m_inAuthenticationType.Items.AddRange(new object[] {
            resources.GetString("m_inAuthenticationType.Items"),
            resources.GetString("m_inAuthenticationType.Items1"),
            resources.GetString("m_inAuthenticationType.Items2"),
            resources.GetString("m_inAuthenticationType.Items3"),
            resources.GetString("m_inAuthenticationType.Items4")});
			resources.ApplyResources(this.m_inAuthenticationType, "m_inAuthenticationType");
			this.m_inAuthenticationType.Name = "m_inAuthenticationType";
			// 
			// m_inAuthenticationLabel
			// 
			resources.ApplyResources(this.m_inAuthenticationLabel, "m_inAuthenticationLabel");
			this.m_inAuthenticationLabel.Name = "m_inAuthenticationLabel";
			// 
			// m_outgoingPage
			// 
			this.m_outgoingPage.Controls.Add(this.m_outPort);
			this.m_outgoingPage.Controls.Add(this.m_outSsl);
			this.m_outgoingPage.Controls.Add(this.label3);
			this.m_outgoingPage.Controls.Add(this.label6);
			this.m_outgoingPage.Controls.Add(this.m_outHost);
			this.m_outgoingPage.Controls.Add(this.m_outServerLabel);
			this.m_outgoingPage.Controls.Add(this.m_outAuthenticationType);
			this.m_outgoingPage.Controls.Add(this.label7);
			resources.ApplyResources(this.m_outgoingPage, "m_outgoingPage");
			this.m_outgoingPage.Name = "m_outgoingPage";
			this.m_outgoingPage.UseVisualStyleBackColor = true;
			// 
			// m_outPort
			// 
			resources.ApplyResources(this.m_outPort, "m_outPort");
			this.m_outPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.m_outPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.m_outPort.Name = "m_outPort";
			this.m_outPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// m_outSsl
			// 
			resources.ApplyResources(this.m_outSsl, "m_outSsl");
			this.m_outSsl.Name = "m_outSsl";
			this.m_outSsl.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// m_outHost
			// 
			resources.ApplyResources(this.m_outHost, "m_outHost");
			this.m_outHost.Name = "m_outHost";
			// 
			// m_outServerLabel
			// 
			resources.ApplyResources(this.m_outServerLabel, "m_outServerLabel");
			this.m_outServerLabel.Name = "m_outServerLabel";
			// 
			// m_outAuthenticationType
			// 
			this.m_outAuthenticationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_outAuthenticationType.FormattingEnabled = true;
			this.m_outAuthenticationType.Items.AddRange(new object[] {
            resources.GetString("m_outAuthenticationType.Items"),
            resources.GetString("m_outAuthenticationType.Items1"),
            resources.GetString("m_outAuthenticationType.Items2"),
            resources.GetString("m_outAuthenticationType.Items3"),
            resources.GetString("m_outAuthenticationType.Items4")});
			resources.ApplyResources(this.m_outAuthenticationType, "m_outAuthenticationType");
			this.m_outAuthenticationType.Name = "m_outAuthenticationType";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_tabControl);
			this.Name = "MailProfileDialog";
			this.Controls.SetChildIndex(this.m_tabControl, 0);
			this.m_tabControl.ResumeLayout(false);
			this.m_generalPage.ResumeLayout(false);
			this.m_generalPage.PerformLayout();
			this.m_incomingPage.ResumeLayout(false);
			this.m_incomingPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_inPort)).EndInit();
			this.m_outgoingPage.ResumeLayout(false);
			this.m_outgoingPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_outPort)).EndInit();
			this.ResumeLayout(false);

        }

		#endregion

		private System.Windows.Forms.TabControl m_tabControl;
		private System.Windows.Forms.TabPage m_generalPage;
		private System.Windows.Forms.TabPage m_incomingPage;
		private System.Windows.Forms.TabPage m_outgoingPage;
		private System.Windows.Forms.TextBox m_name;
		private System.Windows.Forms.Label m_nameLabel;
		private System.Windows.Forms.Label m_accountLabel;
		private System.Windows.Forms.ComboBox m_accountType;
		private System.Windows.Forms.Label m_emailLabel;
		private System.Windows.Forms.Label m_userLabel;
		private System.Windows.Forms.TextBox m_emailAddr;
		private System.Windows.Forms.TextBox m_displayName;
		private System.Windows.Forms.CheckBox m_smime;
		private System.Windows.Forms.CheckBox m_addressSync;
		private System.Windows.Forms.CheckBox m_appsheet;
		private System.Windows.Forms.CheckBox m_move;
		private System.Windows.Forms.Label m_passwordLabel;
		private System.Windows.Forms.ComboBox m_inAuthenticationType;
		private System.Windows.Forms.Label m_inAuthenticationLabel;
		private System.Windows.Forms.CheckBox m_inSsl;
		private EnhancedNumericUpDown m_inPort;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox m_inHost;
		private System.Windows.Forms.Label m_inServerLabel;
		private System.Windows.Forms.CheckBox m_outSsl;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox m_outAuthenticationType;
		private System.Windows.Forms.Label label7;
		private EnhancedNumericUpDown m_outPort;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox m_outHost;
		private System.Windows.Forms.Label m_outServerLabel;
		private System.Windows.Forms.TextBox m_pathPrefix;
		private System.Windows.Forms.Label m_pathPrefixLabel;
	}
}
