namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginLongStringPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginLongStringPanel));
            this.m_label = new System.Windows.Forms.Label();
            this.m_value = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // m_value
            // 
            resources.ApplyResources(this.m_value, "m_value");
            this.m_value.Name = "m_value";
            this.m_value.TextChanged += new System.EventHandler(this.m_value_TextChanged);
            // 
            // PluginLongStringPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_label);
            this.Controls.Add(this.m_value);
            this.Name = "PluginLongStringPanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.RichTextBox m_value;
    }
}
