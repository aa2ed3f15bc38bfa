using System;
using System.Windows.Forms;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.Garratia.Windows
{
    public partial class DomainControllerSelector : UserControl
    {
        #region Variables

        private ADDomain m_domain;
        #endregion // Variables

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox m_comboBox;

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

        private void InitializeComponent()
        {
            this.m_comboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_comboBox
            // 
            this.m_comboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_comboBox.FormattingEnabled = true;
            this.m_comboBox.Location = new System.Drawing.Point(0, 0);
            this.m_comboBox.Name = "m_comboBox";
            this.m_comboBox.Size = new System.Drawing.Size(190, 21);
            this.m_comboBox.TabIndex = 0;
            this.m_comboBox.TextChanged += new System.EventHandler(this.m_comboBox_TextChanged);
            // 
            // DomainControllerSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_comboBox);
            this.Name = "DomainControllerSelector";
            this.Size = new System.Drawing.Size(190, 23);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
