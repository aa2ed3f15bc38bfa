using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View
{
    partial class PageBase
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
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnNext = new System.Windows.Forms.Button();
            this.m_btnBack = new System.Windows.Forms.Button();
            this.m_seperator = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Location = new System.Drawing.Point(405, 319);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 7;
            this.m_btnCancel.Text = "WixUICancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // m_btnNext
            // 
            this.m_btnNext.Location = new System.Drawing.Point(309, 319);
            this.m_btnNext.Name = "m_btnNext";
            this.m_btnNext.Size = new System.Drawing.Size(75, 23);
            this.m_btnNext.TabIndex = 6;
            this.m_btnNext.Text = "WixUINext";
            this.m_btnNext.UseVisualStyleBackColor = true;
            this.m_btnNext.Click += new System.EventHandler(this.NextButtonClick);
            // 
            // m_btnBack
            // 
            this.m_btnBack.Location = new System.Drawing.Point(233, 319);
            this.m_btnBack.Name = "m_btnBack";
            this.m_btnBack.Size = new System.Drawing.Size(75, 23);
            this.m_btnBack.TabIndex = 5;
            this.m_btnBack.Text = "WixUIBack";
            this.m_btnBack.UseVisualStyleBackColor = true;
            this.m_btnBack.Click += new System.EventHandler(this.BackButtonClick);
            // 
            // m_seperator
            // 
            this.m_seperator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_seperator.Location = new System.Drawing.Point(0, 304);
            this.m_seperator.Name = "m_seperator";
            this.m_seperator.Size = new System.Drawing.Size(498, 2);
            this.m_seperator.TabIndex = 4;
            // 
            // PageBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnNext);
            this.Controls.Add(this.m_btnBack);
            this.Controls.Add(this.m_seperator);
            this.Name = "PageBase";
            this.Size = new System.Drawing.Size(499, 356);
            this.ResumeLayout(false);

        }

        #endregion

        private Label m_seperator;
        protected Button m_btnCancel;
        protected Button m_btnNext;
        protected Button m_btnBack;
    }
}
