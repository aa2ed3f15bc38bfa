namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    partial class ConnectionTestResultPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionTestResultPanel));
            this.m_namePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_resultPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_successLabel = new System.Windows.Forms.LinkLabel();
            this.m_failureLabel = new System.Windows.Forms.LinkLabel();
            this.m_infoLabel = new System.Windows.Forms.LinkLabel();
            this.m_expand = new System.Windows.Forms.PictureBox();
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_progress = new System.Windows.Forms.TextBox();
            this.m_result = new System.Windows.Forms.Label();
            this.m_namePanel.SuspendLayout();
            this.m_resultPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_expand)).BeginInit();
            this.m_layoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_namePanel
            // 
            resources.ApplyResources(this.m_namePanel, "m_namePanel");
            this.m_namePanel.Controls.Add(this.m_nameLabel, 1, 0);
            this.m_namePanel.Controls.Add(this.m_resultPanel, 2, 0);
            this.m_namePanel.Controls.Add(this.m_expand, 0, 0);
            this.m_namePanel.Name = "m_namePanel";
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // m_resultPanel
            // 
            resources.ApplyResources(this.m_resultPanel, "m_resultPanel");
            this.m_resultPanel.Controls.Add(this.m_successLabel, 0, 0);
            this.m_resultPanel.Controls.Add(this.m_failureLabel, 0, 1);
            this.m_resultPanel.Controls.Add(this.m_infoLabel, 0, 2);
            this.m_resultPanel.Name = "m_resultPanel";
            // 
            // m_successLabel
            // 
            resources.ApplyResources(this.m_successLabel, "m_successLabel");
            this.m_successLabel.Name = "m_successLabel";
            this.m_successLabel.TabStop = true;
            this.m_successLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // m_failureLabel
            // 
            resources.ApplyResources(this.m_failureLabel, "m_failureLabel");
            this.m_failureLabel.Name = "m_failureLabel";
            this.m_failureLabel.TabStop = true;
            this.m_failureLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // m_infoLabel
            // 
            resources.ApplyResources(this.m_infoLabel, "m_infoLabel");
            this.m_infoLabel.Name = "m_infoLabel";
            this.m_infoLabel.TabStop = true;
            this.m_infoLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);
            // 
            // m_expand
            // 
            this.m_expand.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_expand.Image = global::Zalmevik.Cloud.Mobile.Properties.Resources.NAVIGATE_RIGHT;
            resources.ApplyResources(this.m_expand, "m_expand");
            this.m_expand.Name = "m_expand";
            this.m_expand.TabStop = false;
            this.m_expand.Click += new System.EventHandler(this.ExpandClickd);
            // 
            // m_layoutPanel
            // 
            resources.ApplyResources(this.m_layoutPanel, "m_layoutPanel");
            this.m_layoutPanel.Controls.Add(this.m_progress, 0, 2);
            this.m_layoutPanel.Controls.Add(this.m_result, 0, 1);
            this.m_layoutPanel.Controls.Add(this.m_namePanel, 0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            // 
            // m_progress
            // 
            resources.ApplyResources(this.m_progress, "m_progress");
            this.m_progress.Name = "m_progress";
            this.m_progress.ReadOnly = true;
            // 
            // m_result
            // 
            resources.ApplyResources(this.m_result, "m_result");
            this.m_result.Name = "m_result";
            // 
            // ConnectionTestResultPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "ConnectionTestResultPanel";
            this.m_namePanel.ResumeLayout(false);
            this.m_namePanel.PerformLayout();
            this.m_resultPanel.ResumeLayout(false);
            this.m_resultPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_expand)).EndInit();
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_namePanel;
        private System.Windows.Forms.Label m_nameLabel;
        private System.Windows.Forms.TableLayoutPanel m_resultPanel;
        private System.Windows.Forms.LinkLabel m_successLabel;
        private System.Windows.Forms.LinkLabel m_failureLabel;
        private System.Windows.Forms.LinkLabel m_infoLabel;
        private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
        private System.Windows.Forms.Label m_result;
        private System.Windows.Forms.TextBox m_progress;
        private System.Windows.Forms.PictureBox m_expand;
    }
}
