namespace Zalmevik.DirectAuthorize.Auth.Center
{
    partial class PropertiesDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertiesDialog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_pages = new System.Windows.Forms.TabControl();
            this.m_page = new System.Windows.Forms.TabPage();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.m_pages.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_pages, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_closeButton, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_pages
            // 
            this.m_pages.Controls.Add(this.m_page);
            resources.ApplyResources(this.m_pages, "m_pages");
            this.m_pages.Name = "m_pages";
            this.m_pages.SelectedIndex = 0;
            // 
            // m_page
            // 
            resources.ApplyResources(this.m_page, "m_page");
            this.m_page.Name = "m_page";
            this.m_page.UseVisualStyleBackColor = true;
            // 
            // m_closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.UseVisualStyleBackColor = true;
            // 
            // PropertiesDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_closeButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.m_pages.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TabControl m_pages;
        private System.Windows.Forms.TabPage m_page;
        private System.Windows.Forms.Button m_closeButton;
    }
}
