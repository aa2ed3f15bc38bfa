namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class ApplicationNameDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationNameDialog));
            this.m_pkg = new System.Windows.Forms.TextBox();
            this.m_pkgLabel = new System.Windows.Forms.Label();
            this.m_allow = new System.Windows.Forms.RadioButton();
            this.m_deny = new System.Windows.Forms.RadioButton();
            this.m_allowDenyLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_pkg
            // 
            resources.ApplyResources(this.m_pkg, "m_pkg");
            this.m_pkg.Name = "m_pkg";
            // 
            // m_pkgLabel
            // 
            resources.ApplyResources(this.m_pkgLabel, "m_pkgLabel");
            this.m_pkgLabel.Name = "m_pkgLabel";
            // 
            // m_allow
            // 
            resources.ApplyResources(this.m_allow, "m_allow");
            this.m_allow.Name = "m_allow";
            this.m_allow.TabStop = true;
            this.m_allow.UseVisualStyleBackColor = true;
            // 
            // m_deny
            // 
            resources.ApplyResources(this.m_deny, "m_deny");
            this.m_deny.Name = "m_deny";
            this.m_deny.TabStop = true;
            this.m_deny.UseVisualStyleBackColor = true;
            // 
            // m_allowDenyLabel
            // 
            resources.ApplyResources(this.m_allowDenyLabel, "m_allowDenyLabel");
            this.m_allowDenyLabel.Name = "m_allowDenyLabel";
            // 
            // ApplicationNameDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_deny);
            this.Controls.Add(this.m_allow);
            this.Controls.Add(this.m_pkg);
            this.Controls.Add(this.m_allowDenyLabel);
            this.Controls.Add(this.m_pkgLabel);
            this.Name = "ApplicationNameDialog";
            this.Controls.SetChildIndex(this.m_pkgLabel, 0);
            this.Controls.SetChildIndex(this.m_allowDenyLabel, 0);
            this.Controls.SetChildIndex(this.m_pkg, 0);
            this.Controls.SetChildIndex(this.m_allow, 0);
            this.Controls.SetChildIndex(this.m_deny, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox m_pkg;
        private System.Windows.Forms.Label m_pkgLabel;
        private System.Windows.Forms.RadioButton m_allow;
        private System.Windows.Forms.RadioButton m_deny;
        private System.Windows.Forms.Label m_allowDenyLabel;
    }
}
