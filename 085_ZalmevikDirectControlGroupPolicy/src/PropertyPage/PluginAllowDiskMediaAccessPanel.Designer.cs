namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginAllowDiskMediaAccessPanel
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginAllowDiskMediaAccessPanel));
            this.m_reqAuth = new System.Windows.Forms.CheckBox();
            this.m_allowAccess = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_reqAuth
            // 
            resources.ApplyResources(this.m_reqAuth, "m_reqAuth");
            this.m_reqAuth.Name = "m_reqAuth";
            this.m_reqAuth.UseVisualStyleBackColor = true;
            this.m_reqAuth.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowAccess
            // 
            resources.ApplyResources(this.m_allowAccess, "m_allowAccess");
            this.m_allowAccess.Checked = true;
            this.m_allowAccess.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_allowAccess.Name = "m_allowAccess";
            this.m_allowAccess.UseVisualStyleBackColor = true;
            this.m_allowAccess.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginAllowDiskMediaAccessPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_reqAuth);
            this.Controls.Add(this.m_allowAccess);
            this.Name = "PluginAllowDiskMediaAccessPanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox m_reqAuth;
        private System.Windows.Forms.CheckBox m_allowAccess;
    }
}
