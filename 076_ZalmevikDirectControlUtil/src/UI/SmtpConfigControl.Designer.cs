namespace Zalmevik.DirectControl.Util.UI
{
    partial class SmtpConfigControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmtpConfigControl));
            this.m_grpCredential = new System.Windows.Forms.GroupBox();
            this.m_chkIsSsl = new System.Windows.Forms.CheckBox();
            this.m_lblAuthPwd = new System.Windows.Forms.Label();
            this.m_txtAuthPwd = new System.Windows.Forms.TextBox();
            this.m_txtAuthName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_chkIsAuth = new System.Windows.Forms.CheckBox();
            this.m_txtSmtpPort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_txtSmtpServer = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.line1 = new System.Windows.Forms.Label();
            this.line2 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.m_txtRecipientName = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.m_txtRecipientEmail = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.m_txtSenderName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_txtSenderEmail = new System.Windows.Forms.TextBox();
            this.m_grpCredential.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_grpCredential
            // 
            resources.ApplyResources(this.m_grpCredential, "m_grpCredential");
            this.m_grpCredential.Controls.Add(this.m_chkIsSsl);
            this.m_grpCredential.Controls.Add(this.m_lblAuthPwd);
            this.m_grpCredential.Controls.Add(this.m_txtAuthPwd);
            this.m_grpCredential.Controls.Add(this.m_txtAuthName);
            this.m_grpCredential.Controls.Add(this.label3);
            this.m_grpCredential.Name = "m_grpCredential";
            this.m_grpCredential.TabStop = false;
            // 
            // m_chkIsSsl
            // 
            resources.ApplyResources(this.m_chkIsSsl, "m_chkIsSsl");
            this.m_chkIsSsl.Name = "m_chkIsSsl";
            this.m_chkIsSsl.UseVisualStyleBackColor = true;
            this.m_chkIsSsl.CheckedChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // m_lblAuthPwd
            // 
            resources.ApplyResources(this.m_lblAuthPwd, "m_lblAuthPwd");
            this.m_lblAuthPwd.Name = "m_lblAuthPwd";
            // 
            // m_txtAuthPwd
            // 
            resources.ApplyResources(this.m_txtAuthPwd, "m_txtAuthPwd");
            this.m_txtAuthPwd.Name = "m_txtAuthPwd";
            this.m_txtAuthPwd.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // m_txtAuthName
            // 
            resources.ApplyResources(this.m_txtAuthName, "m_txtAuthName");
            this.m_txtAuthName.Name = "m_txtAuthName";
            this.m_txtAuthName.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_chkIsAuth
            // 
            resources.ApplyResources(this.m_chkIsAuth, "m_chkIsAuth");
            this.m_chkIsAuth.Name = "m_chkIsAuth";
            this.m_chkIsAuth.UseVisualStyleBackColor = true;
            this.m_chkIsAuth.CheckedChanged += new System.EventHandler(this.m_chkIsAuth_CheckedChanged);
            // 
            // m_txtSmtpPort
            // 
            resources.ApplyResources(this.m_txtSmtpPort, "m_txtSmtpPort");
            this.m_txtSmtpPort.Name = "m_txtSmtpPort";
            this.m_txtSmtpPort.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_txtSmtpServer
            // 
            resources.ApplyResources(this.m_txtSmtpServer, "m_txtSmtpServer");
            this.m_txtSmtpServer.Name = "m_txtSmtpServer";
            this.m_txtSmtpServer.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // line1
            // 
            resources.ApplyResources(this.line1, "line1");
            this.line1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.line1.Name = "line1";
            // 
            // line2
            // 
            resources.ApplyResources(this.line2, "line2");
            this.line2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.line2.Name = "line2";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // m_txtRecipientName
            // 
            resources.ApplyResources(this.m_txtRecipientName, "m_txtRecipientName");
            this.m_txtRecipientName.Name = "m_txtRecipientName";
            this.m_txtRecipientName.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // m_txtRecipientEmail
            // 
            resources.ApplyResources(this.m_txtRecipientEmail, "m_txtRecipientEmail");
            this.m_txtRecipientEmail.Name = "m_txtRecipientEmail";
            this.m_txtRecipientEmail.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // m_txtSenderName
            // 
            resources.ApplyResources(this.m_txtSenderName, "m_txtSenderName");
            this.m_txtSenderName.Name = "m_txtSenderName";
            this.m_txtSenderName.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_txtSenderEmail
            // 
            resources.ApplyResources(this.m_txtSenderEmail, "m_txtSenderEmail");
            this.m_txtSenderEmail.Name = "m_txtSenderEmail";
            this.m_txtSenderEmail.TextChanged += new System.EventHandler(this.ContentChangedHandler);
            // 
            // SmtpConfigControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_txtSenderEmail);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_txtSenderName);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_txtRecipientEmail);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.m_txtRecipientName);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.line2);
            this.Controls.Add(this.line1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_grpCredential);
            this.Controls.Add(this.m_chkIsAuth);
            this.Controls.Add(this.m_txtSmtpPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_txtSmtpServer);
            this.Controls.Add(this.label1);
            this.Name = "SmtpConfigControl";
            this.m_grpCredential.ResumeLayout(false);
            this.m_grpCredential.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox m_grpCredential;
        private System.Windows.Forms.CheckBox m_chkIsSsl;
        private System.Windows.Forms.TextBox m_txtAuthPwd;
        private System.Windows.Forms.Label m_lblAuthPwd;
        private System.Windows.Forms.TextBox m_txtAuthName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox m_chkIsAuth;
        private System.Windows.Forms.TextBox m_txtSmtpPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_txtSmtpServer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label line1;
        private System.Windows.Forms.Label line2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox m_txtRecipientName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox m_txtRecipientEmail;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox m_txtSenderName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox m_txtSenderEmail;
    }
}
