using System.ComponentModel;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View.Pages
{
    partial class ProgressPage
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        ///     Clean up any resources being used.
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
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_lbDescription = new System.Windows.Forms.Label();
            this.m_lbStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(33, 164);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(434, 17);
            this.m_progressBar.TabIndex = 8;
            // 
            // m_lbDescription
            // 
            this.m_lbDescription.Location = new System.Drawing.Point(33, 80);
            this.m_lbDescription.Name = "m_lbDescription";
            this.m_lbDescription.Size = new System.Drawing.Size(434, 54);
            this.m_lbDescription.TabIndex = 9;
            // 
            // m_lbStatus
            // 
            this.m_lbStatus.Location = new System.Drawing.Point(33, 139);
            this.m_lbStatus.Name = "m_lbStatus";
            this.m_lbStatus.Size = new System.Drawing.Size(434, 22);
            this.m_lbStatus.TabIndex = 10;
            // 
            // ProgressPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lbStatus);
            this.Controls.Add(this.m_lbDescription);
            this.Controls.Add(this.m_progressBar);
            this.Name = "ProgressPage";
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.Controls.SetChildIndex(this.m_progressBar, 0);
            this.Controls.SetChildIndex(this.m_lbDescription, 0);
            this.Controls.SetChildIndex(this.m_lbStatus, 0);
            this.ResumeLayout(false);
        }

        #endregion
        private ProgressBar m_progressBar;
        private Label m_lbDescription;
        private Label m_lbStatus;
    }
}
