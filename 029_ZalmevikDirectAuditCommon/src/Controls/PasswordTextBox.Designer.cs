namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class PasswordTextBox
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox m_text;

        /// <summary>
        /// Create and lay out the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_text = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this.m_text.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_text.Location = new System.Drawing.Point(0, 0);
            this.m_text.Name = "m_text";
            this.m_text.Size = new System.Drawing.Size(235, 20);
            this.m_text.TabIndex = 0;
            this.m_text.UseSystemPasswordChar = true;
            this.m_text.TextChanged += new System.EventHandler(this.m_text_TextChanged);
            this.m_text.MaxLength = 128;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_text);
            this.Name = "PasswordTextBox";
            this.Size = new System.Drawing.Size(235, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
