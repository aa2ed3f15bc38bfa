namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class NumberCriteria
    {
        protected System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox m_opBox;
        protected System.Windows.Forms.TextBox m_valTxt;

        /// <summary>
        /// Create and lay out the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumberCriteria));
            this.m_opBox = new System.Windows.Forms.ComboBox();
            this.m_valTxt = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            resources.ApplyResources(this.m_opBox, "m_opBox");
            this.m_opBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_opBox.FormattingEnabled = true;
            this.m_opBox.Name = "m_opBox";

            this.m_valTxt.AcceptsReturn = true;
            resources.ApplyResources(this.m_valTxt, "m_valTxt");
            this.m_valTxt.Name = "m_valTxt";

            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_valTxt);
            this.Controls.Add(this.m_opBox);
            this.Name = "NumberCriteria";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
