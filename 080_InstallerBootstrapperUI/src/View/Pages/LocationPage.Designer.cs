using System.ComponentModel;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View.Pages
{
    partial class LocationPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.m_lbLocation = new System.Windows.Forms.Label();
            this.m_btnReset = new System.Windows.Forms.Button();
            this.m_location = new System.Windows.Forms.TextBox();
            this.m_folderBrowserDiaglog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // m_title
            // 
            this.m_title.Size = new System.Drawing.Size(128, 17);
            this.m_title.Text = "InstallDirDlgTitle";
            // 
            // m_description
            // 
            this.m_description.Size = new System.Drawing.Size(116, 13);
            this.m_description.Text = "InstallDirDlgDescription";
            // 
            // m_btnBrowse
            // 
            this.m_btnBrowse.Location = new System.Drawing.Point(26, 172);
            this.m_btnBrowse.Name = "m_btnBrowse";
            this.m_btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.m_btnBrowse.TabIndex = 3;
            this.m_btnBrowse.Text = "InstallDirDlgChange";
            this.m_btnBrowse.UseVisualStyleBackColor = true;
            this.m_btnBrowse.Click += new System.EventHandler(this.HandleBrowseClick);
            // 
            // m_lbLocation
            // 
            this.m_lbLocation.AutoSize = true;
            this.m_lbLocation.Location = new System.Drawing.Point(23, 84);
            this.m_lbLocation.Name = "m_lbLocation";
            this.m_lbLocation.Size = new System.Drawing.Size(118, 13);
            this.m_lbLocation.TabIndex = 2;
            this.m_lbLocation.Text = "InstallDirDlgFolderLabel";
            // 
            // m_btnReset
            // 
            this.m_btnReset.Location = new System.Drawing.Point(26, 319);
            this.m_btnReset.Name = "m_btnReset";
            this.m_btnReset.Size = new System.Drawing.Size(75, 23);
            this.m_btnReset.TabIndex = 4;
            this.m_btnReset.Text = "CustomizeDlgReset";
            this.m_btnReset.UseVisualStyleBackColor = true;
            this.m_btnReset.Click += new System.EventHandler(this.HandleResetClick);
            // 
            // m_location
            // 
            this.m_location.Location = new System.Drawing.Point(26, 146);
            this.m_location.Name = "m_location";
            this.m_location.Size = new System.Drawing.Size(454, 20);
            this.m_location.TabIndex = 1;
            this.m_location.TextChanged += new System.EventHandler(this.HandleTextChanged);
            // 
            // LocationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_location);
            this.Controls.Add(this.m_btnReset);
            this.Controls.Add(this.m_lbLocation);
            this.Controls.Add(this.m_btnBrowse);
            this.Description = "InstallDirDlgDescription";
            this.Name = "LocationPage";
            this.Title = "InstallDirDlgTitle";
            this.Controls.SetChildIndex(this.m_btnBrowse, 0);
            this.Controls.SetChildIndex(this.m_lbLocation, 0);
            this.Controls.SetChildIndex(this.m_btnReset, 0);
            this.Controls.SetChildIndex(this.m_location, 0);
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button m_btnBrowse;
        private Label m_lbLocation;
        private Button m_btnReset;
        private TextBox m_location;
        private FolderBrowserDialog m_folderBrowserDiaglog;
    }
}
