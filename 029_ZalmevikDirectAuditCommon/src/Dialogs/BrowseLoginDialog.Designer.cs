namespace Zalmevik.DirectAudit.Common.Dialogs
{
    partial class BrowseLoginDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_thread != null)
                {
                    m_thread.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowseLoginDialog));
            this.m_loginList = new System.Windows.Forms.ListBox();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_loginList
            // 
            resources.ApplyResources(this.m_loginList, "m_loginList");
            this.m_loginList.FormattingEnabled = true;
            this.m_loginList.Name = "m_loginList";
            this.m_loginList.SelectedIndexChanged += new System.EventHandler(this.m_loginList_SelectedIndexChanged);
            this.m_loginList.DoubleClick += new System.EventHandler(this.m_loginList_DoubleClick);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // BrowseLoginDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_loginList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BrowseLoginDialog";
            this.Load += new System.EventHandler(this.BrowseLoginDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.BrowseLoginDialog_HelpRequested);
        }

        #endregion

        private System.Windows.Forms.ListBox m_loginList;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Label label1;
    }
}
