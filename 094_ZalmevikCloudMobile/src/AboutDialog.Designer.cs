namespace Zalmevik.Cloud.Mobile
{
    partial class AboutDialog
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
            this.m_dialogLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_icon = new System.Windows.Forms.PictureBox();
            this.m_detailsLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_productName = new System.Windows.Forms.Label();
            this.m_version = new System.Windows.Forms.Label();
            this.m_copyright = new System.Windows.Forms.Label();
            this.m_companyName = new System.Windows.Forms.Label();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_dialogLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_icon)).BeginInit();
            this.m_detailsLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_dialogLayout
            // 
            resources.ApplyResources(this.m_dialogLayout, "m_dialogLayout");
            this.m_dialogLayout.Controls.Add(this.m_icon, 0, 0);
            this.m_dialogLayout.Controls.Add(this.m_detailsLayout, 1, 0);
            this.m_dialogLayout.Controls.Add(this.m_okButton, 1, 1);
            this.m_dialogLayout.Name = "m_dialogLayout";
            // 
            // m_icon
            // 
            resources.ApplyResources(this.m_icon, "m_icon");
            this.m_icon.Name = "m_icon";
            this.m_icon.TabStop = false;
            // 
            // m_detailsLayout
            // 
            resources.ApplyResources(this.m_detailsLayout, "m_detailsLayout");
            this.m_detailsLayout.Controls.Add(this.m_productName, 0, 0);
            this.m_detailsLayout.Controls.Add(this.m_version, 0, 1);
            this.m_detailsLayout.Controls.Add(this.m_copyright, 0, 2);
            this.m_detailsLayout.Controls.Add(this.m_companyName, 0, 3);
            this.m_detailsLayout.Name = "m_detailsLayout";
            // 
            // m_productName
            // 
            resources.ApplyResources(this.m_productName, "m_productName");
            this.m_productName.Name = "m_productName";
            // 
            // m_version
            // 
            resources.ApplyResources(this.m_version, "m_version");
            this.m_version.Name = "m_version";
            // 
            // m_copyright
            // 
            resources.ApplyResources(this.m_copyright, "m_copyright");
            this.m_copyright.Name = "m_copyright";
            // 
            // m_companyName
            // 
            resources.ApplyResources(this.m_companyName, "m_companyName");
            this.m_companyName.Name = "m_companyName";
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // AboutDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_okButton;
            this.Controls.Add(this.m_dialogLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.m_dialogLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_icon)).EndInit();
            this.m_detailsLayout.ResumeLayout(false);
            this.m_detailsLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_dialogLayout;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.PictureBox m_icon;
        private System.Windows.Forms.TableLayoutPanel m_detailsLayout;
        private System.Windows.Forms.Label m_productName;
        private System.Windows.Forms.Label m_version;
        private System.Windows.Forms.Label m_copyright;
        private System.Windows.Forms.Label m_companyName;
    }
}
