/*
 * Shows one diagnostic test as a row with a title, one status label out of six, and a read-only
 * message log that is collapsed by default. Clicking the header icon expands or collapses the log
 * and swaps the arrow image. While the log is visible its height tracks its line count. Worker is
 * only stored here, never read.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public partial class DiagnosticsTestPanel : UserControl
    {
        public enum State
        {
            Success,
            NotApplicable,
            Warning,
            Failure,
            Progress,
            NotStart
        }

        private State m_current;
        public DiagnosticsTestPanel()
        {
            InitializeComponent();
            // Starts collapsed, so the log is hidden and the icon points right.
            SetExpand(false);
            CurrentState = State.NotStart;
        }

        public string Title
        {
            get
            {
                return m_nameLabel.Text;
            }

            set
            {
                m_nameLabel.Text = value;
            }
        }

        public State CurrentState
        {
            get
            {
                return m_current;
            }
            set
            {
                // Hides every status label except the one matching value, so any defined State
                // shows exactly one label. Suspending layout makes the panel lay out once instead
                // of once per label.
                m_resultPanel.SuspendLayout();
                m_successLabel.Visible = value == State.Success;
                m_notApplicableLabel.Visible = value == State.NotApplicable;
                m_failureLabel.Visible = value == State.Failure;
                m_warningLabel.Visible = value == State.Warning;
                m_progressLabel.Visible = value == State.Progress;
                m_notStartLabel.Visible = value == State.NotStart;
                m_current = value;
                m_resultPanel.ResumeLayout(false);
                m_resultPanel.PerformLayout();
            }
        }

        public AbstractTestCaseTask.RunningTask Worker { get; set; }

        public void AddMessage(string mesg)
        {
            // Each message ends with a newline. The box is resized even when collapsed, so it is
            // already sized when expanded.
            m_progress.Text += mesg + Environment.NewLine;
            ResizeProgressBox();
        }

        private void SetExpand(bool expand)
        {
            TabStop = expand;
            m_progress.Visible = expand;
            m_expandIcon.Image = expand ? Resources.navigate_down : Resources.navigate_right;
            if (m_progress.Visible)
            {
                ResizeProgressBox();
            }
        }

        private void ResizeProgressBox()
        {
            // Border height is outer height minus client height, for example 50 - 46 = 4.
            var height = m_progress.Height - m_progress.ClientSize.Height;
            // Counts wrapped lines, not just newlines. With 3 lines, a 13px font and a border of
            // 4, the height is 39 + 5 + 4 = 48, which is raised to the 50 minimum.
            var lines = m_progress.GetLineFromCharIndex(m_progress.TextLength) + 1;
            var padding = 5;
            m_progress.Height = Math.Max(
                                m_progress.Font.Height * lines + padding + height,
                                m_progress.MinimumSize.Height);
        }

        private void m_expandIcon_Click(object sender, EventArgs e)
        {
            m_expandIcon.Focus();
            SetExpand(!m_progress.Visible);
        }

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
    }
}
