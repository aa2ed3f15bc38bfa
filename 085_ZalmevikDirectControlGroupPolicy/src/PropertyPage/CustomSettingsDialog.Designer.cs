namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class CustomSettingsDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomSettingsDialog));
            this.m_preferenceDomainLabel = new System.Windows.Forms.Label();
            this.m_preferenceDomainTextBox = new System.Windows.Forms.TextBox();
            this.m_preferenceDomainDesc = new System.Windows.Forms.Label();
            this.m_plistLabel = new System.Windows.Forms.Label();
            this.m_uploadPlistButton = new System.Windows.Forms.Button();
            this.m_downloadPlistButton = new System.Windows.Forms.Button();
            this.m_plistContentTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_preferenceDomainLabel
            // 
            resources.ApplyResources(this.m_preferenceDomainLabel, "m_preferenceDomainLabel");
            this.m_preferenceDomainLabel.Name = "m_preferenceDomainLabel";
            // 
            // m_uploadPlistButton
            // 
            resources.ApplyResources(this.m_uploadPlistButton, "m_uploadPlistButton");
            this.m_uploadPlistButton.Name = "m_uploadPlistButton";
            this.m_uploadPlistButton.UseVisualStyleBackColor = true;
            this.m_uploadPlistButton.Click += new System.EventHandler(this.OnUploadClick);
            // 
            // m_downloadPlistButton
            // 
            resources.ApplyResources(this.m_downloadPlistButton, "m_downloadPlistButton");
            this.m_downloadPlistButton.Name = "m_downloadPlistButton";
            this.m_downloadPlistButton.UseVisualStyleBackColor = true;
            this.m_downloadPlistButton.Click += new System.EventHandler(this.OnDownloadClick);
            // 
            // m_preferenceDomainTextBox
            // 
            resources.ApplyResources(this.m_preferenceDomainTextBox, "m_preferenceDomainTextBox");
            this.m_preferenceDomainTextBox.Name = "m_preferenceDomainTextBox";
            // 
            // m_preferenceDomainDesc
            // 
            resources.ApplyResources(this.m_preferenceDomainDesc, "m_preferenceDomainDesc");
            this.m_preferenceDomainDesc.Name = "m_preferenceDomainDesc";
            // 
            // m_plistLabel
            // 
            resources.ApplyResources(this.m_plistLabel, "m_plistLabel");
            this.m_plistLabel.Name = "m_plistLabel";
            // 
            // m_plistContentTextBox
            // 
            resources.ApplyResources(this.m_plistContentTextBox, "m_plistContentTextBox");
            this.m_plistContentTextBox.Name = "m_plistContentTextBox";
            this.m_plistContentTextBox.TextChanged += new System.EventHandler(this.OnPlistContentTextBoxChanged);
            // 
            // CustomSettingsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_plistContentTextBox);
            this.Controls.Add(this.m_preferenceDomainLabel);
            this.Controls.Add(this.m_preferenceDomainTextBox);
            this.Controls.Add(this.m_preferenceDomainDesc);
            this.Controls.Add(this.m_plistLabel);
            this.Controls.Add(this.m_uploadPlistButton);
            this.Controls.Add(this.m_downloadPlistButton);
            this.Name = "CustomSettingsDialog";
            this.Controls.SetChildIndex(this.m_downloadPlistButton, 0);
            this.Controls.SetChildIndex(this.m_uploadPlistButton, 0);
            this.Controls.SetChildIndex(this.m_plistLabel, 0);
            this.Controls.SetChildIndex(this.m_preferenceDomainDesc, 0);
            this.Controls.SetChildIndex(this.m_preferenceDomainTextBox, 0);
            this.Controls.SetChildIndex(this.m_preferenceDomainLabel, 0);
            this.Controls.SetChildIndex(this.m_plistContentTextBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_preferenceDomainLabel;
        private System.Windows.Forms.Button m_uploadPlistButton;
        private System.Windows.Forms.Button m_downloadPlistButton;
        private System.Windows.Forms.TextBox m_preferenceDomainTextBox;
        private System.Windows.Forms.Label m_preferenceDomainDesc;
        private System.Windows.Forms.Label m_plistLabel;
        private System.Windows.Forms.TextBox m_plistContentTextBox;
    }
}
