using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Waits for an out-of-band approval (push, email link, phone call) while the request runs on a
    /// background worker. Closes with OK and Response, Abort and Exception, or Cancel.
    /// </summary>
    public class PendingDialog : Form
    {
        private readonly Func<Response> m_request;
        private BackgroundWorker m_worker;

        public PendingDialog(string message, Func<Response> f, string title)
        {
            m_request = f;
            Text = string.IsNullOrWhiteSpace(title) ? "Multi-factor authentication" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 130);
            var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(336, 50) };
            var progress = new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 65), Size = new Size(336, 20) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 95) };
            Controls.AddRange(new Control[] { label, progress, cancel });
            CancelButton = cancel;
        }

        public Response Response { get; private set; }

        public Exception Exception { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            UseWaitCursor = true;
            m_worker = new BackgroundWorker();
            m_worker.DoWork += (s, a) => a.Result = m_request();
            m_worker.RunWorkerCompleted += (s, a) =>
            {
                UseWaitCursor = false;
                if (IsDisposed || DialogResult == DialogResult.Cancel)
                    return;
                if (a.Error != null)
                {
                    Exception = a.Error;
                    DialogResult = DialogResult.Abort;
                }
                else
                {
                    Response = a.Result as Response;
                    DialogResult = DialogResult.OK;
                }
            };
            m_worker.RunWorkerAsync();
        }
    }
}
