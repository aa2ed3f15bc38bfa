namespace Zalmevik.DirectControl.Util.UI
{
    partial class SmtpCredential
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmtpCredential));
            this.m_lblAuthPwd = new System.Windows.Forms.Label();
            this.m_txtAuthPwd = new System.Windows.Forms.TextBox();
            this.m_txtAuthName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_lblMessage = new System.Windows.Forms.Label();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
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
            this.m_txtAuthPwd.TextChanged += new System.EventHandler(this.ContentChangeHandler);
            // 
            // m_txtAuthName
            // 
            resources.ApplyResources(this.m_txtAuthName, "m_txtAuthName");
            this.m_txtAuthName.Name = "m_txtAuthName";
            this.m_txtAuthName.TextChanged += new System.EventHandler(this.ContentChangeHandler);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_lblMessage
            // 
            resources.ApplyResources(this.m_lblMessage, "m_lblMessage");
            this.m_lblMessage.Name = "m_lblMessage";
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // SmtpCredential
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_lblMessage);
            this.Controls.Add(this.m_lblAuthPwd);
            this.Controls.Add(this.m_txtAuthPwd);
            this.Controls.Add(this.m_txtAuthName);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SmtpCredential";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label m_lblAuthPwd;
        private System.Windows.Forms.TextBox m_txtAuthPwd;
        private System.Windows.Forms.TextBox m_txtAuthName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label m_lblMessage;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
    }
}
