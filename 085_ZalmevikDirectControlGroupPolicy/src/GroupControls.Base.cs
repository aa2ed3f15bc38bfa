/*
 * Builds a titled, auto-sizing frame for one XML element. The constructor first creates a group
 * box that holds a top-down flow panel. It then stores the element, the namespace manager and the
 * shared script, and takes the caption from the element's text. The flow panel is exposed to
 * subclasses as the place to stack child controls. Both the panel and the frame grow and shrink
 * with their contents.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;


namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	/// <summary>
	/// Summary description for GroupBox.
	/// </summary>
	internal class GroupBox : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.GroupBox gpBox;
        protected System.Windows.Forms.FlowLayoutPanel panel;

        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;
        protected Script m_commonScript;

		public GroupBox(System.Xml.XmlElement node, System.Xml.XmlNamespaceManager nsmgr, Script commonScript)
		{
			InitializeComponent();

			m_node = node;
			m_nsmgr = nsmgr;
			m_commonScript = commonScript;

			InitializeUIControls();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.gpBox = new System.Windows.Forms.GroupBox();
            this.panel = new System.Windows.Forms.FlowLayoutPanel();
            this.gpBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // gpBox
            // 
            this.gpBox.AutoSize = true;
            this.gpBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gpBox.Controls.Add(this.panel);
            this.gpBox.Location = new System.Drawing.Point(0, 0);
            this.gpBox.Margin = new System.Windows.Forms.Padding(0);
            this.gpBox.Name = "gpBox";
            this.gpBox.Padding = new System.Windows.Forms.Padding(9);
            this.gpBox.Size = new System.Drawing.Size(18, 31);
            this.gpBox.TabIndex = 0;
            this.gpBox.TabStop = false;
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.panel.Location = new System.Drawing.Point(9, 22);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(0, 0);
            this.panel.TabIndex = 0;
            this.panel.WrapContents = false;
            // 
            // GroupBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.gpBox);
            this.Name = "GroupBox";
            this.Size = new System.Drawing.Size(18, 31);
            this.gpBox.ResumeLayout(false);
            this.gpBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Initialization
        private void InitializeUIControls()
        {
            string text = Loader.GetTextAttribute(m_node, m_nsmgr);
            // A missing or empty text leaves the caption at its designer default, which is blank.
            if (text != null && text.Length > 0)
            {
                gpBox.Text = text;
            }
        }
        #endregion
    }
}
