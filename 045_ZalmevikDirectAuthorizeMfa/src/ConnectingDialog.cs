using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Shows "Connecting..." while the request runs on a background worker. Closes with OK when it
    /// returns, Abort and Exception when it throws, or Cancel (which cancels the source).
    /// </summary>
    public class ConnectingDialog : Form
    {
        private readonly Func<CancellationTokenSource, bool> m_request;
        private readonly CancellationTokenSource m_source;
        private BackgroundWorker m_worker;

        public ConnectingDialog(Func<CancellationTokenSource, bool> f, string title, CancellationTokenSource source)
        {
            m_request = f;
            m_source = source;
            Text = string.IsNullOrWhiteSpace(title) ? "Multi-factor authentication" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 110);
            var label = new Label { Text = "Connecting...", Location = new Point(12, 12), AutoSize = true };
            var progress = new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 40), Size = new Size(296, 20) };
            var cancel = new Button { Text = "Cancel", Location = new Point(233, 75) };
            cancel.Click += (s, e) => { m_source.Cancel(); DialogResult = DialogResult.Cancel; };
            Controls.AddRange(new Control[] { label, progress, cancel });
            CancelButton = cancel;
        }

        public Exception Exception { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            UseWaitCursor = true;
            m_worker = new BackgroundWorker();
            m_worker.DoWork += (s, a) => a.Result = m_request(m_source);
            m_worker.RunWorkerCompleted += (s, a) =>
            {
                UseWaitCursor = false;
                if (DialogResult == DialogResult.Cancel)
                    return;
                if (a.Error != null)
                {
                    Exception = a.Error;
                    DialogResult = DialogResult.Abort;
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }
            };
            m_worker.RunWorkerAsync();
        }
    }
}
