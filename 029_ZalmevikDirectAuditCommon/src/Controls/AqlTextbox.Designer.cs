namespace Zalmevik.DirectAudit.Common.Controls
{
    partial class AqlTextBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_aqlTextbox = new Zalmevik.DirectAudit.Common.Controls.AqlTextBox.TextBoxEx();
            this.m_autoCompleteList = new Zalmevik.DirectAudit.Common.Controls.AqlTextBox.ListBoxEx();
            this.SuspendLayout();
            // 
            // m_aqlTextbox
            // 
            this.m_aqlTextbox.AcceptsReturn = true;
            this.m_aqlTextbox.AcceptsTab = true;
            this.m_aqlTextbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_aqlTextbox.Location = new System.Drawing.Point(0, 0);
            this.m_aqlTextbox.Multiline = true;
            this.m_aqlTextbox.Name = "m_aqlTextbox";
            this.m_aqlTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_aqlTextbox.Size = new System.Drawing.Size(337, 120);
            this.m_aqlTextbox.TabIndex = 7;
            this.m_aqlTextbox.TextChanged += new System.EventHandler(this.m_aqlTextbox_TextChanged);
            this.m_aqlTextbox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.aqlTextbox_KeyDown);
            this.m_aqlTextbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.aqlTextbox_KeyPress);
            // 
            // m_autoCompleteList
            // 
            this.m_autoCompleteList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_autoCompleteList.FormattingEnabled = true;
            this.m_autoCompleteList.Location = new System.Drawing.Point(3, 95);
            this.m_autoCompleteList.Name = "m_autoCompleteList";
            this.m_autoCompleteList.Size = new System.Drawing.Size(120, 93);
            this.m_autoCompleteList.TabIndex = 8;
            this.m_autoCompleteList.TabStop = false;
            this.m_autoCompleteList.Visible = false;
            this.m_autoCompleteList.DoubleClick += new System.EventHandler(this.m_autoCompleteList_DoubleClick);
            this.m_autoCompleteList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_autoCompleteList_KeyDown);
            // 
            // AqlTextbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_autoCompleteList);
            this.Controls.Add(this.m_aqlTextbox);
            this.Name = "AqlTextbox";
            this.Size = new System.Drawing.Size(337, 120);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private TextBoxEx m_aqlTextbox;
        private ListBoxEx m_autoCompleteList;
    }
}
