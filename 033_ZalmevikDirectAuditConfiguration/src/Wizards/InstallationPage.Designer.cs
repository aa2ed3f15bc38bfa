namespace Zalmevik.DirectAudit.Configuration.Wizards
{
    partial class InstallationPage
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
            this.label1 = new System.Windows.Forms.Label();
            this.m_installList = new Zalmevik.DirectAudit.Common.Controls.InstallationList();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_helpProvider
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Configure the Collector to a DirectAudit Installation.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(175, 13);
            this.m_headerTitle.Text = "Setup DirectAudit Installation";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_mainPanel.Controls.Add(this.m_installList);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(189, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Please select a DirectAudit Installation:";
            // 
            // m_installList
            // 
            this.m_installList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_installList.Location = new System.Drawing.Point(11, 18);
            this.m_installList.Name = "m_installList";
            this.m_installList.Size = new System.Drawing.Size(407, 136);
            this.m_installList.TabIndex = 1;
            this.m_installList.ItemSelectionChanged += new System.EventHandler(this.m_installList_ItemSelectionChanged);
            // 
            // InstallationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Configure the Collector to a DirectAudit Installation.";
            this.Name = "InstallationPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Setup DirectAudit Installation";
            this.Load += new System.EventHandler(this.InstallationPage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Zalmevik.DirectAudit.Common.Controls.InstallationList m_installList;
        private System.Windows.Forms.Label label1;
    }
}
