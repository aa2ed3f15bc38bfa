namespace Zalmevik.DirectAudit.Common.Dialogs
{
    partial class DatabaseAdvancedOptionsDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseAdvancedOptionsDialog));
            this.m_integrityCheckEnabled = new System.Windows.Forms.CheckBox();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_label1 = new System.Windows.Forms.Label();
            this.m_additionalConnectionParameters = new System.Windows.Forms.TextBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_integrityCheckEnabled
            // 
            resources.ApplyResources(this.m_integrityCheckEnabled, "m_integrityCheckEnabled");
            this.m_integrityCheckEnabled.Name = "m_integrityCheckEnabled";
            this.m_integrityCheckEnabled.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_label1
            // 
            resources.ApplyResources(this.m_label1, "m_label1");
            this.m_label1.Name = "m_label1";
            // 
            // m_additionalConnectionParameters
            // 
            resources.ApplyResources(this.m_additionalConnectionParameters, "m_additionalConnectionParameters");
            this.m_additionalConnectionParameters.Name = "m_additionalConnectionParameters";
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // DatabaseAdvancedOptionsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_additionalConnectionParameters);
            this.Controls.Add(this.m_label1);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_integrityCheckEnabled);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatabaseAdvancedOptionsDialog";
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DatabaseAdvancedOptionsDialog_HelpRequested);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox m_integrityCheckEnabled;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.TextBox m_additionalConnectionParameters;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Label m_label1;
    }
}
