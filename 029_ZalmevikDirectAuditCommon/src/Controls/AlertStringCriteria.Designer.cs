namespace Zalmevik.DirectAudit.Common.Controls
{
    partial class AlertStringCriteria
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        protected System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlertStringCriteria));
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
            this.m_valTxt.Multiline = false;
            resources.ApplyResources(this.m_valTxt, "m_valTxt");
            this.m_valTxt.Name = "m_valTxt";
            // 
            // AlertStringCriteria
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_valTxt);
            this.Controls.Add(this.m_opBox);
            this.Name = "AlertStringCriteria";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox m_opBox;
        protected Common.Controls.StringCriteria.TextBoxEx m_valTxt;
    }
}
