namespace CustomUpdateUI
{
    partial class CustomUpdateUI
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomUpdateUI));
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_title = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_progressText = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // m_title
            // 
            resources.ApplyResources(this.m_title, "m_title");
            this.m_title.Name = "m_title";
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_progressBar, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_progressText, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_progressText
            // 
            resources.ApplyResources(this.m_progressText, "m_progressText");
            this.m_progressText.Name = "m_progressText";
            // 
            // CustomUpdateUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.m_description);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.m_title);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "CustomUpdateUI";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CustomUpdateUI_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.Label m_title;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label m_progressText;
    }
}
