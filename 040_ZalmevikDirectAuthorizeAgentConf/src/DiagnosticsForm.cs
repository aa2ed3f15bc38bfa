/*
 * Shows the output of a diagnostics run in a read-only text box while the run continues on a
 * background worker. OnLoad starts the worker, and WorkerDoWork runs Diagnostics with a
 * CancellationToken built from that worker. Each reported message goes into a shared queue, and
 * once 100 are waiting, a batch is sent through ReportProgress to be appended. When the worker
 * completes, any leftover messages are flushed, followed by an error or a completion line. Closing
 * the form during a run asks for confirmation, detaches the UI handlers and requests cancellation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// Diagnostic message event args
    /// </summary>
    class DiagnosticsMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message text</param>
        public DiagnosticsMessageEventArgs(string message)
        {
            // Holds one message exactly as the diagnostics code reported it; line breaks are
            // converted later, in DiagnosticsMessageReported.
            Message = message;
        }

        /// <summary>
        /// Get the message text.
        /// </summary>
        public string Message { get; private set; }
    }

    /// <summary>
    /// Diagnostics window
    /// </summary>
    public class DiagnosticsForm : Form
    {
        /// <summary>
        /// Created in OnLoad; the handlers compare their sender against this field and ignore
        /// events from any other worker.
        /// </summary>
        private BackgroundWorker m_worker;
        /// <summary>
        /// Number of queued messages that triggers a progress report, and also the most that one
        /// GetMessages call removes.
        /// </summary>
        private const int BATCH_SIZE = 100;
        private System.Windows.Forms.TextBox m_resultTextBox;
        /// <summary>
        /// Shared between the thread that reports diagnostics messages and the UI handlers that
        /// drain it, hence a concurrent queue.
        /// </summary>
        private ConcurrentQueue<string> m_batchMessages = new ConcurrentQueue<string>();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DiagnosticsForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The worker is built on load instead of in the constructor, so the run begins only
            // once the form is being shown.
            m_worker = new BackgroundWorker();
            m_worker.WorkerReportsProgress = true;
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += WorkerDoWork;
            m_worker.ProgressChanged += WorkerProgressChanged;
            m_worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
            m_worker.RunWorkerAsync();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (m_worker != null && m_worker.IsBusy)
            {
                // Only a busy worker triggers the prompt; any answer other than Yes keeps the form
                // open and leaves the run going.
                if (MessageBox.ShowQuestion(Properties.Resources.CONFIRM_DIAGNOSTICS_EXIT)
                    != System.Windows.Forms.DialogResult.Yes)
                {
                    e.Cancel = true;
                }
                else
                {
                    // The handlers are detached before cancelling, so progress or completion
                    // events that arrive after the form closes never write to its text box.
                    m_worker.ProgressChanged -= WorkerProgressChanged;
                    m_worker.RunWorkerCompleted -= WorkerRunWorkerCompleted;
                    m_worker.CancelAsync();
                }
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            HelpUtils.ShowHelp(this, @"DZ_WinAgent_D_Diagnostics.html");
            hevent.Handled = true;
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker) sender;
            // A worker that is not the current m_worker does nothing.
            if (worker != m_worker) return;

            CancellationToken cancellationToken = new CancellationToken(worker);
            Diagnostics diagnostics = new Diagnostics();
            diagnostics.MessageReported += DiagnosticsMessageReported;
            try
            {
                diagnostics.Run(cancellationToken, true);
            }
            catch (OperationCanceledException)
            {
                // A cancelled run is marked as cancelled rather than failed, so the completed
                // handler writes neither an error nor "Done.".
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Add the message into the batch queue.
        /// </summary>
        /// <param name="message">message text</param>
        /// <returns>the current number of the message  in the batch queue</returns>
        private int AddMessage(string message)
        {
            m_batchMessages.Enqueue(message);
            // The count is read after enqueueing, so it includes the new message;
            // DiagnosticsMessageReported uses it to decide when to send a batch.
            return m_batchMessages.Count;
        }

        private string[] GetMessages()
        {
            var messages = new List<string>();
            // Stops at BATCH_SIZE items or when the queue is empty, whichever comes first; a
            // failed TryDequeue just uses up one pass of the loop.
            for (int i = 0; i < BATCH_SIZE && m_batchMessages.Count > 0; i++)
            {
                string msg;
                if (m_batchMessages.TryDequeue(out msg))
                {
                    messages.Add(msg);
                }
            }

            return messages.ToArray();
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
           var messages = e.UserState as string[];
           AppendMessages(messages);
        }

        /// <summary>
        /// Append the messages to the output
        /// </summary>
        /// <param name="messages">message array</param>
        private void AppendMessages(string[] messages)
        {
            // An empty batch writes nothing to the text box.
            if (messages.Length > 0)
            {
                WriteMessages(messages);
            }
        }

        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            if (worker != m_worker) return;

            // Flushes messages that never reached the batch threshold; for example, after 250
            // messages, two batches of 100 were reported and these last 50 are written here.
            AppendMessages(GetMessages());
            if (e.Error != null)
            {
                WriteMessage(@"Diagnose the Zalmevik Agent for Windows error:");
                WriteMessage(e.Error.Message);
            }
            else if (!e.Cancelled)
            {
                WriteMessage("\nDone.");
            }
            // Moves the caret back to the start, so the results are shown from the top.
            m_resultTextBox.SelectionStart = 0;
            m_resultTextBox.ScrollToCaret();
        }

        private void DiagnosticsMessageReported(object sender, DiagnosticsMessageEventArgs e)
        {
            if (m_worker != null)
            {
                // Each message gets platform line breaks and a trailing newline here, so
                // WriteMessages can append it unchanged. With 99 messages queued, the 100th makes
                // AddMessage return 100, and that batch of 100 is sent as the progress user state.
                if (AddMessage(e.Message.Replace("\n", Environment.NewLine) + Environment.NewLine) < BATCH_SIZE) return;
                m_worker.ReportProgress(0, GetMessages());
            }
        }

        private void WriteMessage(string message)
        {
            if (message != null)
            {
                // Unlike WriteMessages, this takes raw text, so it converts the line breaks and
                // adds the trailing newline itself.
                m_resultTextBox.AppendText(message.Replace("\n", Environment.NewLine));
                m_resultTextBox.AppendText(Environment.NewLine);
            }
        }

        private void WriteMessages(string[] messages)
        {
            if (messages != null)
            {
                foreach (string message in messages)
                {
                    m_resultTextBox.AppendText(message);
                }
            }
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagnosticsForm));
            this.m_resultTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_resultTextBox
            // 
            this.m_resultTextBox.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.m_resultTextBox, "m_resultTextBox");
            this.m_resultTextBox.Name = "m_resultTextBox";
            this.m_resultTextBox.ReadOnly = true;
            // 
            // DiagnosticsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_resultTextBox);
            this.Name = "DiagnosticsForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
