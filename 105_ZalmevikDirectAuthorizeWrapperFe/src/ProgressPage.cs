using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// Runs the commit when shown and moves on to the result page when it ends. Neither Back nor
    /// Next is available meanwhile.
    /// </summary>
    internal class ProgressPage : WizardPage
    {
        private WindowsFeatureManagerModel m_model;
        private bool m_isCommitting;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_status;
        private ProgressBar m_progress;
        private IContainer components = null;

        public ProgressPage(WindowsFeatureManagerModel model)
        {
            InitializeComponent();
            m_model = model;
            m_model.CommitProgressChanged += ModelCommitProgressChanged;
            m_model.CommitFinished += ModelCommitFinished;
        }

        public new WindowsFeatureWizard Wizard
        {
            get { return (WindowsFeatureWizard)base.Wizard; }
        }

        public override bool IsValid
        {
            get { return !m_isCommitting; }
        }

        public void UpdateOnWizardType()
        {
            Title = m_model.Action == ActionType.Add ? Resources.ProgressPageTitleAdd : Resources.ProgressPageTitleRemove;
        }

        private void ProgressPage_PageActive(object sender, Wizard.WizardEventArgs args)
        {
            // The commit cannot be taken back.
            PreviousPage = null;
            Wizard.VisibleXButton = false;
            m_isCommitting = true;
            m_status.Text = Resources.ProgressPageCheckingUncommitedFeatures;
            m_progress.Style = ProgressBarStyle.Marquee;
            StateChangedHandler(sender, args);
            m_model.StartCommit();
        }

        private void ModelCommitProgressChanged(object sender, CommitProgressChangedEventArgs e)
        {
            m_status.Text = e.Description;
            if (e.Percent >= 0)
            {
                m_progress.Style = ProgressBarStyle.Continuous;
                m_progress.Value = Math.Min(e.Percent, m_progress.Maximum);
            }
        }

        private void ModelCommitFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            m_isCommitting = false;
            m_progress.Style = ProgressBarStyle.Continuous;
            m_progress.Value = m_progress.Maximum;
            Wizard.VisibleXButton = true;
            Log.Information("Commit finished, show the results");
            Wizard.StepNext();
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
            this.m_status = new Label();
            this.m_progress = new ProgressBar();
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
            this.m_headerTitle.Text = "Installation Progress";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_status, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_progress, 0, 2);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(542, 285);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_status
            // 
            this.m_status.AutoSize = true;
            this.m_status.Margin = new Padding(0);
            this.m_status.Name = "m_status";
            this.m_status.TabIndex = 0;
            // 
            // m_progress
            // 
            this.m_progress.Dock = DockStyle.Fill;
            this.m_progress.Name = "m_progress";
            this.m_progress.Size = new Size(536, 20);
            this.m_progress.TabIndex = 1;
            // 
            // ProgressPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "ProgressPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Installation Progress";
            this.PageActive += new Wizard.WizardEventHandler(this.ProgressPage_PageActive);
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
