using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
    /// <summary>
    /// A small modal window that runs a background task while showing a status line and a busy
    /// bar. The task starts when the window is shown, and the window closes when it completes;
    /// Cancel asks the task to stop (the task sees CancellationPending on its worker, the sender
    /// of DoWork).
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly BackgroundWorker m_worker = new BackgroundWorker();
        private readonly Label m_statusLabel = new Label();
        private readonly ProgressBar m_progressBar = new ProgressBar();
        private readonly Button m_cancelButton = new Button();

        public ProgressForm() : this(null)
        {
        }

        public ProgressForm(string title)
        {
            Text = title ?? Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 100);

            m_statusLabel.SetBounds(12, 12, 336, 20);
            m_statusLabel.AutoEllipsis = true;
            m_progressBar.SetBounds(12, 38, 336, 18);
            m_progressBar.Style = ProgressBarStyle.Marquee;
            m_cancelButton.SetBounds(273, 66, 75, 23);
            m_cancelButton.Text = "Cancel";
            m_cancelButton.Click += (sender, e) =>
            {
                m_cancelButton.Enabled = false;
                m_worker.CancelAsync();
            };
            Controls.AddRange(new Control[] { m_statusLabel, m_progressBar, m_cancelButton });

            m_worker.WorkerSupportsCancellation = true;
            AddCompletedHandler(null);
        }

        /// <summary>
        /// The line shown above the busy bar; set it from the UI thread.
        /// </summary>
        public string StatusText
        {
            get { return m_statusLabel.Text; }
            set { m_statusLabel.Text = value; }
        }

        /// <summary>
        /// The task; its sender is the BackgroundWorker that runs it.
        /// </summary>
        public event DoWorkEventHandler DoWork
        {
            add { m_worker.DoWork += value; }
            remove { m_worker.DoWork -= value; }
        }

        /// <summary>
        /// Raised on the UI thread when the task has ended (Error and Cancelled tell how).
        /// </summary>
        public event RunWorkerCompletedEventHandler RunWorkerCompleted
        {
            add { AddCompletedHandler(value); }
            remove { m_worker.RunWorkerCompleted -= value; }
        }

        private RunWorkerCompletedEventHandler m_closeHandler;

        private void AddCompletedHandler(RunWorkerCompletedEventHandler value)
        {
            // Keep the closing handler last so every caller's handler runs first.
            if (m_closeHandler == null)
            {
                m_closeHandler = (sender, e) => Close();
            }
            m_worker.RunWorkerCompleted -= m_closeHandler;
            if (value != null)
            {
                m_worker.RunWorkerCompleted += value;
            }
            m_worker.RunWorkerCompleted += m_closeHandler;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!m_worker.IsBusy)
            {
                m_worker.RunWorkerAsync();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_worker.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
