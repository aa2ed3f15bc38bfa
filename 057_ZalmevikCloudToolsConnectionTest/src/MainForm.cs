/*
 * Runs a connection check and sends each controller event to one of two result handlers, chosen in
 * the constructor. The GUI handler builds one RoutinePanel row per routine and shows a final
 * verdict. The log handler streams the same events as XML to a file. SetController must be called
 * before Run, because Run passes the controller's Run method to the handler's Start. In GUI mode,
 * Start stores a deferred launcher in m_startFunc and blocks in Application.Run. OnLoad then
 * starts the check on a BackgroundWorker, and the UI updates come back through BeginInvoke. In log
 * mode the check runs on the calling thread and the form is never shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Cloud.Tools.ConnectionTest.Gui.Properties;
using System.Xml;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    public partial class MainForm : Form, IView
    {
        /// <summary>
        /// Start runs the given action, and the other methods are called from the controller events
        /// wired in SetController while that action runs.
        /// </summary>
        private interface ITestResultHandler
        {
            void Start(Action action);
            void RoutineStarted(ICheckRoutine routine);
            void RoutineFinished(ICheckRoutine routine);
            void RoutineProgressReported(ICheckRoutine routine, string id, string message, ProgressLevel level, IEnumerable<Exception> exceptions);
            void Finished(CheckFinishedEventArgs.FinishedStatus status, string message);
        }

        /// <summary>
        /// Events arrive off the UI thread, so each method queues its UI work with BeginInvoke.
        /// Routines are keyed by the string form of their hash code, so a routine must keep the
        /// same hash code from start to finish.
        /// </summary>
        private class GuiResultHandler: ITestResultHandler
        {
            private MainForm m_form;

            public static ITestResultHandler Create(MainForm form)
            {
                return new GuiResultHandler {m_form = form};
            }

            /// <summary>
            /// Does not run the action here; it wraps it in m_startFunc for OnLoad. The worker
            /// therefore starts only after the form has loaded and has the handle that BeginInvoke
            /// needs. Returns when the form closes.
            /// </summary>
            public void Start(Action action)
            {
                m_form.m_startFunc = () =>
                {
                    var bw = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
                    bw.DoWork += (s, e) => action();
                    bw.RunWorkerAsync();
                };
                Application.Run(m_form);
            }

            public void RoutineStarted(ICheckRoutine routine)
            {
                // Same key as in RoutineFinished and RoutineProgressReported. Two routines with
                // equal hash codes would make the Add below throw.
                var routineId = routine.GetHashCode().ToString();

                m_form.BeginInvoke(new Action(() =>
                {
                    var panel = new RoutinePanel();
                    panel.Description = routine.Name;
                    panel.DetailsRequested += DetailsRequested;

                    // A new panel keeps its default details view unless the user has selected a
                    // panel other than the newest one. In that case it is collapsed, so only the
                    // selection stays expanded.
                    if (m_form.m_selectedRoutinePanel != null && m_form.m_selectedRoutinePanel != m_form.m_routinePanels.Values.LastOrDefault())
                    {
                        panel.HideDetails();
                    }

                    // The panel goes in row rowCount because row 0 holds m_label. For the first
                    // panel, rowCount is 1: row style 0 becomes AutoSize, a 100% row is appended,
                    // and the panel is placed in row 1.
                    m_form.m_routinePanels.Add(routineId, panel);
                    int rowCount = m_form.m_routinePanels.Count;
                    m_form.m_routinesPanel.RowStyles[rowCount - 1].SizeType = SizeType.AutoSize;
                    m_form.m_routinesPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                    m_form.m_routinesPanel.Controls.Add(panel, 0, rowCount);

                    // panel is added to control panel and can be resized from this point forward
                    panel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                }));
            }

            public void RoutineFinished(ICheckRoutine routine)
            {
                var routineId = routine.GetHashCode().ToString();
                // Queued after the matching RoutineStarted callback, so the panel already exists
                // when this runs; a routine never started would throw KeyNotFoundException here.
                m_form.BeginInvoke(new Action(() => { m_form.m_routinePanels[routineId].SetResult(routine.ResultState, routine.Result); }));
            }

            public void RoutineProgressReported(ICheckRoutine routine, string id, string message, ProgressLevel level, IEnumerable<Exception> exceptions)
            {
                var routineId = routine.GetHashCode().ToString();
                m_form.BeginInvoke(new Action(() =>
                {
                    // Exceptions are stored before the text so GetLog sees both together.
                    var panel = m_form.m_routinePanels[routineId];
                    panel.LogExceptions(exceptions);
                    panel.SetProgress(id, level, message);
                }));
            }

            public void Finished(CheckFinishedEventArgs.FinishedStatus status, string message)
            {
                // Warning counts as success; only Fail shows the failure message, error icon and
                // export button.
                bool isSuccess = status != CheckFinishedEventArgs.FinishedStatus.Fail;
                m_form.BeginInvoke(new Action(() =>
                {
                    // Warning replaces the success text before the label is made visible.
                    if (status == CheckFinishedEventArgs.FinishedStatus.Warning)
                    {
                        m_form.m_successMessage.Text = "Information: network environment validation has completed without error.";
                    }

                    m_form.m_resultPanel.Visible = true;
                    m_form.m_successMessage.Visible = isSuccess;
                    m_form.m_failureMessage.Visible = !isSuccess;
                    m_form.m_resultMessage.Text = message;
                    m_form.m_resultMessage.Visible = !string.IsNullOrEmpty(message);
                    m_form.m_resultIcon.Image = isSuccess ? SystemIcons.Information.ToBitmap() : SystemIcons.Error.ToBitmap();
                    // Export is offered only after a failure, and Cancel is swapped for Close
                    // because the run has ended.
                    m_form.m_exportResultButton.Visible = !isSuccess;
                    m_form.m_cancelButton.Visible = false;
                    m_form.m_closeButton.Visible = true;
                }));
            }

            /// <summary>
            /// The clicked panel becomes the selection and every other panel collapses, so at most
            /// one stays expanded. The clicked panel has already toggled itself in its LinkClicked.
            /// </summary>
            private void DetailsRequested(object sender, EventArgs e)
            {
                m_form.m_selectedRoutinePanel = (RoutinePanel)sender;
                foreach (var panel in m_form.m_routinePanels.Values)
                {
                    if (panel != m_form.m_selectedRoutinePanel)
                    {
                        panel.HideDetails();
                    }
                }
            }
        }

        /// <summary>
        /// Writes a Routines root holding one Routine element per routine (Name, Log entries,
        /// optional Success and Result), followed by the overall Success and Result. m_writer
        /// exists only while Start runs, so every other method must be called during its action.
        /// </summary>
        private class LogResultHandler : ITestResultHandler
        {
            private const string ELEMENT_ROOT = "Routines";
            private const string ELEMENT_ROUTINE = "Routine";
            private const string ELEMENT_ROUTINE_NAME = "Name";
            private const string ELEMENT_ROUTINE_SUCCESS = "Success";
            private const string ELEMENT_ROUTINE_RESULT = "Result";
            private const string ELEMENT_ROUTINE_LOG = "Log";
            private const string ELEMENT_ROUTINE_LOG_ID = "ID";
            private const string ELEMENT_ROUTINE_LOG_LEVEL = "Level";
            private const string ELEMENT_ROUTINE_LOG_MESSAGE = "Message";
            private const string ELEMENT_ROUTINE_LOG_EXCEPTION = "Exception";
            /// <summary>
            /// Same names as the routine-level constants; only nesting tells the overall status
            /// apart from a routine's.
            /// </summary>
            private const string ELEMENT_SUCCESS = "Success";
            private const string ELEMENT_RESULT = "Result";
            private string m_filename;
            private XmlWriter m_writer;

            public static ITestResultHandler Create(string filename)
            {
                return new LogResultHandler {m_filename = filename};
            }

            /// <summary>
            /// Creates or truncates the file, and other processes may read it while it is being
            /// written.
            /// </summary>
            public void Start(Action action)
            {
                var stream = new FileStream(m_filename, FileMode.Create, FileAccess.Write, FileShare.Read);
                m_writer = XmlWriter.Create(stream);
                m_writer.WriteStartDocument();
                m_writer.WriteStartElement(ELEMENT_ROOT);

                // Every callback writes into the open Routines element during this call.
                action();

                m_writer.WriteEndElement();
                m_writer.WriteEndDocument();
                m_writer.Close();
                m_writer = null;
            }

            public void RoutineStarted(ICheckRoutine routine)
            {
                m_writer.WriteStartElement(ELEMENT_ROUTINE);
                m_writer.WriteElementString(ELEMENT_ROUTINE_NAME, routine.Name);
            }

            public void RoutineFinished(ICheckRoutine routine)
            {
                // Skipped, and any other state, writes no Success element.
                switch (routine.ResultState)
                {
                    case CheckRoutineResult.Success:
                        m_writer.WriteStartElement(ELEMENT_ROUTINE_SUCCESS);
                        m_writer.WriteValue(true);
                        m_writer.WriteEndElement();
                        break;
                    case CheckRoutineResult.Issues:
                        m_writer.WriteStartElement(ELEMENT_ROUTINE_SUCCESS);
                        m_writer.WriteValue(false);
                        m_writer.WriteEndElement();
                        break;
                    default:
                        break;
                }

                if (routine.Result != null)
                {
                    m_writer.WriteElementString(ELEMENT_ROUTINE_RESULT, routine.Result);
                }

                // Closes the Routine element opened in RoutineStarted. Log elements from progress
                // calls sit inside it, so one routine's calls must not interleave with another's.
                m_writer.WriteEndElement();
                // Flushing here puts each finished routine on disk before the next one starts.
                m_writer.Flush();
            }

            public void RoutineProgressReported(ICheckRoutine routine, string id, string message, ProgressLevel level, IEnumerable<Exception> exceptions)
            {
                m_writer.WriteStartElement(ELEMENT_ROUTINE_LOG);
                if (id != null)
                {
                    m_writer.WriteElementString(ELEMENT_ROUTINE_LOG_ID, id);
                }

                if (message != null)
                {
                    m_writer.WriteElementString(ELEMENT_ROUTINE_LOG_MESSAGE, message);
                }

                m_writer.WriteStartElement(ELEMENT_ROUTINE_LOG_LEVEL);
                // Written as the numeric enum value, unlike Finished, which writes the status
                // name.
                m_writer.WriteValue((int)level);
                m_writer.WriteEndElement();

                // A null exception list is treated as empty.
                foreach (var e in exceptions ?? Enumerable.Empty<Exception>())
                {
                    m_writer.WriteStartElement(ELEMENT_ROUTINE_LOG_EXCEPTION);
                    m_writer.WriteValue(e.ToString());
                    m_writer.WriteEndElement();
                }

                m_writer.WriteEndElement();
                m_writer.Flush();
            }

            public void Finished(CheckFinishedEventArgs.FinishedStatus status, string message)
            {
                m_writer.WriteStartElement(ELEMENT_SUCCESS);
                // Writes the status name, for example Warning, rather than its number.
                m_writer.WriteValue(Enum.GetName(typeof(CheckFinishedEventArgs.FinishedStatus), status));
                m_writer.WriteEndElement();
                if (message != null)
                {
                    m_writer.WriteElementString(ELEMENT_RESULT, message);
                }
                m_writer.Flush();
            }
        }

        /// <summary>
        /// Runs the optional action on Dispose; with a null action, Dispose does nothing.
        /// </summary>
        private class Disposer: IDisposable
        {
            private readonly Action m_action;

            public Disposer(Action action = null)
            {
                m_action = action;
            }

            public void Dispose()
            {
                if (m_action != null)
                {
                    m_action();
                }
            }
        }

        /// <summary>
        /// Chosen once in the constructor and never replaced.
        /// </summary>
        private readonly ITestResultHandler m_resultHandler;
        /// <summary>
        /// Read and changed only inside BeginInvoke callbacks and UI event handlers, so all access
        /// happens on the UI thread.
        /// </summary>
        private readonly Dictionary<string, RoutinePanel> m_routinePanels = new Dictionary<string, RoutinePanel>();
        private ICheckController m_controller;
        /// <summary>
        /// The panel whose link was clicked last; null until the user clicks one.
        /// </summary>
        private RoutinePanel m_selectedRoutinePanel;
        /// <summary>
        /// Set only by GuiResultHandler.Start; stays null in log mode.
        /// </summary>
        private Action m_startFunc;

        /// <summary>
        /// A null, empty or whitespace name selects the GUI; any other value logs to that file.
        /// </summary>
        public MainForm(string outputFileName)
        {
            InitializeComponent();

            m_resultHandler = string.IsNullOrWhiteSpace(outputFileName) ? GuiResultHandler.Create(this) : LogResultHandler.Create(outputFileName);
        }

        /// <summary>
        /// Forwards each controller event to the handler. Run calls m_controller directly, so this
        /// must come first.
        /// </summary>
        public void SetController(ICheckController controller)
        {
            m_controller = controller;

            controller.CheckRoutineStarted += (s, a) =>
            {
                m_resultHandler.RoutineStarted(a.Routine);
            };

            controller.CheckRoutineFinished += (s, a) =>
            {
                m_resultHandler.RoutineFinished(a.Routine);
            };

            controller.CheckRoutineProgressReported += (s, a) => { m_resultHandler.RoutineProgressReported(a.Routine, a.Id, a.Message, a.Level, a.Exceptions); };

            controller.Finished += (s, a) =>
            {
                m_resultHandler.Finished(a.Status, a.Message);
            };
        }

        /// <summary>
        /// Returns when the form closes in GUI mode, or when the check ends in log mode.
        /// </summary>
        public void Run()
        {
            m_resultHandler.Start(() => m_controller.Run());
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // windows doesn't tell us when the window gets activated so force a toggle to make it show up fully on top
            var isTopMost = TopMost;

            TopMost = true;
            TopMost = isTopMost;
            Activate();

            // Starts the background check now that the window exists; the null check covers a form
            // loaded without GuiResultHandler.Start.
            m_startFunc?.Invoke();
        }

        /// <summary>
        /// Writes each panel's GetLog text to the chosen file. GetLog already ends with a newline,
        /// so WriteLine leaves a blank line between routines.
        /// </summary>
        private void ExportButtonClicked(object sender, EventArgs e)
        {
            var dialog = new SystemSaveFileDialog();
            dialog.DefaultExt = "txt";
            dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            dialog.Title = "Export Test Result";
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                using (var stream = dialog.OpenFile())
                using (var writer = new StreamWriter(stream))
                {
                    foreach (var routinePanel in m_routinePanels.Values)
                    {
                        string log = routinePanel.GetLog();
                        writer.WriteLine(log);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by Cancel and Close; only the Cancel button, shown while the check runs, asks for
        /// confirmation first.
        /// </summary>
        private void CancelButtonClicked(object sender, EventArgs e)
        {
            var shouldClose = true;
            if (sender == m_cancelButton)
            {
                shouldClose = MessageBox.Show(this, Resources.PROMPT_TERMINATE_TEXT, Resources.PROMPT_TERMINATE_TITLE, MessageBoxButtons.YesNo) == DialogResult.Yes;
            }

            if (shouldClose)
            {
                Close();
            }
        }
    }
}
