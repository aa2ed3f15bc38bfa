using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class EmailImapPopKnoxProfileDialog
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailImapPopKnoxProfileDialog));
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.m_outLoginLabel = new System.Windows.Forms.Label();
            this.m_outLogin = new System.Windows.Forms.TextBox();
            this.m_outSsl = new System.Windows.Forms.CheckBox();
            this.m_outTls = new System.Windows.Forms.CheckBox();
            this.m_outSslAllCerts = new System.Windows.Forms.CheckBox();
            this.m_outPort = new EnhancedNumericUpDown();
            this.m_outAddress = new System.Windows.Forms.TextBox();
            this.m_outServerLabel = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.m_inLoginLabel = new System.Windows.Forms.Label();
            this.m_inLogin = new System.Windows.Forms.TextBox();
            this.m_inSsl = new System.Windows.Forms.CheckBox();
            this.m_inTls = new System.Windows.Forms.CheckBox();
            this.m_inSslAllCerts = new System.Windows.Forms.CheckBox();
            this.m_inPort = new EnhancedNumericUpDown();
            this.m_inAddress = new System.Windows.Forms.TextBox();
            this.m_inServerLabel = new System.Windows.Forms.Label();
            this.m_inProtocol = new System.Windows.Forms.ComboBox();
            this.m_inProtocolLabel = new System.Windows.Forms.Label();
            this.m_generalPage = new System.Windows.Forms.TabPage();
            this.m_signature = new System.Windows.Forms.RichTextBox();
            this.m_upn = new System.Windows.Forms.CheckBox();
            this.m_sender = new System.Windows.Forms.TextBox();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_senderLabel = new System.Windows.Forms.Label();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_notify = new System.Windows.Forms.CheckBox();
            this.m_default = new System.Windows.Forms.CheckBox();
            this.m_addSignature = new System.Windows.Forms.CheckBox();
            this.m_notificationPanel = new System.Windows.Forms.Panel();
            this.m_notificationLabel = new System.Windows.Forms.Label();
            this.m_vibrateAlways = new System.Windows.Forms.RadioButton();
            this.m_virbrateWhenSilent = new System.Windows.Forms.RadioButton();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_outPort)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_inPort)).BeginInit();
            this.m_generalPage.SuspendLayout();
            this.m_notificationPanel.SuspendLayout();
            this.m_tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.m_outLoginLabel);
            this.tabPage3.Controls.Add(this.m_outLogin);
            this.tabPage3.Controls.Add(this.m_outSsl);
            this.tabPage3.Controls.Add(this.m_outTls);
            this.tabPage3.Controls.Add(this.m_outSslAllCerts);
            this.tabPage3.Controls.Add(this.m_outPort);
            this.tabPage3.Controls.Add(this.m_outAddress);
            this.tabPage3.Controls.Add(this.m_outServerLabel);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // m_outLoginLabel
            // 
            resources.ApplyResources(this.m_outLoginLabel, "m_outLoginLabel");
            this.m_outLoginLabel.Name = "m_outLoginLabel";
            // 
            // m_outLogin
            // 
            resources.ApplyResources(this.m_outLogin, "m_outLogin");
            this.m_outLogin.Name = "m_outLogin";
            // 
            // m_outSsl
            // 
            resources.ApplyResources(this.m_outSsl, "m_outSsl");
            this.m_outSsl.Name = "m_outSsl";
            this.m_outSsl.UseVisualStyleBackColor = true;
            this.m_outSsl.CheckedChanged += new System.EventHandler(this.OutgoingSslCheckedChanged);
            // 
            // m_outTls
            // 
            resources.ApplyResources(this.m_outTls, "m_outTls");
            this.m_outTls.Name = "m_outTls";
            this.m_outTls.UseVisualStyleBackColor = true;
            this.m_outTls.CheckedChanged += new System.EventHandler(this.OutgoingSslCheckedChanged);
            // 
            // m_outSslAllCerts
            // 
            resources.ApplyResources(this.m_outSslAllCerts, "m_outSslAllCerts");
            this.m_outSslAllCerts.Name = "m_outSslAllCerts";
            this.m_outSslAllCerts.UseVisualStyleBackColor = true;
            // 
            // m_outPort
            // 
            resources.ApplyResources(this.m_outPort, "m_outPort");
            this.m_outPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.m_outPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_outPort.Name = "m_outPort";
            // 
            // m_outAddress
            // 
            resources.ApplyResources(this.m_outAddress, "m_outAddress");
            this.m_outAddress.Name = "m_outAddress";
            // 
            // m_outServerLabel
            // 
            resources.ApplyResources(this.m_outServerLabel, "m_outServerLabel");
            this.m_outServerLabel.Name = "m_outServerLabel";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.m_inLoginLabel);
            this.tabPage2.Controls.Add(this.m_inLogin);
            this.tabPage2.Controls.Add(this.m_inSsl);
            this.tabPage2.Controls.Add(this.m_inTls);
            this.tabPage2.Controls.Add(this.m_inSslAllCerts);
            this.tabPage2.Controls.Add(this.m_inPort);
            this.tabPage2.Controls.Add(this.m_inAddress);
            this.tabPage2.Controls.Add(this.m_inServerLabel);
            this.tabPage2.Controls.Add(this.m_inProtocol);
            this.tabPage2.Controls.Add(this.m_inProtocolLabel);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // m_inLoginLabel
            // 
            resources.ApplyResources(this.m_inLoginLabel, "m_inLoginLabel");
            this.m_inLoginLabel.Name = "m_inLoginLabel";
            // 
            // m_inLogin
            // 
            resources.ApplyResources(this.m_inLogin, "m_inLogin");
            this.m_inLogin.Name = "m_inLogin";
            // 
            // m_inSsl
            // 
            resources.ApplyResources(this.m_inSsl, "m_inSsl");
            this.m_inSsl.Name = "m_inSsl";
            this.m_inSsl.UseVisualStyleBackColor = true;
            this.m_inSsl.CheckedChanged += new System.EventHandler(this.IncomingSslCheckedChanged);
            // 
            // m_inTls
            // 
            resources.ApplyResources(this.m_inTls, "m_inTls");
            this.m_inTls.Name = "m_inTls";
            this.m_inTls.UseVisualStyleBackColor = true;
            this.m_inTls.CheckedChanged += new System.EventHandler(this.IncomingSslCheckedChanged);
            // 
            // m_inSslAllCerts
            // 
            resources.ApplyResources(this.m_inSslAllCerts, "m_inSslAllCerts");
            this.m_inSslAllCerts.Name = "m_inSslAllCerts";
            this.m_inSslAllCerts.UseVisualStyleBackColor = true;
            // 
            // m_inPort
            // 
            resources.ApplyResources(this.m_inPort, "m_inPort");
            this.m_inPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.m_inPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_inPort.Name = "m_inPort";
            // 
            // m_inAddress
            // 
            resources.ApplyResources(this.m_inAddress, "m_inAddress");
            this.m_inAddress.Name = "m_inAddress";
            // 
            // m_inServerLabel
            // 
            resources.ApplyResources(this.m_inServerLabel, "m_inServerLabel");
            this.m_inServerLabel.Name = "m_inServerLabel";
            // 
            // m_inProtocol
            // 
            this.m_inProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_inProtocol.FormattingEnabled = true;
            this.m_inProtocol.Items.AddRange(new object[] {
            resources.GetString("m_inProtocol.Items"),
            resources.GetString("m_inProtocol.Items1")});
            resources.ApplyResources(this.m_inProtocol, "m_inProtocol");
            this.m_inProtocol.Name = "m_inProtocol";
            // 
            // m_inProtocolLabel
            // 
            resources.ApplyResources(this.m_inProtocolLabel, "m_inProtocolLabel");
            this.m_inProtocolLabel.Name = "m_inProtocolLabel";
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.m_signature);
            this.m_generalPage.Controls.Add(this.m_upn);
            this.m_generalPage.Controls.Add(this.m_sender);
            this.m_generalPage.Controls.Add(this.m_name);
            this.m_generalPage.Controls.Add(this.m_senderLabel);
            this.m_generalPage.Controls.Add(this.m_nameLabel);
            this.m_generalPage.Controls.Add(this.m_notify);
            this.m_generalPage.Controls.Add(this.m_default);
            this.m_generalPage.Controls.Add(this.m_addSignature);
            this.m_generalPage.Controls.Add(this.m_notificationPanel);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Name = "m_generalPage";
            this.m_generalPage.UseVisualStyleBackColor = true;
            // 
            // m_signature
            // 
            resources.ApplyResources(this.m_signature, "m_signature");
            this.m_signature.Name = "m_signature";
            // 
            // m_upn
            // 
            resources.ApplyResources(this.m_upn, "m_upn");
            this.m_upn.Name = "m_upn";
            this.m_upn.UseVisualStyleBackColor = true;
            // 
            // m_sender
            // 
            resources.ApplyResources(this.m_sender, "m_sender");
            this.m_sender.Name = "m_sender";
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // m_senderLabel
            // 
            resources.ApplyResources(this.m_senderLabel, "m_senderLabel");
            this.m_senderLabel.Name = "m_senderLabel";
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // m_notify
            // 
            resources.ApplyResources(this.m_notify, "m_notify");
            this.m_notify.Name = "m_notify";
            this.m_notify.UseVisualStyleBackColor = true;
            this.m_notify.CheckedChanged += new System.EventHandler(this.m_notify_CheckedChanged);
            // 
            // m_default
            // 
            resources.ApplyResources(this.m_default, "m_default");
            this.m_default.Name = "m_default";
            this.m_default.UseVisualStyleBackColor = true;
            // 
            // m_addSignature
            // 
            resources.ApplyResources(this.m_addSignature, "m_addSignature");
            this.m_addSignature.Name = "m_addSignature";
            this.m_addSignature.UseVisualStyleBackColor = true;
            this.m_addSignature.CheckedChanged += new System.EventHandler(this.SignatureCheckedChanged);
            // 
            // m_notificationPanel
            // 
            this.m_notificationPanel.Controls.Add(this.m_notificationLabel);
            this.m_notificationPanel.Controls.Add(this.m_vibrateAlways);
            this.m_notificationPanel.Controls.Add(this.m_virbrateWhenSilent);
            resources.ApplyResources(this.m_notificationPanel, "m_notificationPanel");
            this.m_notificationPanel.Name = "m_notificationPanel";
            // 
            // m_notificationLabel
            // 
            resources.ApplyResources(this.m_notificationLabel, "m_notificationLabel");
            this.m_notificationLabel.Name = "m_notificationLabel";
            // 
            // m_vibrateAlways
            // 
            resources.ApplyResources(this.m_vibrateAlways, "m_vibrateAlways");
            this.m_vibrateAlways.Name = "m_vibrateAlways";
            this.m_vibrateAlways.TabStop = true;
            this.m_vibrateAlways.UseVisualStyleBackColor = true;
            // 
            // m_virbrateWhenSilent
            // 
            resources.ApplyResources(this.m_virbrateWhenSilent, "m_virbrateWhenSilent");
            this.m_virbrateWhenSilent.Name = "m_virbrateWhenSilent";
            this.m_virbrateWhenSilent.TabStop = true;
            this.m_virbrateWhenSilent.UseVisualStyleBackColor = true;
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_generalPage);
            this.m_tabControl.Controls.Add(this.tabPage2);
            this.m_tabControl.Controls.Add(this.tabPage3);
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // EmailImapPopKnoxProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Name = "EmailImapPopKnoxProfileDialog";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_outPort)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_inPort)).EndInit();
            this.m_generalPage.ResumeLayout(false);
            this.m_generalPage.PerformLayout();
            this.m_notificationPanel.ResumeLayout(false);
            this.m_notificationPanel.PerformLayout();
            this.m_tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TextBox m_outAddress;
        private System.Windows.Forms.Label m_outServerLabel;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox m_inAddress;
        private System.Windows.Forms.Label m_inServerLabel;
        private System.Windows.Forms.ComboBox m_inProtocol;
        private System.Windows.Forms.Label m_inProtocolLabel;
        private System.Windows.Forms.TabPage m_generalPage;
        private System.Windows.Forms.CheckBox m_notify;
        private System.Windows.Forms.CheckBox m_default;
        private System.Windows.Forms.CheckBox m_addSignature;
        private System.Windows.Forms.Panel m_notificationPanel;
        private System.Windows.Forms.Label m_notificationLabel;
        private System.Windows.Forms.RadioButton m_vibrateAlways;
        private System.Windows.Forms.RadioButton m_virbrateWhenSilent;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.CheckBox m_outSsl;
        private System.Windows.Forms.CheckBox m_outTls;
        private System.Windows.Forms.CheckBox m_outSslAllCerts;
        private System.Windows.Forms.CheckBox m_inSsl;
        private System.Windows.Forms.CheckBox m_inTls;
        private System.Windows.Forms.CheckBox m_inSslAllCerts;
        private System.Windows.Forms.Label m_outLoginLabel;
        private System.Windows.Forms.TextBox m_outLogin;
        private System.Windows.Forms.Label m_inLoginLabel;
        private System.Windows.Forms.TextBox m_inLogin;
        private System.Windows.Forms.CheckBox m_upn;
        private System.Windows.Forms.TextBox m_sender;
        private System.Windows.Forms.TextBox m_name;
        private System.Windows.Forms.Label m_senderLabel;
        private System.Windows.Forms.Label m_nameLabel;
        private System.Windows.Forms.RichTextBox m_signature;
        private EnhancedNumericUpDown m_outPort;
        private EnhancedNumericUpDown m_inPort;
    }
}
