namespace InstallerBootstrapperUI.View
{
    partial class BannerPanelUI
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
            this.m_seperator = new System.Windows.Forms.Label();
            this.m_title = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.Label();
            this.m_banner = new System.Windows.Forms.Panel();
            this.m_banner.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_seperator
            // 
            this.m_seperator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_seperator.Location = new System.Drawing.Point(0, 59);
            this.m_seperator.Name = "m_seperator";
            this.m_seperator.Size = new System.Drawing.Size(499, 2);
            this.m_seperator.TabIndex = 1;
            // 
            // m_title
            // 
            this.m_title.AutoSize = true;
            this.m_title.BackColor = System.Drawing.Color.Transparent;
            this.m_title.Location = new System.Drawing.Point(23, 11);
            this.m_title.Name = "m_title";
            this.m_title.Size = new System.Drawing.Size(0, 13);
            this.m_title.TabIndex = 8;
            // 
            // m_description
            // 
            this.m_description.AutoSize = true;
            this.m_description.BackColor = System.Drawing.Color.Transparent;
            this.m_description.Location = new System.Drawing.Point(33, 33);
            this.m_description.Name = "m_description";
            this.m_description.Size = new System.Drawing.Size(0, 13);
            this.m_description.TabIndex = 9;
            // 
            // m_banner
            // 
            this.m_banner.BackgroundImage = global::InstallerBootstrapperUI.Resources.Banner;
            this.m_banner.Controls.Add(m_title);
            this.m_banner.Controls.Add(m_description);
            this.m_banner.Location = new System.Drawing.Point(0, 0);
            this.m_banner.Name = "m_banner";
            this.m_banner.Size = new System.Drawing.Size(499, 58);
            this.m_banner.TabIndex = 10;
            // 
            // BannerPanelUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_banner);
            this.Controls.Add(this.m_seperator);
            this.Name = "BannerPanelUI";
            this.Size = new System.Drawing.Size(498, 358);
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.Controls.SetChildIndex(this.m_seperator, 0);
            this.Controls.SetChildIndex(this.m_banner, 0);
            this.m_banner.ResumeLayout(false);
            this.m_banner.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label m_seperator;
        protected System.Windows.Forms.Label m_title;
        protected System.Windows.Forms.Label m_description;
        private System.Windows.Forms.Panel m_banner;
    }
}
