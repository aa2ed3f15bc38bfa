namespace Zalmevik.DirectControl.Util.UI
{
    partial class DoNotShowAgainDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DoNotShowAgainDialog));
            this.m_noButton = new System.Windows.Forms.Button();
            this.m_notShowOption = new System.Windows.Forms.CheckBox();
            this.m_description = new System.Windows.Forms.Label();
            this.m_yesButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_noButton
            // 
            resources.ApplyResources(this.m_noButton, "m_noButton");
            this.m_noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.m_noButton.Name = "m_noButton";
            this.m_noButton.UseVisualStyleBackColor = true;
            this.m_noButton.Click += new System.EventHandler(this.NoButtonClick);
            // 
            // m_notShowOption
            // 
            resources.ApplyResources(this.m_notShowOption, "m_notShowOption");
            this.m_notShowOption.Name = "m_notShowOption";
            this.m_notShowOption.UseVisualStyleBackColor = true;
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // m_yesButton
            // 
            resources.ApplyResources(this.m_yesButton, "m_yesButton");
            this.m_yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.m_yesButton.Name = "m_yesButton";
            this.m_yesButton.UseVisualStyleBackColor = true;
            this.m_yesButton.Click += new System.EventHandler(this.YesButtonClick);
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_pictureBox
            // 
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.TabStop = false;
            // 
            // DoNotShowAgainDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_pictureBox);
            this.Controls.Add(this.m_yesButton);
            this.Controls.Add(this.m_noButton);
            this.Controls.Add(this.m_notShowOption);
            this.Controls.Add(this.m_description);
            this.Controls.Add(this.m_okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DoNotShowAgainDialog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DoNotShowAgainDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_noButton;
        private System.Windows.Forms.CheckBox m_notShowOption;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.Button m_yesButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.PictureBox m_pictureBox;
    }
}
