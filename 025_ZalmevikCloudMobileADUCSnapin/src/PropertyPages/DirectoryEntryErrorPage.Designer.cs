namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    partial class DirectoryEntryErrorPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectoryEntryErrorPage));
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_errorMessage = new System.Windows.Forms.Label();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            resources.ApplyResources(this.m_tableLayoutPanel, "m_tableLayoutPanel");
            this.m_tableLayoutPanel.Controls.Add(this.m_errorMessage, 0, 1);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            // 
            // m_errorMessage
            // 
            resources.ApplyResources(this.m_errorMessage, "m_errorMessage");
            this.m_errorMessage.Name = "m_errorMessage";
            // 
            // DirectoryEntryErrorPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Name = "DirectoryEntryErrorPage";
            resources.ApplyResources(this, "$this");
            this.Title = "Error Page";
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.Label m_errorMessage;
    }
}
