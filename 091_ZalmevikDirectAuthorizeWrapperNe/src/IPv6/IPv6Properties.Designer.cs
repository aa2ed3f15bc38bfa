namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    partial class IPv6Properties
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
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_gbSpecifiedDns = new System.Windows.Forms.GroupBox();
            this.m_tbAlternateDns = new System.Windows.Forms.TextBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_tbPreferredDns = new System.Windows.Forms.TextBox();
            this.m_lbAlternateDns = new System.Windows.Forms.Label();
            this.m_lbPreferredDns = new System.Windows.Forms.Label();
            this.m_rbtSpecifiedDns = new System.Windows.Forms.RadioButton();
            this.m_rbtAutoDns = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_gbSpecifiedIp = new System.Windows.Forms.GroupBox();
            this.m_tbDefaultGateway = new System.Windows.Forms.TextBox();
            this.m_tbPrefixLength = new System.Windows.Forms.TextBox();
            this.m_tbIpAddress = new System.Windows.Forms.TextBox();
            this.m_lbDefaultGateway = new System.Windows.Forms.Label();
            this.m_lbPrefixLength = new System.Windows.Forms.Label();
            this.m_lbIpAddress = new System.Windows.Forms.Label();
            this.m_rbtSpecifiedIp = new System.Windows.Forms.RadioButton();
            this.m_rbtAutoIP = new System.Windows.Forms.RadioButton();
            this.m_btAdvanced = new System.Windows.Forms.Button();
            this.m_lbDescription = new System.Windows.Forms.Label();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_btOK = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.m_gbSpecifiedDns.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.panel1.SuspendLayout();
            this.m_gbSpecifiedIp.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(515, 369);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.panel2);
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Controls.Add(this.m_btAdvanced);
            this.tabPage1.Controls.Add(this.m_lbDescription);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(507, 343);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.m_gbSpecifiedDns);
            this.panel2.Controls.Add(this.m_rbtAutoDns);
            this.panel2.Location = new System.Drawing.Point(15, 190);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(486, 116);
            this.panel2.TabIndex = 17;
            // 
            // m_gbSpecifiedDns
            // 
            this.m_gbSpecifiedDns.Controls.Add(this.m_tbAlternateDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_tbPreferredDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_lbAlternateDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_lbPreferredDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_rbtSpecifiedDns);
            this.m_gbSpecifiedDns.Location = new System.Drawing.Point(3, 36);
            this.m_gbSpecifiedDns.Name = "m_gbSpecifiedDns";
            this.m_gbSpecifiedDns.Size = new System.Drawing.Size(474, 76);
            this.m_gbSpecifiedDns.TabIndex = 12;
            this.m_gbSpecifiedDns.TabStop = false;
            this.m_gbSpecifiedDns.Text = "                                                                      ";
            // 
            // m_tbAlternateDns
            // 
            this.m_tbAlternateDns.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "AlternateDns", true));
            this.m_tbAlternateDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbAlternateDns.Location = new System.Drawing.Point(125, 45);
            this.m_tbAlternateDns.Name = "m_tbAlternateDns";
            this.m_tbAlternateDns.Size = new System.Drawing.Size(337, 20);
            this.m_tbAlternateDns.TabIndex = 14;
            // 
            // m_tbPreferredDns
            // 
            this.m_tbPreferredDns.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "PreferredDns", true));
            this.m_tbPreferredDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbPreferredDns.Location = new System.Drawing.Point(125, 21);
            this.m_tbPreferredDns.Name = "m_tbPreferredDns";
            this.m_tbPreferredDns.Size = new System.Drawing.Size(337, 20);
            this.m_tbPreferredDns.TabIndex = 12;
            // 
            // m_lbAlternateDns
            // 
            this.m_lbAlternateDns.AutoSize = true;
            this.m_lbAlternateDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbAlternateDns.Location = new System.Drawing.Point(8, 48);
            this.m_lbAlternateDns.Name = "m_lbAlternateDns";
            this.m_lbAlternateDns.Size = new System.Drawing.Size(110, 13);
            this.m_lbAlternateDns.TabIndex = 13;
            this.m_lbAlternateDns.Text = "&Alternate DNS server:";
            // 
            // m_lbPreferredDns
            // 
            this.m_lbPreferredDns.AutoSize = true;
            this.m_lbPreferredDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbPreferredDns.Location = new System.Drawing.Point(8, 24);
            this.m_lbPreferredDns.Name = "m_lbPreferredDns";
            this.m_lbPreferredDns.Size = new System.Drawing.Size(111, 13);
            this.m_lbPreferredDns.TabIndex = 11;
            this.m_lbPreferredDns.Text = "&Preferred DNS server:";
            // 
            // m_rbtSpecifiedDns
            // 
            this.m_rbtSpecifiedDns.AutoSize = true;
            this.m_rbtSpecifiedDns.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtSpecifiedDns.Location = new System.Drawing.Point(8, -2);
            this.m_rbtSpecifiedDns.Name = "m_rbtSpecifiedDns";
            this.m_rbtSpecifiedDns.Size = new System.Drawing.Size(218, 17);
            this.m_rbtSpecifiedDns.TabIndex = 10;
            this.m_rbtSpecifiedDns.TabStop = true;
            this.m_rbtSpecifiedDns.Text = "Us&e the following DNS server addresses:";
            this.m_rbtSpecifiedDns.UseVisualStyleBackColor = true;
            // 
            // m_rbtAutoDns
            // 
            this.m_rbtAutoDns.AutoSize = true;
            this.m_rbtAutoDns.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsDnsAutomaticObtained", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtAutoDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsEnableDnsAutomatic", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtAutoDns.Location = new System.Drawing.Point(11, 10);
            this.m_rbtAutoDns.Name = "m_rbtAutoDns";
            this.m_rbtAutoDns.Size = new System.Drawing.Size(218, 17);
            this.m_rbtAutoDns.TabIndex = 9;
            this.m_rbtAutoDns.TabStop = true;
            this.m_rbtAutoDns.Text = "O&btain DNS server address automatically";
            this.m_rbtAutoDns.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_gbSpecifiedIp);
            this.panel1.Controls.Add(this.m_rbtAutoIP);
            this.panel1.Location = new System.Drawing.Point(15, 50);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(486, 136);
            this.panel1.TabIndex = 16;
            // 
            // m_gbSpecifiedIp
            // 
            this.m_gbSpecifiedIp.Controls.Add(this.m_tbDefaultGateway);
            this.m_gbSpecifiedIp.Controls.Add(this.m_tbPrefixLength);
            this.m_gbSpecifiedIp.Controls.Add(this.m_tbIpAddress);
            this.m_gbSpecifiedIp.Controls.Add(this.m_lbDefaultGateway);
            this.m_gbSpecifiedIp.Controls.Add(this.m_lbPrefixLength);
            this.m_gbSpecifiedIp.Controls.Add(this.m_lbIpAddress);
            this.m_gbSpecifiedIp.Controls.Add(this.m_rbtSpecifiedIp);
            this.m_gbSpecifiedIp.Location = new System.Drawing.Point(3, 29);
            this.m_gbSpecifiedIp.Name = "m_gbSpecifiedIp";
            this.m_gbSpecifiedIp.Size = new System.Drawing.Size(474, 102);
            this.m_gbSpecifiedIp.TabIndex = 11;
            this.m_gbSpecifiedIp.TabStop = false;
            this.m_gbSpecifiedIp.Text = "                                                       ";
            // 
            // m_tbDefaultGateway
            // 
            this.m_tbDefaultGateway.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Gateway", true));
            this.m_tbDefaultGateway.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbDefaultGateway.Location = new System.Drawing.Point(125, 69);
            this.m_tbDefaultGateway.Name = "m_tbDefaultGateway";
            this.m_tbDefaultGateway.Size = new System.Drawing.Size(337, 20);
            this.m_tbDefaultGateway.TabIndex = 8;
            // 
            // m_tbPrefixLength
            // 
            this.m_tbPrefixLength.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "SubnetMask", true));
            this.m_tbPrefixLength.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbPrefixLength.Location = new System.Drawing.Point(125, 45);
            this.m_tbPrefixLength.Name = "m_tbPrefixLength";
            this.m_tbPrefixLength.Size = new System.Drawing.Size(37, 20);
            this.m_tbPrefixLength.TabIndex = 6;
            // 
            // m_tbIpAddress
            // 
            this.m_tbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "IpAddress", true));
            this.m_tbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbIpAddress.Location = new System.Drawing.Point(125, 21);
            this.m_tbIpAddress.Name = "m_tbIpAddress";
            this.m_tbIpAddress.Size = new System.Drawing.Size(337, 20);
            this.m_tbIpAddress.TabIndex = 4;
            // 
            // m_lbDefaultGateway
            // 
            this.m_lbDefaultGateway.AutoSize = true;
            this.m_lbDefaultGateway.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbDefaultGateway.Location = new System.Drawing.Point(8, 72);
            this.m_lbDefaultGateway.Name = "m_lbDefaultGateway";
            this.m_lbDefaultGateway.Size = new System.Drawing.Size(87, 13);
            this.m_lbDefaultGateway.TabIndex = 7;
            this.m_lbDefaultGateway.Text = "&Default gateway:";
            // 
            // m_lbPrefixLength
            // 
            this.m_lbPrefixLength.AutoSize = true;
            this.m_lbPrefixLength.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbPrefixLength.Location = new System.Drawing.Point(8, 48);
            this.m_lbPrefixLength.Name = "m_lbPrefixLength";
            this.m_lbPrefixLength.Size = new System.Drawing.Size(104, 13);
            this.m_lbPrefixLength.TabIndex = 5;
            this.m_lbPrefixLength.Text = "S&ubnet prefix length:";
            // 
            // m_lbIpAddress
            // 
            this.m_lbIpAddress.AutoSize = true;
            this.m_lbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbIpAddress.Location = new System.Drawing.Point(8, 24);
            this.m_lbIpAddress.Name = "m_lbIpAddress";
            this.m_lbIpAddress.Size = new System.Drawing.Size(72, 13);
            this.m_lbIpAddress.TabIndex = 3;
            this.m_lbIpAddress.Text = "&IPv6 address:";
            // 
            // m_rbtSpecifiedIp
            // 
            this.m_rbtSpecifiedIp.AutoSize = true;
            this.m_rbtSpecifiedIp.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtSpecifiedIp.Location = new System.Drawing.Point(8, -2);
            this.m_rbtSpecifiedIp.Name = "m_rbtSpecifiedIp";
            this.m_rbtSpecifiedIp.Size = new System.Drawing.Size(174, 17);
            this.m_rbtSpecifiedIp.TabIndex = 2;
            this.m_rbtSpecifiedIp.TabStop = true;
            this.m_rbtSpecifiedIp.Text = "U&se the following IPv6 address:";
            this.m_rbtSpecifiedIp.UseVisualStyleBackColor = true;
            // 
            // m_rbtAutoIP
            // 
            this.m_rbtAutoIP.AutoSize = true;
            this.m_rbtAutoIP.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsIpAutomaticObtained", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtAutoIP.Location = new System.Drawing.Point(11, 3);
            this.m_rbtAutoIP.Name = "m_rbtAutoIP";
            this.m_rbtAutoIP.Size = new System.Drawing.Size(200, 17);
            this.m_rbtAutoIP.TabIndex = 1;
            this.m_rbtAutoIP.TabStop = true;
            this.m_rbtAutoIP.Text = "&Obtain an IPv6 address automatically";
            this.m_rbtAutoIP.UseVisualStyleBackColor = true;
            // 
            // m_btAdvanced
            // 
            this.m_btAdvanced.Location = new System.Drawing.Point(417, 312);
            this.m_btAdvanced.Name = "m_btAdvanced";
            this.m_btAdvanced.Size = new System.Drawing.Size(75, 23);
            this.m_btAdvanced.TabIndex = 15;
            this.m_btAdvanced.Text = "Ad&vanced...";
            this.m_btAdvanced.UseVisualStyleBackColor = true;
            this.m_btAdvanced.Click += new System.EventHandler(this.m_btAdvanced_Click);
            // 
            // m_lbDescription
            // 
            this.m_lbDescription.Location = new System.Drawing.Point(12, 12);
            this.m_lbDescription.Name = "m_lbDescription";
            this.m_lbDescription.Size = new System.Drawing.Size(461, 35);
            this.m_lbDescription.TabIndex = 0;
            this.m_lbDescription.Text = "You can get IPv6 settings assigned automatically if your network supports this ca" +
    "pability. Otherwise, you need to ask your network administrator for the appropri" +
    "ate IPv6 settings.";
            // 
            // m_btCancel
            // 
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Location = new System.Drawing.Point(452, 387);
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btCancel.TabIndex = 17;
            this.m_btCancel.Text = "Cancel";
            this.m_btCancel.UseVisualStyleBackColor = true;
            this.m_btCancel.Click += new System.EventHandler(this.m_btCancel_Click);
            // 
            // m_btOK
            // 
            this.m_btOK.Location = new System.Drawing.Point(371, 387);
            this.m_btOK.Name = "m_btOK";
            this.m_btOK.Size = new System.Drawing.Size(75, 23);
            this.m_btOK.TabIndex = 16;
            this.m_btOK.Text = "OK";
            this.m_btOK.UseVisualStyleBackColor = true;
            this.m_btOK.Click += new System.EventHandler(this.m_btOK_Click);
            // 
            // IPv6Properties
            // 
            this.AcceptButton = this.m_btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.ClientSize = new System.Drawing.Size(539, 422);
            this.Controls.Add(this.m_btOK);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPv6Properties";
            this.Text = "Internet Protocol Version 6 (TCP/IPv6) Properties";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.m_gbSpecifiedDns.ResumeLayout(false);
            this.m_gbSpecifiedDns.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.m_gbSpecifiedIp.ResumeLayout(false);
            this.m_gbSpecifiedIp.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label m_lbDescription;
        private System.Windows.Forms.Button m_btCancel;
        private System.Windows.Forms.Button m_btOK;
        private System.Windows.Forms.Button m_btAdvanced;
        private System.Windows.Forms.GroupBox m_gbSpecifiedDns;
        private System.Windows.Forms.TextBox m_tbAlternateDns;
        private System.Windows.Forms.TextBox m_tbPreferredDns;
        private System.Windows.Forms.Label m_lbAlternateDns;
        private System.Windows.Forms.Label m_lbPreferredDns;
        private System.Windows.Forms.RadioButton m_rbtSpecifiedDns;
        private System.Windows.Forms.RadioButton m_rbtAutoDns;
        private System.Windows.Forms.GroupBox m_gbSpecifiedIp;
        private System.Windows.Forms.TextBox m_tbDefaultGateway;
        private System.Windows.Forms.TextBox m_tbPrefixLength;
        private System.Windows.Forms.TextBox m_tbIpAddress;
        private System.Windows.Forms.Label m_lbDefaultGateway;
        private System.Windows.Forms.Label m_lbPrefixLength;
        private System.Windows.Forms.Label m_lbIpAddress;
        private System.Windows.Forms.RadioButton m_rbtSpecifiedIp;
        private System.Windows.Forms.RadioButton m_rbtAutoIP;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.BindingSource m_bindingSource;
    }
}
