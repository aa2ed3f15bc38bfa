namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class ApplicationIconSSProfileDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationIconSSProfileDialog));
            this.m_input2 = new System.Windows.Forms.TextBox();
            this.m_input2Label = new System.Windows.Forms.Label();
            this.m_input1 = new System.Windows.Forms.TextBox();
            this.m_input1Label = new System.Windows.Forms.Label();
            this.m_openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_input3 = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_input2
            // 
            resources.ApplyResources(this.m_input2, "m_input2");
            this.m_input2.Name = "m_input2";
            // 
            // m_input2Label
            // 
            resources.ApplyResources(this.m_input2Label, "m_input2Label");
            this.m_input2Label.Name = "m_input2Label";
            // 
            // m_input1
            // 
            resources.ApplyResources(this.m_input1, "m_input1");
            this.m_input1.Name = "m_input1";
            // 
            // m_input1Label
            // 
            resources.ApplyResources(this.m_input1Label, "m_input1Label");
            this.m_input1Label.Name = "m_input1Label";
            // 
            // m_openFileDialog
            // 
            this.m_openFileDialog.FileName = "openFileDialog";
            this.m_openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // m_pictureBox
            // 
            this.m_pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.TabStop = false;
            // 
            // m_input3
            // 
            resources.ApplyResources(this.m_input3, "m_input3");
            this.m_input3.Name = "m_input3";
            // 
            // ApplicationIconSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_input3);
            this.Controls.Add(this.m_pictureBox);
            this.Controls.Add(this.m_browseButton);
            this.Controls.Add(this.m_input2);
            this.Controls.Add(this.m_input2Label);
            this.Controls.Add(this.m_input1);
            this.Controls.Add(this.m_input1Label);
            this.Name = "ApplicationIconSSProfileDialog";
            this.Controls.SetChildIndex(this.m_input1Label, 0);
            this.Controls.SetChildIndex(this.m_input1, 0);
            this.Controls.SetChildIndex(this.m_input2Label, 0);
            this.Controls.SetChildIndex(this.m_input2, 0);
            this.Controls.SetChildIndex(this.m_browseButton, 0);
            this.Controls.SetChildIndex(this.m_pictureBox, 0);
            this.Controls.SetChildIndex(this.m_input3, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox m_input2;
        private System.Windows.Forms.TextBox m_input1;
        private System.Windows.Forms.Label m_input2Label;
        private System.Windows.Forms.Label m_input1Label;
        private System.Windows.Forms.OpenFileDialog m_openFileDialog;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.TextBox m_input3;
    }
}
