using System;
using Zalmevik.Garratia.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Core.NamedPipe;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;

namespace Zalmevik.DirectAudit.Configuration.Dialogs {
	public partial class DiagnoseAgent : Form {
		LoadInformationThread m_thread;
		/// <summary>
		/// Set by the worker once the pipe exists or failed to be created. Load blocks on it so the
		/// agent side cannot connect before the server pipe is there.
		/// </summary>
		ManualResetEvent m_pipeReady = new ManualResetEvent(false);

		/// <summary>
		/// Constructor
		/// </summary>
		public DiagnoseAgent() {
			InitializeComponent();
		}

		/// <summary>
		/// Appends to the whole Text each time, so the cost grows with the output size.
		/// </summary>
		void WriteMessage(string str) {
			// Replace all "\n" with "\r\n" because on Windows the lines need to end in a carriage-return 
			// before the TextBox control can acknowledge the end of a line. 
			m_resultTextBox.Text += str.Replace("\n", "\r\n");
		}

		private void ViewCollectorDiagnostics_Load(object sender, EventArgs e) {
			m_thread = new LoadInformationThread();
			m_thread.ProgressChanged += new EventHandler<WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData>.ProgressChangedEventArgs>(LoadInfoProgress);
			m_thread.Completed += new EventHandler<WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData>.CompletedEventArgs>(LoadInfoCompleted);
			m_thread.Start(this, new object[]{ m_pipeReady });
			// Blocks the UI thread until the pipe thread signals. Both the success path and the
			// creation-failure path set the event, so this wait ends either way.
			m_pipeReady.WaitOne();
		}

		private void LoadInfoProgress(object sender, WorkerThread<LoadInformationThread.ProgressData, DiagnoseAgent.LoadInformationThread.ResultData>.ProgressChangedEventArgs e) {
			foreach (var data in e.ProgressObjects) {
				WriteMessage(data.Message);
			}
		}
		
		private void LoadInfoCompleted(object sender, WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData>.CompletedEventArgs e) {
			if (null != e.Error) {
				WriteMessage(Resources.DIAGNOSE_ERROR_AGENT);
				WriteMessage(e.Error.Message);
			}
		}

		private void DiagnoseAgent_FormClosing(object sender, FormClosingEventArgs e) {
			// Ask for confirmation if the thread is still running
			if(null != m_thread && m_thread.IsBusy) {
				if(DialogResult.Yes != Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resources.DIAGNOSE_QUIT_QUESTION)) {
					e.Cancel = true;
					return;
				}
			}

			// Cancel the thread if it's still running
			if(null != m_thread && m_thread.IsBusy) {
				// The handlers are detached before stopping the thread, so no progress or
				// completion reaches a closing form.
				m_thread.ProgressChanged -= new EventHandler<WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData>.ProgressChangedEventArgs>(LoadInfoProgress);
				m_thread.Completed -= new EventHandler<WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData>.CompletedEventArgs>(LoadInfoCompleted);
				m_thread.Stop();
				// Also stops the agent-side diagnostics, so it does not keep writing to a pipe
				// with no reader.
				Diagnose.KillAgentDiagnostics();
			}
		}

		/// <summary>
		/// Invoke the help page
		/// </summary>
		/// <param name="sender">Event source</param>
		/// <param name="hlpevent">Event data</param>
		private void DiagnoseAgent_HelpRequested(object sender, HelpEventArgs hlpevent) {
			Zalmevik.DirectAudit.Common.HelpUtils.ShowHelp(this, @"DA-AdGd_D_Diagnose_Agent.html");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				if(null != m_thread) {
					m_thread.Dispose();
					m_thread = null;
				}
				// Closed after the thread is disposed, because the worker holds a reference to
				// this event.
				m_pipeReady.Close();
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private partial class LoadInformationThread : WorkerThread<LoadInformationThread.ProgressData, LoadInformationThread.ResultData> {
			/// <summary>
			/// The run hands on no result: its output goes out as progress.
			/// </summary>
			internal class ResultData
			{
			}

			ProgressData m_data;

			public LoadInformationThread() {
			}

			protected override string Name {
				get { return "Agent diagnostics display thread."; }
			}

			protected override void Run(object[] arguments) {
				ManualResetEvent readyEvent = (ManualResetEvent)arguments[0];
				// We don't want any delay when we are sending results back
				UpdateInterval = 0;
				bool created = false;
				try {
					// Only one instance of this server pipe can be created. If another diagnostics
					// window holds it, creation fails and the error below is raised.
					using (var conn = new ServerPipeConnection(Resources.DIAGNOSE_PIPE_NAME_AGENT, 4096, 0, 4096, true)) {
						Log.Verbose("[Server] Pipe created {0}", conn.GetHashCode());
						created = true;
						// Pipe thread is ready
						readyEvent.Set();

						conn.Connect();
						Log.Verbose("[Server] Pipe connection established");
						string line;
						// A null read means the client closed the pipe, which ends the loop
						// normally.
						while (null != (line = conn.Read())) {
							if (IsCancellationPending) {
								return;
							}
							// Send to UI thread
							WriteMessage(line);
						}
					}
				} catch(NamedPipeIOException e) {
					// if we failed to create pipe at the first place
					if (!created) {
						// Release the waiting UI thread
						readyEvent.Set();
						Log.Error(Resources.STRING_CREATE_NAME_PIPE_ERROR, e);
						// Rethrown only when creation failed, so the error reaches
						// LoadInfoCompleted and is shown to the user. Failures after the
						// connection are treated as the end of output.
						throw new ApplicationException(Resources.DIAGNOSE_AGENT_PROGRAM_IS_RUNNIN, e);
					} else {
						Log.Trace(Resources.STRING_STOP_RECEIVE_MESSAGE, e.ToString());
					}
				}
				// Reports cancellation when Stop was requested, whether the loop ended early or
				// ran to completion.
				IsCancelled = IsCancellationPending;
			}

			private void WriteMessage(string msg) {
				// Output arriving after cancellation is dropped rather than posted to the form.
				if (IsCancellationPending) {
					return;
				}
				m_data = new ProgressData(msg);
				ReportProgress(m_data);
			}

			internal struct ProgressData {
				string m_msg;

				public string Message { get { return m_msg; } }

				public ProgressData(string msg) {
					m_msg = msg;
				}
			}
		}
	}
}
