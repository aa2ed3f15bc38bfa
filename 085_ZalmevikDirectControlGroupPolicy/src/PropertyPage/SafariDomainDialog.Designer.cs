namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class SafariDomainDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SafariDomainDialog));
            this.m_domain = new System.Windows.Forms.TextBox();
            this.m_domainLabel = new System.Windows.Forms.Label();
            this.m_OK = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_domain
            // 
            resources.ApplyResources(this.m_domain, "m_domain");
            this.m_domain.Name = "m_domain";
            // 
            // m_domainLabel
            // 
            resources.ApplyResources(this.m_domainLabel, "m_domainLabel");
            this.m_domainLabel.Name = "m_domainLabel";
            // 
            // m_OK
            // 
            resources.ApplyResources(this.m_OK, "m_OK");
            this.m_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_OK.Name = "m_OK";
            this.m_OK.UseVisualStyleBackColor = true;
            this.m_OK.Click += new System.EventHandler(this.m_OK_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // SafariDomainDialog
            // 
            this.AcceptButton = this.m_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_OK);
            this.Controls.Add(this.m_domain);
            this.Controls.Add(this.m_domainLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SafariDomainDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox m_domain;
        private System.Windows.Forms.Label m_domainLabel;
        private System.Windows.Forms.Button m_OK;
        private System.Windows.Forms.Button m_cancelButton;
    }
}
