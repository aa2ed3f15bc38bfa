namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class SetActiveDatabaseOption
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox m_setActiveOption;
        private System.Windows.Forms.Label m_setActiveLabel;

        /// <summary>
        /// Create and lay out the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_setActiveOption = new System.Windows.Forms.CheckBox();
            this.m_setActiveLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.m_setActiveOption.AutoSize = true;
            this.m_setActiveOption.Location = new System.Drawing.Point(0, 0);
            this.m_setActiveOption.Name = "m_setActiveOption";
            this.m_setActiveOption.Size = new System.Drawing.Size(135, 17);
            this.m_setActiveOption.TabIndex = 4;
            this.m_setActiveOption.Text = "&Set as active database";
            this.m_setActiveOption.UseVisualStyleBackColor = true;

            this.m_setActiveLabel.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right;
            this.m_setActiveLabel.Location = new System.Drawing.Point(-3, 20);
            this.m_setActiveLabel.Name = "m_setActiveLabel";
            this.m_setActiveLabel.Size = new System.Drawing.Size(364, 35);
            this.m_setActiveLabel.TabIndex = 5;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_setActiveLabel);
            this.Controls.Add(this.m_setActiveOption);
            this.Name = "SetActiveDatabaseOption";
            this.Size = new System.Drawing.Size(361, 55);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
