namespace InstallerBootstrapperUI.View.Pages
{
    public partial class CustomSetupPage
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
            this.m_btnReset = new System.Windows.Forms.Button();
            this.m_featureSelection = new InstallerBootstrapperUI.View.FeatureSelectionTree();
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.m_lblInstallPath = new System.Windows.Forms.Label();
            this.lbl_location = new System.Windows.Forms.Label();
            this.m_folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // m_title
            // 
            this.m_title.Size = new System.Drawing.Size(147, 17);
            this.m_title.Text = "CustomizeDlg_Title";
            // 
            // m_description
            // 
            this.m_description.Size = new System.Drawing.Size(124, 13);
            this.m_description.Text = "CustomizeDlgDescription";
            // 
            // m_btnReset
            // 
            this.m_btnReset.Location = new System.Drawing.Point(14, 319);
            this.m_btnReset.Name = "m_btnReset";
            this.m_btnReset.Size = new System.Drawing.Size(75, 23);
            this.m_btnReset.TabIndex = 11;
            this.m_btnReset.Text = "CustomizeDlgReset";
            this.m_btnReset.UseVisualStyleBackColor = true;
            this.m_btnReset.Click += new System.EventHandler(this.OnClickReset);
            // 
            // m_featureSelection
            // 
            this.m_featureSelection.Location = new System.Drawing.Point(4, 64);
            this.m_featureSelection.Name = "m_featureSelection";
            this.m_featureSelection.Size = new System.Drawing.Size(484, 189);
            this.m_featureSelection.TabIndex = 12;
            // 
            // m_btnBrowse
            // 
            this.m_btnBrowse.Location = new System.Drawing.Point(405, 259);
            this.m_btnBrowse.Name = "m_btnBrowse";
            this.m_btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.m_btnBrowse.TabIndex = 11;
            this.m_btnBrowse.Text = "CustomizeDlgBrowse";
            this.m_btnBrowse.UseVisualStyleBackColor = true;
            this.m_btnBrowse.Click += new System.EventHandler(this.OnClickBrowseButton);
            // 
            // m_lblInstallPath
            // 
            this.m_lblInstallPath.Location = new System.Drawing.Point(81, 264);
            this.m_lblInstallPath.Name = "m_lblInstallPath";
            this.m_lblInstallPath.Size = new System.Drawing.Size(316, 33);
            this.m_lblInstallPath.TabIndex = 15;
            this.m_lblInstallPath.Text = "InstallPath";
            // 
            // lbl_location
            // 
            this.lbl_location.AutoSize = true;
            this.lbl_location.Location = new System.Drawing.Point(14, 264);
            this.lbl_location.Name = "lbl_location";
            this.lbl_location.Size = new System.Drawing.Size(138, 13);
            this.lbl_location.TabIndex = 14;
            this.lbl_location.Text = "CustomizeDlgLocationLabel";
            // 
            // CustomSetupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lblInstallPath);
            this.Controls.Add(this.m_featureSelection);
            this.Controls.Add(this.m_btnBrowse);
            this.Controls.Add(this.m_btnReset);
            this.Controls.Add(this.lbl_location);
            this.Description = "CustomizeDlgDescription";
            this.Name = "CustomSetupPage";
            this.Title = "CustomizeDlg_Title";
            this.Controls.SetChildIndex(this.lbl_location, 0);
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.Controls.SetChildIndex(this.m_btnReset, 0);
            this.Controls.SetChildIndex(this.m_btnBrowse, 0);
            this.Controls.SetChildIndex(this.m_featureSelection, 0);
            this.Controls.SetChildIndex(this.m_lblInstallPath, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_btnReset;
        private InstallerBootstrapperUI.View.FeatureSelectionTree m_featureSelection;
        private System.Windows.Forms.Button m_btnBrowse;
        private System.Windows.Forms.Label m_lblInstallPath;
        private System.Windows.Forms.Label lbl_location;
        private System.Windows.Forms.FolderBrowserDialog m_folderBrowserDialog;
    }
}
