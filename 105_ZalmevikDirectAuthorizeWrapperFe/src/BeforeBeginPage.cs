using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// First page: the user chooses whether to add or to remove roles and features. The choice
    /// is the model's Action, which the following pages read.
    /// </summary>
    internal class BeforeBeginPage : WizardPage
    {
        private WindowsFeatureManagerModel m_model;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_desc;
        private RadioButton m_rbAdd;
        private RadioButton m_rbRemove;
        private IContainer components = null;

        public BeforeBeginPage(WindowsFeatureManagerModel model)
        {
            InitializeComponent();
            m_model = model;
            m_rbAdd.Checked = m_model.Action == ActionType.Add;
            m_rbRemove.Checked = m_model.Action == ActionType.Remove;
        }

        private void ActionCheckedChanged(object sender, EventArgs e)
        {
            if (m_model == null || !((RadioButton)sender).Checked)
                return;
            m_model.Action = m_rbAdd.Checked ? ActionType.Add : ActionType.Remove;
            Log.Information("Wizard action: {0}", m_model.Action);
            StateChangedHandler(sender, e);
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
            this.m_rbAdd = new RadioButton();
            this.m_rbRemove = new RadioButton();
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
            this.m_headerTitle.Text = "Before You Begin";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_desc, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_rbAdd, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_rbRemove, 0, 3);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(542, 285);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_desc
            // 
            this.m_desc.AutoSize = true;
            this.m_desc.Location = new Point(0, 0);
            this.m_desc.Margin = new Padding(0);
            this.m_desc.MaximumSize = new Size(540, 0);
            this.m_desc.Name = "m_desc";
            this.m_desc.TabIndex = 0;
            this.m_desc.Text = "This wizard installs or removes roles, role services, and features on this server. Choose what to do, then click Next.";
            // 
            // m_rbAdd
            // 
            this.m_rbAdd.AutoSize = true;
            this.m_rbAdd.Name = "m_rbAdd";
            this.m_rbAdd.TabIndex = 1;
            this.m_rbAdd.TabStop = true;
            this.m_rbAdd.Text = "&Add roles and features";
            this.m_rbAdd.CheckedChanged += new EventHandler(this.ActionCheckedChanged);
            // 
            // m_rbRemove
            // 
            this.m_rbRemove.AutoSize = true;
            this.m_rbRemove.Name = "m_rbRemove";
            this.m_rbRemove.TabIndex = 2;
            this.m_rbRemove.Text = "&Remove roles and features";
            this.m_rbRemove.CheckedChanged += new EventHandler(this.ActionCheckedChanged);
            // 
            // BeforeBeginPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "BeforeBeginPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Before You Begin";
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
