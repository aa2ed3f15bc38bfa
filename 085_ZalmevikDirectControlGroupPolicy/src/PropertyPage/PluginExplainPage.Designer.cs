namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginExplainPage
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginExplainPage));
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_textBox
            // 
            resources.ApplyResources(this.m_textBox, "m_textBox");
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.ReadOnly = true;
            // 
            // PluginExplainPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_textBox);
            this.Name = "PluginExplainPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox m_textBox;
    }
}
