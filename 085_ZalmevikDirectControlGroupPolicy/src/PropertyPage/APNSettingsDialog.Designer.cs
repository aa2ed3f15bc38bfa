namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class APNSettingsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_profileNameLabel = new System.Windows.Forms.Label();
            this.m_profileName = new System.Windows.Forms.TextBox();
            this.m_apn = new System.Windows.Forms.TextBox();
            this.m_apnLabel = new System.Windows.Forms.Label();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.m_serverLabel = new System.Windows.Forms.Label();
            this.m_server = new System.Windows.Forms.TextBox();
            this.m_port = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
            this.m_label = new System.Windows.Forms.Label();
            this.m_authType = new System.Windows.Forms.ComboBox();
            this.m_apnTypeLabel = new System.Windows.Forms.Label();
            this.m_proxy = new System.Windows.Forms.TextBox();
            this.m_apnType = new System.Windows.Forms.ComboBox();
            this.m_authTypeLabel = new System.Windows.Forms.Label();
            this.m_proxyLabel = new System.Windows.Forms.Label();
            this.m_userLabel = new System.Windows.Forms.Label();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_password = new System.Windows.Forms.TextBox();
            this.m_user = new System.Windows.Forms.TextBox();
            this.m_mnc = new System.Windows.Forms.TextBox();
            this.m_mncLabel = new System.Windows.Forms.Label();
            this.m_mcc = new System.Windows.Forms.TextBox();
            this.m_mccLabel = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.m_label2 = new System.Windows.Forms.Label();
            this.m_mmscPort = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
            this.m_mmscProxy = new System.Windows.Forms.TextBox();
            this.m_mmscProxyLabel = new System.Windows.Forms.Label();
            this.m_mmsc = new System.Windows.Forms.TextBox();
            this.m_mmscLabel = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.m_tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_port)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_mmscPort)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_profileNameLabel
            // 
            this.m_profileNameLabel.AutoSize = true;
            this.m_profileNameLabel.Location = new System.Drawing.Point(6, 9);
            this.m_profileNameLabel.Name = "m_profileNameLabel";
            this.m_profileNameLabel.Size = new System.Drawing.Size(68, 13);
            this.m_profileNameLabel.TabIndex = 0;
            this.m_profileNameLabel.Text = "&Profile name:";
            // 
            // m_profileName
            // 
            this.m_profileName.Location = new System.Drawing.Point(121, 6);
            this.m_profileName.Name = "m_profileName";
            this.m_profileName.Size = new System.Drawing.Size(140, 20);
            this.m_profileName.TabIndex = 1;
            // 
            // m_apn
            // 
            this.m_apn.Location = new System.Drawing.Point(121, 32);
            this.m_apn.Name = "m_apn";
            this.m_apn.Size = new System.Drawing.Size(140, 20);
            this.m_apn.TabIndex = 3;
            // 
            // m_apnLabel
            // 
            this.m_apnLabel.AutoSize = true;
            this.m_apnLabel.Location = new System.Drawing.Point(6, 35);
            this.m_apnLabel.Name = "m_apnLabel";
            this.m_apnLabel.Size = new System.Drawing.Size(100, 13);
            this.m_apnLabel.TabIndex = 2;
            this.m_apnLabel.Text = "A&ccess point name:";
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.tabPage1);
            this.m_tabControl.Controls.Add(this.tabPage2);
            this.m_tabControl.Controls.Add(this.tabPage3);
            this.m_tabControl.Location = new System.Drawing.Point(12, 12);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(281, 192);
            this.m_tabControl.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.m_apn);
            this.tabPage1.Controls.Add(this.m_authType);
            this.tabPage1.Controls.Add(this.m_apnTypeLabel);
            this.tabPage1.Controls.Add(this.m_apnLabel);
            this.tabPage1.Controls.Add(this.m_apnType);
            this.tabPage1.Controls.Add(this.m_profileName);
            this.tabPage1.Controls.Add(this.m_authTypeLabel);
            this.tabPage1.Controls.Add(this.m_profileNameLabel);
            this.tabPage1.Controls.Add(this.m_mnc);
            this.tabPage1.Controls.Add(this.m_mncLabel);
            this.tabPage1.Controls.Add(this.m_mcc);
            this.tabPage1.Controls.Add(this.m_mccLabel);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(273, 166);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // m_serverLabel
            // 
            this.m_serverLabel.AutoSize = true;
            this.m_serverLabel.Location = new System.Drawing.Point(6, 61);
            this.m_serverLabel.Name = "m_serverLabel";
            this.m_serverLabel.Size = new System.Drawing.Size(41, 13);
            this.m_serverLabel.TabIndex = 4;
            this.m_serverLabel.Text = "Se&rver:";
            // 
            // m_server
            // 
            this.m_server.Location = new System.Drawing.Point(73, 58);
            this.m_server.Name = "m_server";
            this.m_server.Size = new System.Drawing.Size(120, 20);
            this.m_server.TabIndex = 5;
            // 
            // m_port
            // 
            this.m_port.Location = new System.Drawing.Point(209, 85);
            this.m_port.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.m_port.Name = "m_port";
            this.m_port.Size = new System.Drawing.Size(50, 20);
            this.m_port.TabIndex = 9;
            // 
            // m_label
            // 
            this.m_label.AutoSize = true;
            this.m_label.Location = new System.Drawing.Point(196, 87);
            this.m_label.Margin = new System.Windows.Forms.Padding(0);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(10, 13);
            this.m_label.TabIndex = 8;
            this.m_label.Text = ":";
            // 
            // m_authType
            // 
            this.m_authType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_authType.FormattingEnabled = true;
            this.m_authType.Items.AddRange(new object[] {
            " ",
            "None",
            "PAP",
            "CHAP",
            "PAP or CHAP"});
            this.m_authType.Location = new System.Drawing.Point(121, 85);
            this.m_authType.Name = "m_authType";
            this.m_authType.Size = new System.Drawing.Size(140, 21);
            this.m_authType.TabIndex = 7;
            // 
            // m_apnTypeLabel
            // 
            this.m_apnTypeLabel.AutoSize = true;
            this.m_apnTypeLabel.Location = new System.Drawing.Point(6, 61);
            this.m_apnTypeLabel.Name = "m_apnTypeLabel";
            this.m_apnTypeLabel.Size = new System.Drawing.Size(94, 13);
            this.m_apnTypeLabel.TabIndex = 4;
            this.m_apnTypeLabel.Text = "Acc&ess point type:";
            // 
            // m_proxy
            // 
            this.m_proxy.Location = new System.Drawing.Point(73, 84);
            this.m_proxy.Name = "m_proxy";
            this.m_proxy.Size = new System.Drawing.Size(120, 20);
            this.m_proxy.TabIndex = 7;
            // 
            // m_apnType
            // 
            this.m_apnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_apnType.FormattingEnabled = true;
            this.m_apnType.Items.AddRange(new object[] {
            "Internet, MMS and DUN",
            "Internet and MMS",
            "Internet and DUN",
            "Internet",
            "MMS",
            "DUN",
            "IMS"});
            this.m_apnType.Location = new System.Drawing.Point(121, 58);
            this.m_apnType.Name = "m_apnType";
            this.m_apnType.Size = new System.Drawing.Size(140, 21);
            this.m_apnType.TabIndex = 5;
            // 
            // m_authTypeLabel
            // 
            this.m_authTypeLabel.AutoSize = true;
            this.m_authTypeLabel.Location = new System.Drawing.Point(6, 88);
            this.m_authTypeLabel.Name = "m_authTypeLabel";
            this.m_authTypeLabel.Size = new System.Drawing.Size(101, 13);
            this.m_authTypeLabel.TabIndex = 6;
            this.m_authTypeLabel.Text = "Authentication &type:";
            // 
            // m_proxyLabel
            // 
            this.m_proxyLabel.AutoSize = true;
            this.m_proxyLabel.Location = new System.Drawing.Point(6, 87);
            this.m_proxyLabel.Name = "m_proxyLabel";
            this.m_proxyLabel.Size = new System.Drawing.Size(36, 13);
            this.m_proxyLabel.TabIndex = 6;
            this.m_proxyLabel.Text = "Pr&oxy:";
            // 
            // m_userLabel
            // 
            this.m_userLabel.AutoSize = true;
            this.m_userLabel.Location = new System.Drawing.Point(6, 9);
            this.m_userLabel.Name = "m_userLabel";
            this.m_userLabel.Size = new System.Drawing.Size(61, 13);
            this.m_userLabel.TabIndex = 0;
            this.m_userLabel.Text = "&User name:";
            // 
            // m_passwordLabel
            // 
            this.m_passwordLabel.AutoSize = true;
            this.m_passwordLabel.Location = new System.Drawing.Point(6, 35);
            this.m_passwordLabel.Name = "m_passwordLabel";
            this.m_passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.m_passwordLabel.TabIndex = 2;
            this.m_passwordLabel.Text = "Pa&ssword:";
            // 
            // m_password
            // 
            this.m_password.Location = new System.Drawing.Point(73, 32);
            this.m_password.Name = "m_password";
            this.m_password.PasswordChar = '*';
            this.m_password.Size = new System.Drawing.Size(120, 20);
            this.m_password.TabIndex = 3;
            // 
            // m_user
            // 
            this.m_user.Location = new System.Drawing.Point(73, 6);
            this.m_user.Name = "m_user";
            this.m_user.Size = new System.Drawing.Size(120, 20);
            this.m_user.TabIndex = 1;
            // 
            // m_mnc
            // 
            this.m_mnc.Location = new System.Drawing.Point(121, 138);
            this.m_mnc.Name = "m_mnc";
            this.m_mnc.Size = new System.Drawing.Size(140, 20);
            this.m_mnc.TabIndex = 11;
            // 
            // m_mncLabel
            // 
            this.m_mncLabel.AutoSize = true;
            this.m_mncLabel.Location = new System.Drawing.Point(6, 141);
            this.m_mncLabel.Name = "m_mncLabel";
            this.m_mncLabel.Size = new System.Drawing.Size(109, 13);
            this.m_mncLabel.TabIndex = 10;
            this.m_mncLabel.Text = "Mobile &network code:";
            // 
            // m_mcc
            // 
            this.m_mcc.Location = new System.Drawing.Point(121, 112);
            this.m_mcc.Name = "m_mcc";
            this.m_mcc.Size = new System.Drawing.Size(140, 20);
            this.m_mcc.TabIndex = 9;
            // 
            // m_mccLabel
            // 
            this.m_mccLabel.AutoSize = true;
            this.m_mccLabel.Location = new System.Drawing.Point(6, 115);
            this.m_mccLabel.Name = "m_mccLabel";
            this.m_mccLabel.Size = new System.Drawing.Size(106, 13);
            this.m_mccLabel.TabIndex = 8;
            this.m_mccLabel.Text = "&Mobile country code:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.m_label2);
            this.tabPage2.Controls.Add(this.m_mmscPort);
            this.tabPage2.Controls.Add(this.m_mmscProxy);
            this.tabPage2.Controls.Add(this.m_mmscProxyLabel);
            this.tabPage2.Controls.Add(this.m_mmsc);
            this.tabPage2.Controls.Add(this.m_mmscLabel);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(273, 166);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "MMS";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // m_label2
            // 
            this.m_label2.AutoSize = true;
            this.m_label2.Location = new System.Drawing.Point(177, 34);
            this.m_label2.Margin = new System.Windows.Forms.Padding(0);
            this.m_label2.Name = "m_label2";
            this.m_label2.Size = new System.Drawing.Size(10, 13);
            this.m_label2.TabIndex = 4;
            this.m_label2.Text = ":";
            // 
            // m_mmscPort
            // 
            this.m_mmscPort.Location = new System.Drawing.Point(190, 32);
            this.m_mmscPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.m_mmscPort.Name = "m_mmscPort";
            this.m_mmscPort.Size = new System.Drawing.Size(50, 20);
            this.m_mmscPort.TabIndex = 5;
            // 
            // m_mmscProxy
            // 
            this.m_mmscProxy.Location = new System.Drawing.Point(54, 32);
            this.m_mmscProxy.Name = "m_mmscProxy";
            this.m_mmscProxy.Size = new System.Drawing.Size(120, 20);
            this.m_mmscProxy.TabIndex = 3;
            // 
            // m_mmscProxyLabel
            // 
            this.m_mmscProxyLabel.AutoSize = true;
            this.m_mmscProxyLabel.Location = new System.Drawing.Point(6, 35);
            this.m_mmscProxyLabel.Name = "m_mmscProxyLabel";
            this.m_mmscProxyLabel.Size = new System.Drawing.Size(36, 13);
            this.m_mmscProxyLabel.TabIndex = 2;
            this.m_mmscProxyLabel.Text = "&Proxy:";
            // 
            // m_mmsc
            // 
            this.m_mmsc.Location = new System.Drawing.Point(54, 6);
            this.m_mmsc.Name = "m_mmsc";
            this.m_mmsc.Size = new System.Drawing.Size(120, 20);
            this.m_mmsc.TabIndex = 1;
            // 
            // m_mmscLabel
            // 
            this.m_mmscLabel.AutoSize = true;
            this.m_mmscLabel.Location = new System.Drawing.Point(6, 9);
            this.m_mmscLabel.Name = "m_mmscLabel";
            this.m_mmscLabel.Size = new System.Drawing.Size(42, 13);
            this.m_mmscLabel.TabIndex = 0;
            this.m_mmscLabel.Text = "&MMSC:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.m_label);
            this.tabPage3.Controls.Add(this.m_serverLabel);
            this.tabPage3.Controls.Add(this.m_port);
            this.tabPage3.Controls.Add(this.m_proxyLabel);
            this.tabPage3.Controls.Add(this.m_proxy);
            this.tabPage3.Controls.Add(this.m_server);
            this.tabPage3.Controls.Add(this.m_userLabel);
            this.tabPage3.Controls.Add(this.m_user);
            this.tabPage3.Controls.Add(this.m_password);
            this.tabPage3.Controls.Add(this.m_passwordLabel);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(273, 166);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Advanced";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // APNSettingsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(307, 256);
            this.Controls.Add(this.m_tabControl);
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.Name = "APNSettingsDialog";
            this.Text = "APN Profile";
            this.m_tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_port)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_mmscPort)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_profileNameLabel;
        private System.Windows.Forms.TextBox m_profileName;
        private System.Windows.Forms.TextBox m_apn;
        private System.Windows.Forms.Label m_apnLabel;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private EnhancedNumericUpDown m_port;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.TextBox m_proxy;
        private System.Windows.Forms.Label m_proxyLabel;
        private System.Windows.Forms.ComboBox m_authType;
        private System.Windows.Forms.ComboBox m_apnType;
        private System.Windows.Forms.Label m_authTypeLabel;
        private System.Windows.Forms.Label m_apnTypeLabel;
        private System.Windows.Forms.Label m_mncLabel;
        private System.Windows.Forms.TextBox m_mnc;
        private System.Windows.Forms.Label m_mccLabel;
        private System.Windows.Forms.TextBox m_mcc;
        private System.Windows.Forms.Label m_userLabel;
        private System.Windows.Forms.Label m_passwordLabel;
        private System.Windows.Forms.TextBox m_password;
        private System.Windows.Forms.TextBox m_user;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label m_serverLabel;
        private System.Windows.Forms.TextBox m_server;
        private System.Windows.Forms.TextBox m_mmsc;
        private System.Windows.Forms.Label m_mmscLabel;
        private System.Windows.Forms.Label m_label2;
        private EnhancedNumericUpDown m_mmscPort;
        private System.Windows.Forms.TextBox m_mmscProxy;
        private System.Windows.Forms.Label m_mmscProxyLabel;
        private System.Windows.Forms.TabPage tabPage3;
    }
}
