namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginNumericPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginNumericPanel));
            this.m_valuePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_valueLabel = new System.Windows.Forms.Label();
            this.m_value = new EnhancedNumericUpDown();
            this.m_valuePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_value)).BeginInit();
            this.SuspendLayout();
            // 
            // m_valuePanel
            // 
            resources.ApplyResources(this.m_valuePanel, "m_valuePanel");
            this.m_valuePanel.Controls.Add(this.m_valueLabel);
            this.m_valuePanel.Controls.Add(this.m_value);
            this.m_valuePanel.Name = "m_valuePanel";
            // 
            // m_valueLabel
            // 
            resources.ApplyResources(this.m_valueLabel, "m_valueLabel");
            this.m_valueLabel.Name = "m_valueLabel";
            // 
            // m_value
            // 
            resources.ApplyResources(this.m_value, "m_value");
            this.m_value.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_value.Name = "m_value";
            this.m_value.ValueChanged += new System.EventHandler(this.m_value_ValueChanged);
            this.m_value.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_value_KeyPress);
            // 
            // PluginNumericPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_valuePanel);
            this.Name = "PluginNumericPanel";
            this.m_valuePanel.ResumeLayout(false);
            this.m_valuePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_value)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.FlowLayoutPanel m_valuePanel;
        private System.Windows.Forms.Label m_valueLabel;
        private System.Windows.Forms.NumericUpDown m_value;
    }
}
