namespace Zalmevik.DirectAudit.Common.Dialogs
{
    partial class BrowseServerDialog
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowseServerDialog));
            this.m_localServers = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.m_localPage = new System.Windows.Forms.TabPage();
            this.m_networkPage = new System.Windows.Forms.TabPage();
            this.m_refreshButton = new System.Windows.Forms.Button();
            this.m_networkServers = new System.Windows.Forms.TreeView();
            this.label2 = new System.Windows.Forms.Label();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.m_localPage.SuspendLayout();
            this.m_networkPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_localServers
            // 
            resources.ApplyResources(this.m_localServers, "m_localServers");
            this.m_localServers.HideSelection = false;
            this.m_localServers.Name = "m_localServers";
            this.m_localServers.DoubleClick += new System.EventHandler(this.localServers_DoubleClick);
            this.m_localServers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_servers_AfterSelect);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.m_localPage);
            this.tabControl.Controls.Add(this.m_networkPage);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // m_localPage
            // 
            this.m_localPage.Controls.Add(this.m_localServers);
            this.m_localPage.Controls.Add(this.label1);
            resources.ApplyResources(this.m_localPage, "m_localPage");
            this.m_localPage.Name = "m_localPage";
            this.m_localPage.UseVisualStyleBackColor = true;
            // 
            // m_networkPage
            // 
            this.m_networkPage.Controls.Add(this.m_refreshButton);
            this.m_networkPage.Controls.Add(this.m_networkServers);
            this.m_networkPage.Controls.Add(this.label2);
            resources.ApplyResources(this.m_networkPage, "m_networkPage");
            this.m_networkPage.Name = "m_networkPage";
            this.m_networkPage.UseVisualStyleBackColor = true;
            // 
            // m_refreshButton
            // 
            resources.ApplyResources(this.m_refreshButton, "m_refreshButton");
            this.m_refreshButton.Name = "m_refreshButton";
            this.m_refreshButton.UseVisualStyleBackColor = true;
            this.m_refreshButton.Click += new System.EventHandler(this.m_refreshButton_Click);
            // 
            // m_networkServers
            // 
            resources.ApplyResources(this.m_networkServers, "m_networkServers");
            this.m_networkServers.HideSelection = false;
            this.m_networkServers.Name = "m_networkServers";
            this.m_networkServers.DoubleClick += new System.EventHandler(this.networkServers_DoubleClick);
            this.m_networkServers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_servers_AfterSelect);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // BrowseServerDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BrowseServerDialog";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.BrowseServer_Load);
            this.tabControl.ResumeLayout(false);
            this.m_localPage.ResumeLayout(false);
            this.m_localPage.PerformLayout();
            this.m_networkPage.ResumeLayout(false);
            this.m_networkPage.PerformLayout();
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.BrowseServerDialog_HelpRequested);
        }

        #endregion

        private System.Windows.Forms.TreeView m_localServers;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage m_localPage;
        private System.Windows.Forms.TabPage m_networkPage;
        private System.Windows.Forms.TreeView m_networkServers;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_refreshButton;
    }
}
