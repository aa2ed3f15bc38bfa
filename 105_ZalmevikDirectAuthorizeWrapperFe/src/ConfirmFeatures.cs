using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// Asks the user to confirm that installing (or removing) a feature also installs (or
    /// removes) the features shown in the tree. OK confirms.
    /// </summary>
    internal class ConfirmFeatures : Form
    {
        private Label m_header;
        private Label m_desc;
        private TreeView m_dependents;
        private Button m_ok;
        private Button m_cancel;
        private IContainer components = null;

        public ConfirmFeatures(bool isAdd, WindowsFeature feature, TreeNode dependentTree)
        {
            InitializeComponent();
            Text = isAdd ? Resources.ConfirmFeaturesTitleAdd : Resources.ConfirmFeaturesTitleRemove;
            m_header.Text = string.Format("{0}: {1}", isAdd ? Resources.ConfirmFeaturesHeaderAdd : Resources.ConfirmFeaturesHeaderRemove, feature.DisplayName);
            m_desc.Text = isAdd ? Resources.ConfirmFeaturesDescAdd : Resources.ConfirmFeaturesDescRemove;
            m_ok.Text = isAdd ? Resources.ConfirmFeaturesButtonAdd : Resources.ConfirmFeaturesButtonRemove;
            foreach (TreeNode node in dependentTree.Nodes)
            {
                m_dependents.Nodes.Add((TreeNode)node.Clone());
            }
            m_dependents.ExpandAll();
        }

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
            this.m_header = new Label();
            this.m_desc = new Label();
            this.m_dependents = new TreeView();
            this.m_ok = new Button();
            this.m_cancel = new Button();
            this.SuspendLayout();
            // 
            // m_header
            // 
            this.m_header.AutoSize = true;
            this.m_header.Font = new Font(this.Font, FontStyle.Bold);
            this.m_header.Location = new Point(12, 12);
            this.m_header.Name = "m_header";
            this.m_header.TabIndex = 0;
            // 
            // m_desc
            // 
            this.m_desc.Location = new Point(12, 36);
            this.m_desc.Name = "m_desc";
            this.m_desc.Size = new Size(410, 30);
            this.m_desc.TabIndex = 1;
            // 
            // m_dependents
            // 
            this.m_dependents.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_dependents.Location = new Point(12, 72);
            this.m_dependents.Name = "m_dependents";
            this.m_dependents.ShowLines = false;
            this.m_dependents.ShowPlusMinus = false;
            this.m_dependents.Size = new Size(410, 200);
            this.m_dependents.TabIndex = 2;
            // 
            // m_ok
            // 
            this.m_ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_ok.DialogResult = DialogResult.OK;
            this.m_ok.Location = new Point(266, 284);
            this.m_ok.Name = "m_ok";
            this.m_ok.Size = new Size(75, 23);
            this.m_ok.TabIndex = 3;
            // 
            // m_cancel
            // 
            this.m_cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_cancel.DialogResult = DialogResult.Cancel;
            this.m_cancel.Location = new Point(347, 284);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new Size(75, 23);
            this.m_cancel.TabIndex = 4;
            this.m_cancel.Text = "Cancel";
            // 
            // ConfirmFeatures
            // 
            this.AcceptButton = this.m_ok;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_cancel;
            this.ClientSize = new Size(434, 319);
            this.Controls.Add(this.m_header);
            this.Controls.Add(this.m_desc);
            this.Controls.Add(this.m_dependents);
            this.Controls.Add(this.m_ok);
            this.Controls.Add(this.m_cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmFeatures";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
