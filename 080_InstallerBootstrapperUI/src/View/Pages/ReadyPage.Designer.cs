namespace InstallerBootstrapperUI.View.Pages
{
    public partial class ReadyPage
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
            this.m_desc = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_title
            // 
            this.m_title.Size = new System.Drawing.Size(195, 17);
            this.m_title.Text = "VerifyReadyDlgInstallTitle";
            // 
            // m_btnNext
            // 
            this.m_btnNext.Text = "VerifyReadyDlgInstall";
            // 
            // m_desc
            // 
            this.m_desc.Location = new System.Drawing.Point(35, 88);
            this.m_desc.Name = "m_desc";
            this.m_desc.Size = new System.Drawing.Size(431, 160);
            this.m_desc.TabIndex = 8;
            this.m_desc.Text = "VerifyReadyDlgInstallText";
            // 
            // ReadyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_desc);
            this.Name = "ReadyPage";
            this.Title = "VerifyReadyDlgInstallTitle";
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.Controls.SetChildIndex(this.m_desc, 0);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_desc;
    }
}
