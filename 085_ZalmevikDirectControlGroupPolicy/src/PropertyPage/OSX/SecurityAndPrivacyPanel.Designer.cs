namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    partial class SecurityAndPrivacyPanel
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.m_preventOverrideGatekeeper = new System.Windows.Forms.CheckBox();
            this.m_allowChangePassword = new System.Windows.Forms.CheckBox();
            this.m_requirePasswordWhenWakeUp = new System.Windows.Forms.CheckBox();
            this.m_allowSetLockMessage = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_preventOverrideGatekeeper
            // 
            this.m_preventOverrideGatekeeper.AutoSize = true;
            this.m_preventOverrideGatekeeper.Location = new System.Drawing.Point(0, 0);
            this.m_preventOverrideGatekeeper.Name = "m_preventOverrideGatekeeper";
            this.m_preventOverrideGatekeeper.Size = new System.Drawing.Size(259, 17);
            this.m_preventOverrideGatekeeper.TabIndex = 0;
            this.m_preventOverrideGatekeeper.Text = "&Do not allow user to override Gatekeeper settings";
            this.m_preventOverrideGatekeeper.UseVisualStyleBackColor = true;
            this.m_preventOverrideGatekeeper.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowChangePassword
            // 
            this.m_allowChangePassword.AutoSize = true;
            this.m_allowChangePassword.Location = new System.Drawing.Point(0, 23);
            this.m_allowChangePassword.Name = "m_allowChangePassword";
            this.m_allowChangePassword.Size = new System.Drawing.Size(173, 17);
            this.m_allowChangePassword.TabIndex = 1;
            this.m_allowChangePassword.Text = "Allow user to &change password";
            this.m_allowChangePassword.UseVisualStyleBackColor = true;
            this.m_allowChangePassword.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_requirePasswordWhenWakeUp
            // 
            this.m_requirePasswordWhenWakeUp.AutoSize = true;
            this.m_requirePasswordWhenWakeUp.Location = new System.Drawing.Point(0, 46);
            this.m_requirePasswordWhenWakeUp.Name = "m_requirePasswordWhenWakeUp";
            this.m_requirePasswordWhenWakeUp.Size = new System.Drawing.Size(273, 17);
            this.m_requirePasswordWhenWakeUp.TabIndex = 2;
            this.m_requirePasswordWhenWakeUp.Text = "&Require password after sleep or screen saver begins";
            this.m_requirePasswordWhenWakeUp.UseVisualStyleBackColor = true;
            this.m_requirePasswordWhenWakeUp.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowSetLockMessage
            // 
            this.m_allowSetLockMessage.AutoSize = true;
            this.m_allowSetLockMessage.Location = new System.Drawing.Point(0, 69);
            this.m_allowSetLockMessage.Name = "m_allowSetLockMessage";
            this.m_allowSetLockMessage.Size = new System.Drawing.Size(171, 17);
            this.m_allowSetLockMessage.TabIndex = 3;
            this.m_allowSetLockMessage.Text = "Allow user to set &lock message";
            this.m_allowSetLockMessage.UseVisualStyleBackColor = true;
            this.m_allowSetLockMessage.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // SecurityAndPrivacyPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.m_allowSetLockMessage);
            this.Controls.Add(this.m_requirePasswordWhenWakeUp);
            this.Controls.Add(this.m_allowChangePassword);
            this.Controls.Add(this.m_preventOverrideGatekeeper);
            this.Name = "SecurityAndPrivacyPanel";
            this.Size = new System.Drawing.Size(276, 89);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox m_preventOverrideGatekeeper;
        private System.Windows.Forms.CheckBox m_allowChangePassword;
        private System.Windows.Forms.CheckBox m_requirePasswordWhenWakeUp;
        private System.Windows.Forms.CheckBox m_allowSetLockMessage;
    }
}
