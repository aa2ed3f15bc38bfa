/*
 * Shows one routine: its name, a spinner with a details link while it runs, a read-only progress
 * box, and afterwards a success, fail or info link with an optional result message. Progress text
 * and exceptions are kept in the panel so GetLog can rebuild a plain-text report. GetLog decides
 * the outcome from which result label is visible, so it reports one only after SetResult. Clicking
 * any link toggles the progress box and raises DetailsRequested so the owner can collapse the
 * other panels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Cloud.Tools.ConnectionTest.Gui.Properties;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    public partial class RoutinePanel: UserControl
    {
        /// <summary>
        /// Consecutive messages with the same non-null id share one line.
        /// </summary>
        private string m_lastMessageId;
        private StringBuilder m_progressHistory = new StringBuilder();
        private List<Exception> m_exceptions = new List<Exception>();

        public RoutinePanel()
        {
            InitializeComponent();
        }

        public string Description
        {
            get { return m_nameLabel.Text; }
            set { m_nameLabel.Text = value; }
        }

        public string ProgressHistory
        {
            get { return m_progressHistory.ToString(); }
        }

        public event EventHandler DetailsRequested;

        /// <summary>
        /// Example: ("a","x") then ("a","y") gives "x y"; a following ("b","z") starts a new line.
        /// A null id always starts a new line. The whole history is copied into the box each time
        /// and scrolled to its end.
        /// </summary>
        public void SetProgress(string id, ProgressLevel level, string message)
        {
            if (id != null && m_lastMessageId == id)
            {
                m_progressHistory.Append(" ");
            }
            else
            {
                if (m_progressHistory.Length > 0)
                {
                    m_progressHistory.AppendLine();
                }
            }

            m_progressHistory.Append(message);
            m_progress.Text = m_progressHistory.ToString();
            m_progress.SelectionStart = m_progress.Text.Length;
            m_progress.ScrollToCaret();

            m_lastMessageId = id;
        }

        /// <summary>
        /// Hides the progress box and spinner. Issues, and any unlisted value, shows the fail link.
        /// A null or empty message hides the result label.
        /// </summary>
        public void SetResult(CheckRoutineResult result, string message = null)
        {
            m_progress.Visible = false;
            m_progressPanel.Visible = false;

            switch (result)
            {
                case CheckRoutineResult.Skipped:
                    m_infoLabel.Visible = true;
                    break;

                case CheckRoutineResult.Success:
                    m_successLabel.Visible = true;
                    break;

                case CheckRoutineResult.Issues:
                default:
                    m_failLabel.Visible = true;
                    break;
            }
            m_result.Visible = !string.IsNullOrEmpty(message);
            m_result.Text = message;
        }

        private void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The details link is visible only while the progress box is hidden.
            m_progress.Visible = !m_progress.Visible;
            m_detailsLabel.Visible = !m_progress.Visible;
            DetailsRequested?.Invoke(this, EventArgs.Empty);
        }

        public void HideDetails()
        {
            m_progress.Visible = false;
            m_detailsLabel.Visible = true;
        }

        public void LogExceptions(IEnumerable<Exception> exceptions)
        {
            if (exceptions != null)
            {
                m_exceptions.AddRange(exceptions);
            }
        }

        /// <summary>
        /// Splitting on '\n' and trimming removes the '\r' left by AppendLine's line ends. An empty
        /// history still yields one indented blank line.
        /// </summary>
        public string GetLog()
        {
            var builder = new StringBuilder();
            builder.AppendLine(m_nameLabel.Text);
            var lines = m_progressHistory.ToString().Split('\n');
            foreach (var line in lines)
            {
                builder.AppendLine("  " + line.Trim());
            }

            if (m_successLabel.Visible)
            {
                builder.AppendLine("Test succeeded.");
            }

            if (m_failLabel.Visible)
            {
                builder.AppendLine("Test failed.");
            }

            if (m_result.Visible)
            {
                builder.AppendLine(m_result.Text);
            }

            foreach (var ex in m_exceptions)
            {
                builder.AppendLine("===== Exception =====");
                builder.AppendLine(ex.ToString());
                builder.AppendLine("=====================");
            }
            return builder.ToString();
        }

    }
}
