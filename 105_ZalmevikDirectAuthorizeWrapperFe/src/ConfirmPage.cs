using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// Lists the pending features under their parents and asks whether the server may restart
    /// by itself. Next starts the commit.
    /// </summary>
    internal class ConfirmPage : WizardPage
    {
        private WindowsFeatureManagerModel m_model;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_desc;
        private CheckBox m_cbRestart;
        private TreeView m_features;
        private IContainer components = null;

        public ConfirmPage(WindowsFeatureManagerModel model)
        {
            InitializeComponent();
            m_model = model;
        }

        public void UpdateOnWizardType()
        {
            Title = m_model.Action == ActionType.Add ? Resources.ConfirmPageTitleAdd : Resources.ConfirmPageTitleRemove;
            m_desc.Text = m_model.Action == ActionType.Add ? Resources.ConfirmPageDescAdd : Resources.ConfirmPageDescRemove;
        }

        private void ConfirmPage_PageActive(object sender, Wizard.WizardEventArgs args)
        {
            m_features.BeginUpdate();
            try
            {
                m_features.Nodes.Clear();
                var root = new TreeNode();
                var cache = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
                Log.Information("Features to {0}:", m_model.Action == ActionType.Add ? "install" : "remove");
                foreach (var feature in m_model.GetPendingFeatures())
                {
                    Log.Information(" - {0}", feature.DisplayName);
                    m_model.BuildSummaryTree(root, cache, feature.Name, feature.DisplayName);
                }
                while (root.Nodes.Count > 0)
                {
                    TreeNode node = root.Nodes[0];
                    root.Nodes.RemoveAt(0);
                    m_features.Nodes.Add(node);
                }
                m_features.ExpandAll();
            }
            finally
            {
                m_features.EndUpdate();
            }
            m_cbRestart.Checked = m_model.RestartIfRequired;
        }

        private void m_cbRestart_CheckedChanged(object sender, EventArgs e)
        {
            m_model.RestartIfRequired = m_cbRestart.Checked;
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
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.m_desc = new Label();
            this.m_cbRestart = new CheckBox();
            this.m_features = new TreeView();
            this.m_mainPanel.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_headerTitle
            // 
            this.m_headerTitle.Size = new Size(248, 20);
            this.m_headerTitle.Text = "Confirm installation selections";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_desc, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_cbRestart, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_features, 0, 4);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 3F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(542, 285);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_desc
            // 
            this.m_desc.AutoSize = true;
            this.m_desc.Location = new Point(0, 0);
            this.m_desc.Margin = new Padding(0);
            this.m_desc.Name = "m_desc";
            this.m_desc.TabIndex = 0;
            this.m_desc.Text = "To install the following roles, role services, or features on selected server, click Install";
            // 
            // m_cbRestart
            // 
            this.m_cbRestart.AutoSize = true;
            this.m_cbRestart.Name = "m_cbRestart";
            this.m_cbRestart.TabIndex = 1;
            this.m_cbRestart.Text = Resources.ConfirmPageConfirmRestart;
            this.m_cbRestart.CheckedChanged += new EventHandler(this.m_cbRestart_CheckedChanged);
            // 
            // m_features
            // 
            this.m_features.Dock = DockStyle.Fill;
            this.m_features.Name = "m_features";
            this.m_features.ShowLines = false;
            this.m_features.ShowPlusMinus = false;
            this.m_features.TabIndex = 2;
            // 
            // ConfirmPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "ConfirmPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Confirm installation selections";
            this.PageActive += new Wizard.WizardEventHandler(this.ConfirmPage_PageActive);
            this.m_mainPanel.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
