/*
 * Opens a read-only window that shows collector diagnostic text arriving over a named pipe. Load
 * starts a LoadInformationThread worker and blocks on m_pipeReady until the server pipe exists or
 * its creation has failed. The worker reads lines until the pipe reports no more and passes each
 * one as a ProgressData progress report, which LoadInfoProgress appends to the box. A creation
 * failure is rethrown as an ApplicationException, and LoadInfoCompleted shows any Error it
 * receives. Closing during a run asks first; on Yes the form detaches its handlers, stops the
 * worker and calls Diagnose.KillCollectorDiagnostics.
 */
using System;
using Zalmevik.Garratia.Windows.Threading;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Core.NamedPipe;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Configuration.Dialogs
{
    public partial class DiagnoseCollector : Form
    {
        public DiagnoseCollector()
        {
            InitializeComponent();
        }

        private void WriteMessage(string str)
        {
            // Converts each bare \n to \r\n, which the multiline TextBox needs before it will show
            // a line break.
            m_resultTextBox.Text += str.Replace("\n", "\r\n");
        }

        /// <summary>
        /// Blocks the UI thread until the worker has created the pipe or failed to, so the sender of the
        /// diagnostic text finds the pipe already listening once the form is shown.
        /// </summary>
        private void ViewCollectorDiagnostics_Load(object sender, EventArgs e)
        {
            m_thread = new LoadInformationThread();
            m_thread.ProgressChanged += new EventHandler<LoadInformationThread.ProgressChangedEventArgs>(this.LoadInfoProgress);
            m_thread.Completed += new EventHandler<LoadInformationThread.CompletedEventArgs>(this.LoadInfoCompleted);
            m_thread.Start(this, m_pipeReady);
            m_pipeReady.WaitOne();
        }

        /// <summary>
        /// Displays messages as they are reported.
        /// </summary>
        private void LoadInfoProgress(object sender, LoadInformationThread.ProgressChangedEventArgs e)
        {
            // One progress event can carry several items, and they are appended in order.
            foreach (LoadInformationThread.ProgressData item in e.ProgressObjects)
                WriteMessage(item.Message);
        }

        /// <summary>
        /// Displays errors as they are reported.
        /// </summary>
        private void LoadInfoCompleted(object sender, LoadInformationThread.CompletedEventArgs e)
        {
            // A null Error means the run ended without an exception, including a normal pipe
            // close, and nothing extra is written.
            if (e.Error != null)
            {
                WriteMessage(Resources.DIAGNOSE_ERROR_COLLECTOR);
                WriteMessage(e.Error.Message);
            }
        }

        private partial class LoadInformationThread : WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData>
        {
            /// <summary>
            /// The run hands on no result: its output goes out as progress.
            /// </summary>
            internal class ResultData
            {
            }

            public LoadInformationThread()
                : base()
            {
            }

            protected override void Run(params object[] arguments)
            {
                // Run expects the pipe-ready event as its first argument.
                ManualResetEvent pipeReady = (ManualResetEvent)arguments[0];

                UpdateInterval = 0;
                bool pipeCreated = false;
                try
                {
                    // The using block closes the pipe on every exit from the loop, including the
                    // early return on a stop request.
                    using (ServerPipeConnection serverPipe = new ServerPipeConnection(Resources.DIAGNOSE_PIPE_NAME_COLLECTOR, 4096u, 0u, 4096, true))
                    {
                        Log.Verbose("[Server] Pipe created {0}", serverPipe.GetHashCode());
                        pipeCreated = true;
                        pipeReady.Set();

                        serverPipe.Connect();
                        Log.Verbose("[Server] Pipe connection established");

                        string line;
                        // A null from Read ends the loop normally. A stop request is checked only
                        // between lines, so the worker stays in Read until the next line arrives.
                        while ((line = serverPipe.Read()) != null)
                        {
                            if (IsCancellationPending)
                            {
                                return;
                            }
                            WriteMessage(line);
                        }
                    }
                }
                catch (NamedPipeIOException exception)
                {
                    if (pipeCreated == false)
                    {
                        Log.Error(Resources.STRING_CREATE_NAME_PIPE_ERROR, exception);
                        // Releases the form's Load handler so the error can be shown.
                        pipeReady.Set();
                        // The original pipe exception is kept as InnerException. The outer message
                        // is what LoadInfoCompleted prints after DIAGNOSE_ERROR_COLLECTOR when it
                        // arrives as e.Error.
                        throw new ApplicationException(Resources.DIAGNOSE_COLLECTOR_PROGRAM_IS_RUNNING, exception);
                    }
                    else
                    {
                        Log.Trace(Resources.STRING_STOP_RECEIVE_MESSAGE, exception.ToString());
                    }
                }
                // Reached after a normal close or a traced I/O error, this records whether a stop
                // had been requested by then.
                IsCancelled = IsCancellationPending;
            }

            private void WriteMessage(string msg)
            {
                // Lines that arrive after a stop request are dropped instead of being reported.
                if (!IsCancellationPending)
                {
                    m_data = new ProgressData(msg);
                    ReportProgress(m_data);
                }
            }

            protected override string Name
            {
                get
                {
                    return "Collector diagnostics display thread.";
                }
            }

            /// <summary>
            /// Carries one received line to the form, and is set only through its constructor.
            /// </summary>
            internal struct ProgressData
            {
                private string m_msg;

                public string Message
                {
                    get { return m_msg; }
                }

                public ProgressData(string msg)
                {
                    m_msg = msg;
                }
            }

            private ProgressData m_data;
        }

        private void DiagnoseCollector_FormClosing(object sender, FormClosingEventArgs e)
        {
            // ask if user wants to close this window
            if (m_thread != null && m_thread.IsBusy)
            {
                if (MessageBox.ShowQuestion(Resources.DIAGNOSE_QUIT_QUESTION) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (m_thread != null && m_thread.IsBusy)
            {
                // The handlers are removed before Stop so that late output or errors are not
                // written into the form while it closes.
                m_thread.ProgressChanged -= new EventHandler<LoadInformationThread.ProgressChangedEventArgs>(this.LoadInfoProgress);
                m_thread.Completed -= new EventHandler<LoadInformationThread.CompletedEventArgs>(this.LoadInfoCompleted);
                m_thread.Stop();
                Diagnose.KillCollectorDiagnostics();
            }
        }

        private void DiagnoseCollector_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_D_Diagnose_Collector.html");
        }

        /// <summary>
        /// The worker and the pipe-ready event are released only when disposing is true and
        /// components is non-null, while base disposal runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (m_thread != null)
                {
                    m_thread.Dispose();
                    m_thread = null;
                }
                m_pipeReady.Close();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text box fills the client area with both scroll bars. The later assignment of
        /// Properties.Resources.collector_control_panel replaces the icon read from the form
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagnoseCollector));
            this.m_resultTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_resultTextBox
            // 
            this.m_resultTextBox.BackColor = System.Drawing.Color.White;
            this.m_resultTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_resultTextBox.Location = new System.Drawing.Point(0, 0);
            this.m_resultTextBox.Multiline = true;
            this.m_resultTextBox.Name = "m_resultTextBox";
            this.m_resultTextBox.ReadOnly = true;
            this.m_resultTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_resultTextBox.Size = new System.Drawing.Size(632, 453);
            this.m_resultTextBox.TabIndex = 0;
            // 
            // DiagnoseCollector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.Controls.Add(this.m_resultTextBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DiagnoseCollector";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Diagnostic Information";
            this.Load += new System.EventHandler(this.ViewCollectorDiagnostics_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DiagnoseCollector_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
            this.Icon = Properties.Resources.collector_control_panel;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DiagnoseCollector_HelpRequested);

        }

        private LoadInformationThread m_thread;
        /// <summary>
        /// Starts unsignalled so that Load blocks until the worker sets it.
        /// </summary>
        private ManualResetEvent m_pipeReady = new ManualResetEvent(false);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox m_resultTextBox;
    }
}
