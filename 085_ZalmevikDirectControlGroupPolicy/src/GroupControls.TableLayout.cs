using System.Windows.Forms;
using System.Xml;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// The UI table layout control: its fields and labels flow left to right and wrap at the
    /// panel's maximum width, so a label stands on the same line as the field after it.
    /// </summary>
    internal class TableLayout : System.Windows.Forms.UserControl
    {
        protected System.Windows.Forms.FlowLayoutPanel panel;

        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;
        protected Script m_commonScript;

        public TableLayout(XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
        {
            InitializeComponent();

            m_node = node;
            m_nsmgr = nsmgr;
            m_commonScript = commonScript;
        }

        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.Name = "panel";
            this.panel.TabIndex = 0;
            this.panel.WrapContents = true;
            // 
            // TableLayout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panel);
            this.Name = "TableLayout";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected void AddControl(Control control)
        {
            panel.Controls.Add(control);
        }
    }
}
