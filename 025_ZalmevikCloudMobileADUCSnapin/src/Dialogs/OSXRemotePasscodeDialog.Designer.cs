namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    partial class OSXRemotePasscodeDialog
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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OSXRemotePasscodeDialog));
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_passcodeLabel = new System.Windows.Forms.Label();
            this.m_passcode = new System.Windows.Forms.TextBox();
            this.m_repasscodeLabel = new System.Windows.Forms.Label();
            this.m_rePasscode = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_passcodeLabel
            // 
            this.m_passcodeLabel.AutoEllipsis = true;
            resources.ApplyResources(this.m_passcodeLabel, "m_passcodeLabel");
            this.m_passcodeLabel.Name = "m_passcodeLabel";
            // 
            // m_passcode
            // 
            resources.ApplyResources(this.m_passcode, "m_passcode");
            this.m_passcode.Name = "m_passcode";
            // 
            // m_repasscodeLabel
            // 
            resources.ApplyResources(this.m_repasscodeLabel, "m_repasscodeLabel");
            this.m_repasscodeLabel.Name = "m_repasscodeLabel";
            // 
            // m_rePasscode
            // 
            resources.ApplyResources(this.m_rePasscode, "m_rePasscode");
            this.m_rePasscode.Name = "m_rePasscode";
            // 
            // OSXRemotePasscodeDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_rePasscode);
            this.Controls.Add(this.m_repasscodeLabel);
            this.Controls.Add(this.m_passcodeLabel);
            this.Controls.Add(this.m_passcode);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OSXRemotePasscodeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Label m_passcodeLabel;
        private System.Windows.Forms.TextBox m_passcode;
        private System.Windows.Forms.Label m_repasscodeLabel;
        private System.Windows.Forms.TextBox m_rePasscode;
    }
}
