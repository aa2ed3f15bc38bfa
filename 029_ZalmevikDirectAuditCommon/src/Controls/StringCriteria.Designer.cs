namespace Zalmevik.DirectAudit.Common.Controls
{
    partial class StringCriteria
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        protected System.ComponentModel.IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StringCriteria));
            this.m_opBox = new System.Windows.Forms.ComboBox();
            this.m_valTxt = new Zalmevik.DirectAudit.Common.Controls.StringCriteria.TextBoxEx();
            this.SuspendLayout();
            // 
            // m_opBox
            // 
            resources.ApplyResources(this.m_opBox, "m_opBox");
            this.m_opBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_opBox.FormattingEnabled = true;
            this.m_opBox.Name = "m_opBox";
            // 
            // m_valTxt
            // 
            this.m_valTxt.AcceptsReturn = true;
            resources.ApplyResources(this.m_valTxt, "m_valTxt");
            this.m_valTxt.Name = "m_valTxt";
            // 
            // StringCriteria
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_valTxt);
            this.Controls.Add(this.m_opBox);
            this.Name = "StringCriteria";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox m_opBox;
        protected TextBoxEx m_valTxt;
    }
}
