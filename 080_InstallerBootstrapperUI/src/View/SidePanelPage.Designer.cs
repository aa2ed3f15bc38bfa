using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View
{
    partial class SidePanelPage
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_picture = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_title = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_picture)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_picture
            // 
            this.m_picture.Image = global::InstallerBootstrapperUI.Resources.SidePanel;
            this.m_picture.Location = new System.Drawing.Point(0, 0);
            this.m_picture.Name = "m_picture";
            this.m_picture.Size = new System.Drawing.Size(150, 304);
            this.m_picture.TabIndex = 0;
            this.m_picture.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.Controls.Add(this.m_title);
            this.panel1.Controls.Add(this.m_description);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(498, 304);
            this.panel1.TabIndex = 8;
            // 
            // m_title
            // 
            this.m_title.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_title.Location = new System.Drawing.Point(168, 28);
            this.m_title.Name = "m_title";
            this.m_title.Size = new System.Drawing.Size(315, 59);
            this.m_title.TabIndex = 3;
            // 
            // m_description
            // 
            this.m_description.Location = new System.Drawing.Point(171, 103);
            this.m_description.Name = "m_description";
            this.m_description.Size = new System.Drawing.Size(309, 178);
            this.m_description.TabIndex = 2;
            // 
            // SidePanelPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_picture);
            this.Controls.Add(this.panel1);
            this.Name = "SidePanelPage";
            this.Size = new System.Drawing.Size(498, 359);
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.m_picture, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_picture)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private PictureBox m_picture;
        protected Panel panel1;
        private Label m_description;
        private Label m_title;
    }
}
