/*
 * Runs a set of diagnostic tests supplied by an AbstractTestCaseTask on a BackgroundWorker and
 * shows each test's progress, messages and outcome in a dialog. RestartTest builds one
 * DiagnosticsTestPanel per test and then StartTask launches the worker. WorkerDoWork runs the
 * tests in order and posts every start, message and finish back to the UI thread with BeginInvoke.
 * Those UI-thread handlers update the panel and feed ExportedMessager, which collects the text
 * report that the Export button writes to a file. When the worker completes, the per-test states
 * are folded into one header state, and closing the form during a run asks for confirmation before
 * waiting for the worker to stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Mfa;

using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;



namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// A form to run diagnostics test cases and display the results.
    /// </summary>
    public class DiagnosticsTestForm : Form
    {
        /// <summary>
        /// Header modes chosen by SetHeader: Progress shows the marquee panel, and the other three
        /// show the result panel with the matching message and icon.
        /// </summary>
        private enum State
        {
            Progress,
            Success,
            Warning,
            Failure
        }
        /// <summary>
        /// System icons are converted once in the constructor and reused by SetHeader for each
        /// result state.
        /// </summary>
        private readonly Bitmap m_failureImage;
        private readonly Bitmap m_successImage;
        private readonly Bitmap m_warningImage;

        /// <summary>
        /// Replaced by a new instance on every run; the work and completion handlers compare their
        /// sender against it so that events from a stale worker are ignored.
        /// </summary>
        private BackgroundWorker m_worker;
        /// <summary>
        /// Panels for the current run, in test index order; the worker iterates this list and the
        /// completion handler reads each panel's final state.
        /// </summary>
        private readonly List<DiagnosticsTestPanel> m_testCases = new List<DiagnosticsTestPanel>();
        /// <summary>
        /// Accumulates the text report for the current run and is cleared at each restart.
        /// </summary>
        private readonly ExportedMessager m_exporter = new ExportedMessager(); 
        
        private AbstractTestCaseTask m_task;
        /// <summary>
        /// Set once the user confirms closing during a run, so that a second close attempt made
        /// while waiting does not prompt again.
        /// </summary>
        private bool m_closing;

        private IContainer components = null;
        private TableLayoutPanel m_dialogLayout;
        private Panel m_linePanel;
        private TableLayoutPanel m_progressPanel;
        private Label m_progressLabel;
        private ProgressBar m_progressBar;
        private TableLayoutPanel m_resultMesgPanel;
        private PictureBox m_resultIcon;
        private Label m_resultMesgLabel;
        private FlowLayoutPanel m_testCasePanel;
        private Button m_okButton;
        private Button m_export;
        private Button m_retestButton;

        /// <summary>
        /// Construct diagnostics form
        /// </summary>
        public DiagnosticsTestForm(AbstractTestCaseTask task)
        {
            m_task = task;
            InitializeComponent();
            m_progressLabel.Text = m_task.ProgessTitle;
            Text = m_task.Title;

            m_failureImage = SystemIcons.Error.ToBitmap();
            m_successImage = SystemIcons.Information.ToBitmap();
            m_warningImage = SystemIcons.Warning.ToBitmap();
        }

        /// <summary>
        /// Add WS_EX_COMPOSITED style to the form to reduce flicker.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000; // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }
        
        /// <summary>
        /// Overrides OnLoad to configure diagnostics
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Export visibility is fixed for the task, while RestartTest and the completion
            // handler only toggle whether it is enabled.
            m_export.Visible = m_task.HasExport;
            
            // Starts the first run as soon as the form loads, so the tests begin without any user
            // action.
            RestartTest();
        }

        /// <summary>
        /// Called when user attempts to close form.
        /// allow OnClosing based on diagnostics state:
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Only a running worker needs confirmation; an idle form closes directly.
            if (m_worker != null && m_worker.IsBusy)
            {
                if (!m_closing)
                {
                    if (MessageBox.ShowQuestion(this, Resources.CONFIRM_DIAGNOSTICS_EXIT) == DialogResult.Yes)
                    {
                        SetWaitClosing();
                        // Detach producer complete callback for cancel production
                        m_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(WorkerRunWorkerCompleted);
                        // CancelAsync only raises a flag on the worker, so a test that is already
                        // running stops only if it checks that flag.
                        m_worker.CancelAsync();
                        // IsBusy clears only after the worker's posted completion runs on this
                        // thread, so messages must be pumped here or this loop would not end.
                        while (m_worker.IsBusy)
                        {
                            Application.DoEvents(); // allow producer complete callback to run
                        }
                    }
                    else
                    {
                        // Declining the prompt keeps the form open and lets the run continue.
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the form into its closing state: the header returns to the progress view with the
        /// task's abort message, Export and Close are disabled, and the test panels are removed.
        /// </summary>
        private void SetWaitClosing()
        {
            m_closing = true;
            SetHeader(State.Progress);
            m_progressLabel.Text = m_task.AbortMesg;
            m_export.Enabled = false;
            m_okButton.Enabled = false;
            
            m_testCasePanel.Controls.Clear();
            m_testCases.Clear();
        }

        /// <summary>
        /// Rebuilds the panel list from the task, giving the panel for each index from 0 to
        /// TestCount-1 its title and RunningTask. A null RunningTask makes the panel a display-only
        /// entry that WorkerDoWork skips, and with a TestCount of 0 the run finishes with the
        /// Success header.
        /// </summary>
        private void SetupTask()
        {
            m_testCasePanel.Controls.Clear();
            m_testCases.Clear();
            int count = m_task.TestCount;
            for (int i = 0; i < count; ++i)
            {
                var panel = CreateTestPanel();
                panel.Title = m_task.GetTitle(i);
                panel.Worker = m_task.GetRunningTask(i);
            }
        }

        /// <summary>
        /// Ignored while a run is in progress, so a second click cannot start an overlapping
        /// worker; Re-test and Export stay disabled until WorkerRunWorkerCompleted enables them
        /// again.
        /// </summary>
        private void RestartTest()
        {
            if (m_worker != null && m_worker.IsBusy)
            {
                return;
            }

            m_retestButton.Enabled = false;
            m_export.Enabled = false;
            // The report is cleared before the panels are rebuilt, so it holds only the new run.
            m_exporter.Clear();
            
            SetHeader(State.Progress);
            SetupTask();
            StartTask();
        }
        
        private void StartTask()
        {
            // A fresh worker is created for each run, and m_worker then identifies the current run
            // for the handlers' ReferenceEquals checks.
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += (WorkerDoWork);
            m_worker.RunWorkerCompleted += (WorkerRunWorkerCompleted);
            m_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Layout is suspended while panel visibility and texts change and is then performed once,
        /// so the header switches in a single pass.
        /// </summary>
        private void SetHeader(State state)
        {
            m_dialogLayout.SuspendLayout();
            switch (state)
            {
                case State.Progress:
                    m_progressPanel.Visible = true;
                    m_resultMesgPanel.Visible = false;
                    break;

                case State.Success:
                    m_progressPanel.Visible = false;
                    m_resultMesgPanel.Visible = true;
                    m_resultMesgLabel.Text = m_task.SuccessMesg;
                    m_resultIcon.Image = m_successImage;
                    break;

                case State.Failure:
                    m_progressPanel.Visible = false;
                    m_resultMesgPanel.Visible = true;
                    m_resultMesgLabel.Text = m_task.FailureMesg;
                    m_resultIcon.Image = m_failureImage;
                    break;

                case State.Warning:
                    m_progressPanel.Visible = false;
                    m_resultMesgPanel.Visible = true;
                    m_resultMesgLabel.Text = m_task.WarningMesg;
                    m_resultIcon.Image = m_warningImage;
                    break;
            }
            m_dialogLayout.ResumeLayout(false);
            m_dialogLayout.PerformLayout();
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;

            if (!ReferenceEquals(backgroundWorker, m_worker))
                return;

            // The tests receive a token built from this worker, which is how CancelAsync reaches
            // them.
            ICancellationToken cancellationToken = new CancellationToken(backgroundWorker);
            try
            {
                // OnStart and OnStop bracket the whole run. OnStop runs in the finally block even
                // after a cancellation or an exception, and its own exceptions are only logged, so
                // they do not replace the run's outcome.
                m_task.OnStart();
                foreach (var panel in m_testCases)
                {
                    if (panel.Worker == null)
                        continue; // skip item, it is not a function test.

                    // Start, message and finish notifications are posted with BeginInvoke, so
                    // panel and report updates happen on the UI thread in posting order while this
                    // thread does not wait for them.
                    BeginInvoke(new Action<TaskStartEventArgs>(DiagnosticsTaskStart), new TaskStartEventArgs(panel));
                    // The test runs synchronously here, and each string it passes to the callback
                    // becomes a separate posted message for this panel.
                    DiagnosticsTestResult result = panel.Worker(cancellationToken, new Action<string>(s => BeginInvoke(new Action<TaskWriteMesgEventArgs>(DiagnosticsWriteMessage), new TaskWriteMesgEventArgs(panel, s))));
                    BeginInvoke(new Action<TaskFinishEventArgs>(DiagnosticsTaskFinish), new TaskFinishEventArgs(panel, result));
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled run reaches completion with Cancelled set, so no result header is
                // shown.
                e.Cancel = true;
            }
            finally
            {
                try
                {
                    m_task.OnStop();
                }
                catch (Exception ex)
                {
                    Log.Error("It has problem for task when it is stopped. {0}", ex);
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread after the worker ends. An exception from OnStart or a test arrives
        /// as e.Error and shows the failure header and an error box, while a normal end appends the
        /// closing text to the report and combines the panel states. A cancelled run leaves the
        /// header unchanged.
        /// </summary>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;

            if (!ReferenceEquals(backgroundWorker, m_worker))
                return;

            m_export.Enabled = true;
            m_retestButton.Enabled = true;

            if (e.Error != null)
            {
                SetHeader(State.Failure);
                MessageBox.ShowError(this, SafeFormat.Format(Resources.DIAGNOSTICS_HAS_ERROR, e.Error.Message));
            }
            else if (!e.Cancelled)
            {
                m_exporter.AddExtraMessage("\nDone.");
                State state = State.Success;
                foreach (var panel in m_testCases)
                {
                    // For example, panel states Success, Warning, NotApplicable and Failure fold
                    // as Success to Warning to Warning to Failure; once the result is Failure it
                    // stays Failure.
                    state = CombineResult(state, panel.CurrentState);
                }
                SetHeader(state);
            }
        }

        /// <summary>
        /// Stores the raw text in the report but gives the panel a copy in which bare \n line
        /// breaks are converted to Environment.NewLine.
        /// </summary>
        private void DiagnosticsWriteMessage(TaskWriteMesgEventArgs args)
        {
            m_exporter.AddMessage(args.Message);
            string mesg = args.Message.Replace("\n", Environment.NewLine);
            args.Target.AddMessage(mesg);
        }

        /// <summary>
        /// Marks the panel as running and opens a report section under the panel's title; messages
        /// received until DiagnosticsTaskFinish go into that section.
        /// </summary>
        private void DiagnosticsTaskStart(TaskStartEventArgs args)
        {
            args.Target.CurrentState = DiagnosticsTestPanel.State.Progress;
            m_exporter.StartSession(args.Target.Title);
        }

        /// <summary>
        /// Sets the panel's final state and closes the report section with the result's enum name.
        /// </summary>
        private void DiagnosticsTaskFinish(TaskFinishEventArgs args)
        {
            args.Target.CurrentState = ConvertTo(args.Result);
            m_exporter.EndSession(args.Result.ToString());
        }

        /// <summary>
        /// The panel width is the flow panel width minus the panel's horizontal margins and a
        /// scroll bar width, fixed by equal minimum and maximum sizes, while a height of 0 leaves
        /// the height unconstrained. For example, a 477-pixel flow panel with margins of 3 and 3
        /// and a 17-pixel scroll bar gives 454.
        /// </summary>
        private DiagnosticsTestPanel CreateTestPanel()
        {
            var panel = new DiagnosticsTestPanel();
            panel.MaximumSize = new Size(m_testCasePanel.Width - panel.Margin.Left - panel.Margin.Right - SystemInformation.VerticalScrollBarWidth, 0);
            panel.MinimumSize = new Size(m_testCasePanel.Width - panel.Margin.Left - panel.Margin.Right - SystemInformation.VerticalScrollBarWidth, 0);
            m_testCasePanel.Controls.Add(panel);
            m_testCases.Add(panel);
            return panel;
        }

        /// <summary>
        /// Maps each of the four listed results to the panel state of the same name; any other
        /// value is treated as Success.
        /// </summary>
        private static DiagnosticsTestPanel.State ConvertTo(DiagnosticsTestResult result)
        {
            switch (result)
            {
                case DiagnosticsTestResult.Success: return DiagnosticsTestPanel.State.Success;
                case DiagnosticsTestResult.NotApplicable: return DiagnosticsTestPanel.State.NotApplicable;
                case DiagnosticsTestResult.Failure: return DiagnosticsTestPanel.State.Failure;
                case DiagnosticsTestResult.Warning: return DiagnosticsTestPanel.State.Warning;
                default: return DiagnosticsTestPanel.State.Success;
            }
        }

        /// <summary>
        /// Folds one panel state into the overall result: Failure always wins, Warning replaces
        /// only Success, and Success, NotApplicable or any other state leaves the overall result
        /// unchanged.
        /// </summary>
        static State CombineResult(State overall, DiagnosticsTestPanel.State current)
        {
            switch (current)
            {
                case DiagnosticsTestPanel.State.NotApplicable:
                case DiagnosticsTestPanel.State.Success:    return overall;
                case DiagnosticsTestPanel.State.Failure:    return State.Failure;
                case DiagnosticsTestPanel.State.Warning:    return overall == State.Success ? State.Warning : overall;
                default:                                    return overall;
            }
        }

        /// <summary>
        /// Draws the separator line between the header and the test cases.
        /// </summary>
        private void m_linePanel_Paint(object sender, PaintEventArgs e)
        {
            using (var brush = new SolidBrush(Color.Black))
            {
                e.Graphics.FillRectangle(brush, new Rectangle(0, 0, m_linePanel.Width, m_linePanel.Height));
            }
        }

        /// <summary>
        /// The file stream is opened while the dialog is shown but written after the dialog is
        /// disposed, and the using block disposes the writer and the stream. If the user cancels
        /// the dialog, stream stays null and nothing is written.
        /// </summary>
        private void m_export_Click(object sender, EventArgs e)
        {
            Stream stream = null;
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = @"txt files (*.txt)|*.txt|All files (*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    stream = saveFileDialog.OpenFile();
                }
            }

            if (stream != null)
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                using (stream)
                using (var writer = new StreamWriter(stream))
                {
                    m_exporter.Export(writer);
                }
            }
        }

        /// <summary>
        /// Close goes through OnClosing, so during a run this asks for confirmation before
        /// stopping.
        /// </summary>
        private void m_okButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void m_retestButton_Click(object sender, EventArgs e)
        {
            RestartTest();
        }
        
        /// <summary>
        /// Handle help button
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Hands the help request to the task and marks it handled, so the default help
            // handling does not also run.
            m_task.OnHelpRequested(this);
            hevent.Handled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The main layout stacks the progress header, the result header, the separator line, the
        /// fixed 300-pixel scrolling test list and the button row holding Re-test, Export and
        /// Close.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DiagnosticsTestForm));
            this.m_dialogLayout = new TableLayoutPanel();
            this.m_okButton = new Button();
            this.m_export = new Button();
            this.m_retestButton = new Button();
            this.m_linePanel = new Panel();
            this.m_progressPanel = new TableLayoutPanel();
            this.m_progressLabel = new Label();
            this.m_progressBar = new ProgressBar();
            this.m_resultMesgPanel = new TableLayoutPanel();
            this.m_resultIcon = new PictureBox();
            this.m_resultMesgLabel = new Label();
            this.m_testCasePanel = new FlowLayoutPanel();
            this.m_dialogLayout.SuspendLayout();
            this.m_progressPanel.SuspendLayout();
            this.m_resultMesgPanel.SuspendLayout();
            ((ISupportInitialize)(this.m_resultIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_dialogLayout
            // 
            this.m_dialogLayout.AutoSize = true;
            this.m_dialogLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_dialogLayout.ColumnCount = 3;
            this.m_dialogLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_dialogLayout.ColumnStyles.Add(new ColumnStyle());
            this.m_dialogLayout.ColumnStyles.Add(new ColumnStyle());
            this.m_dialogLayout.Controls.Add(this.m_okButton, 2, 4);
            this.m_dialogLayout.Controls.Add(this.m_export, 1, 4);
            this.m_dialogLayout.Controls.Add(this.m_retestButton, 0, 4);
            this.m_dialogLayout.Controls.Add(this.m_linePanel, 0, 2);
            this.m_dialogLayout.Controls.Add(this.m_progressPanel, 0, 0);
            this.m_dialogLayout.Controls.Add(this.m_resultMesgPanel, 0, 1);
            this.m_dialogLayout.Controls.Add(this.m_testCasePanel, 0, 3);
            this.m_dialogLayout.Dock = DockStyle.Fill;
            this.m_dialogLayout.Location = new Point(9, 9);
            this.m_dialogLayout.Margin = new Padding(0);
            this.m_dialogLayout.Name = "m_dialogLayout";
            this.m_dialogLayout.RowCount = 5;
            this.m_dialogLayout.RowStyles.Add(new RowStyle());
            this.m_dialogLayout.RowStyles.Add(new RowStyle());
            this.m_dialogLayout.RowStyles.Add(new RowStyle());
            this.m_dialogLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 300F));
            this.m_dialogLayout.RowStyles.Add(new RowStyle());
            this.m_dialogLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_dialogLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_dialogLayout.Size = new Size(477, 452);
            this.m_dialogLayout.TabIndex = 0;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = AnchorStyles.None;
            this.m_okButton.Location = new Point(400, 425);
            this.m_okButton.Margin = new Padding(2, 3, 2, 3);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new Size(75, 23);
            this.m_okButton.TabIndex = 32;
            this.m_okButton.Text = "&Close";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            // 
            // m_export
            // 
            this.m_export.Anchor = AnchorStyles.None;
            this.m_export.Location = new Point(320, 425);
            this.m_export.Name = "m_export";
            this.m_export.Size = new Size(75, 23);
            this.m_export.TabIndex = 31;
            this.m_export.Text = "&Export";
            this.m_export.UseVisualStyleBackColor = true;
            this.m_export.Click += new EventHandler(this.m_export_Click);
            // 
            // m_retestButton
            // 
            this.m_retestButton.Anchor = AnchorStyles.Left;
            this.m_retestButton.Enabled = false;
            this.m_retestButton.Location = new Point(3, 425);
            this.m_retestButton.Name = "m_retestButton";
            this.m_retestButton.Size = new Size(75, 23);
            this.m_retestButton.TabIndex = 30;
            this.m_retestButton.Text = "&Re-test";
            this.m_retestButton.UseVisualStyleBackColor = true;
            this.m_retestButton.Click += new EventHandler(this.m_retestButton_Click);
            // 
            // m_linePanel
            // 
            this.m_dialogLayout.SetColumnSpan(this.m_linePanel, 3);
            this.m_linePanel.Dock = DockStyle.Fill;
            this.m_linePanel.Location = new Point(3, 120);
            this.m_linePanel.Margin = new Padding(3, 0, 3, 0);
            this.m_linePanel.Name = "m_linePanel";
            this.m_linePanel.Size = new Size(471, 2);
            this.m_linePanel.TabIndex = 20;
            this.m_linePanel.Paint += new PaintEventHandler(this.m_linePanel_Paint);
            // 
            // m_progressPanel
            // 
            this.m_progressPanel.ColumnCount = 1;
            this.m_dialogLayout.SetColumnSpan(this.m_progressPanel, 3);
            this.m_progressPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_progressPanel.Controls.Add(this.m_progressLabel, 0, 0);
            this.m_progressPanel.Controls.Add(this.m_progressBar, 0, 1);
            this.m_progressPanel.Dock = DockStyle.Fill;
            this.m_progressPanel.Location = new Point(3, 3);
            this.m_progressPanel.Name = "m_progressPanel";
            this.m_progressPanel.RowCount = 2;
            this.m_progressPanel.RowStyles.Add(new RowStyle());
            this.m_progressPanel.RowStyles.Add(new RowStyle());
            this.m_progressPanel.Size = new Size(471, 54);
            this.m_progressPanel.TabIndex = 1;
            // 
            // m_progressLabel
            // 
            this.m_progressLabel.AutoSize = true;
            this.m_progressLabel.Font = new Font("Microsoft Sans Serif", 11F);
            this.m_progressLabel.Location = new Point(3, 6);
            this.m_progressLabel.Margin = new Padding(3, 6, 3, 6);
            this.m_progressLabel.Name = "m_progressLabel";
            this.m_progressLabel.Size = new Size(132, 18);
            this.m_progressLabel.TabIndex = 2;
            this.m_progressLabel.Text = "progress message";
            // 
            // m_progressBar
            // 
            this.m_progressBar.Dock = DockStyle.Fill;
            this.m_progressBar.Location = new Point(3, 33);
            this.m_progressBar.MarqueeAnimationSpeed = 50;
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new Size(465, 18);
            this.m_progressBar.Style = ProgressBarStyle.Marquee;
            this.m_progressBar.TabIndex = 3;
            // 
            // m_resultMesgPanel
            // 
            this.m_resultMesgPanel.ColumnCount = 2;
            this.m_dialogLayout.SetColumnSpan(this.m_resultMesgPanel, 3);
            this.m_resultMesgPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_resultMesgPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_resultMesgPanel.Controls.Add(this.m_resultIcon, 0, 0);
            this.m_resultMesgPanel.Controls.Add(this.m_resultMesgLabel, 1, 0);
            this.m_resultMesgPanel.Dock = DockStyle.Fill;
            this.m_resultMesgPanel.Location = new Point(3, 63);
            this.m_resultMesgPanel.Name = "m_resultMesgPanel";
            this.m_resultMesgPanel.RowCount = 2;
            this.m_resultMesgPanel.RowStyles.Add(new RowStyle());
            this.m_resultMesgPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_resultMesgPanel.Size = new Size(471, 54);
            this.m_resultMesgPanel.TabIndex = 4;
            // 
            // m_resultIcon
            // 
            this.m_resultIcon.Anchor = AnchorStyles.None;
            this.m_resultIcon.Location = new Point(10, 10);
            this.m_resultIcon.Margin = new Padding(10);
            this.m_resultIcon.Name = "m_resultIcon";
            this.m_resultIcon.Size = new Size(32, 32);
            this.m_resultIcon.TabIndex = 5;
            this.m_resultIcon.TabStop = false;
            // 
            // m_resultMesgLabel
            // 
            this.m_resultMesgLabel.Anchor = AnchorStyles.Left;
            this.m_resultMesgLabel.AutoSize = true;
            this.m_resultMesgLabel.Location = new Point(55, 19);
            this.m_resultMesgLabel.Margin = new Padding(3);
            this.m_resultMesgLabel.Name = "m_resultMesgLabel";
            this.m_resultMesgLabel.Size = new Size(77, 13);
            this.m_resultMesgLabel.TabIndex = 6;
            this.m_resultMesgLabel.Text = "result message";
            // 
            // m_testCasePanel
            // 
            this.m_testCasePanel.AutoScroll = true;
            this.m_dialogLayout.SetColumnSpan(this.m_testCasePanel, 3);
            this.m_testCasePanel.Dock = DockStyle.Fill;
            this.m_testCasePanel.FlowDirection = FlowDirection.TopDown;
            this.m_testCasePanel.Location = new Point(0, 125);
            this.m_testCasePanel.Margin = new Padding(0, 3, 0, 0);
            this.m_testCasePanel.Name = "m_testCasePanel";
            this.m_testCasePanel.Size = new Size(477, 297);
            this.m_testCasePanel.TabIndex = 21;
            this.m_testCasePanel.WrapContents = false;
            // 
            // DiagnosticsTestForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(495, 470);
            this.Controls.Add(this.m_dialogLayout);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiagnosticsTestForm";
            this.Padding = new Padding(9);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Diagnostics";
            this.m_dialogLayout.ResumeLayout(false);
            this.m_progressPanel.ResumeLayout(false);
            this.m_progressPanel.PerformLayout();
            this.m_resultMesgPanel.ResumeLayout(false);
            this.m_resultMesgPanel.PerformLayout();
            ((ISupportInitialize)(this.m_resultIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Builds the export report as one section per finished test: a "title -- result" line, the
        /// test's messages and a blank line. Messages wait in m_pending until EndSession moves them
        /// to m_overall, so a test that never finishes adds nothing.
        /// </summary>
        public class ExportedMessager
        {
            String m_header;
            readonly StringBuilder m_overall = new StringBuilder();
            readonly StringBuilder m_pending = new StringBuilder();

            public void Clear()
            {
                m_overall.Clear();
                m_pending.Clear();
            }

            public void Export(StreamWriter writer)
            {
                writer.Write(m_overall.ToString());
            }

            /// <summary>
            /// Starting a session discards any pending messages left by a session that did not
            /// finish.
            /// </summary>
            public void StartSession(String Title)
            {
                m_header = Title;
                m_pending.Clear();
            }

            public void EndSession(String result)
            {
                // For example, a test titled Connectivity that ends in Warning starts its section
                // with "Connectivity -- Warning".
                m_overall.Append(SafeFormat.Format("{0} -- {1}", m_header, result));
                m_overall.AppendLine();
                m_overall.Append(m_pending);
                m_overall.AppendLine();
                m_pending.Clear();
            }

            public void AddMessage(string message)
            {
                m_pending.Append(message);
                m_pending.AppendLine();
            }

            /// <summary>
            /// Appends directly to the finished report with no line break added, for trailing text
            /// after all sessions.
            /// </summary>
            public void AddExtraMessage(string message)
            {
                m_overall.Append(message);
            }
        }

        /// <summary>
        /// These argument classes carry the panel, and the result or message where needed, from the
        /// worker thread to the UI-thread handlers through BeginInvoke.
        /// </summary>
        private class TaskStartEventArgs : EventArgs
        {
            public TaskStartEventArgs(DiagnosticsTestPanel target)
            {
                Target = target;
            }

            public DiagnosticsTestPanel Target { get; private set; }
        }

        private class TaskFinishEventArgs : EventArgs
        {
            public TaskFinishEventArgs(DiagnosticsTestPanel target, DiagnosticsTestResult result)
            {
                Target = target;
                Result = result;
            }

            public DiagnosticsTestPanel Target { get; private set; }
            public DiagnosticsTestResult Result { get; private set; }
        }

        private class TaskWriteMesgEventArgs : EventArgs
        {
            public TaskWriteMesgEventArgs(DiagnosticsTestPanel target, String mesg)
            {
                Target = target;
                Message = mesg;
            }

            public DiagnosticsTestPanel Target { get; private set; }
            public String Message { get; private set; }
        }
    }

    /// <summary>
    /// Supplies the texts, the test list and the lifecycle hooks used by DiagnosticsTestForm. Index
    /// arguments range from 0 to TestCount-1, and GetRunningTask may return null for an entry that
    /// is shown but not run.
    /// </summary>
    public abstract class AbstractTestCaseTask
    {
        public abstract string ProgessTitle { get; }
        public abstract string Title { get; }
        public abstract string SuccessMesg { get; }
        public abstract string FailureMesg { get; }
        public abstract string WarningMesg { get; }
        public abstract string AbortMesg { get; }

        public abstract bool HasExport { get; }
        public abstract int TestCount { get; }

        public abstract string GetTitle(int index);
        public abstract RunningTask GetRunningTask(int index);

        /// <summary>
        /// The form calls OnStart and OnStop on the worker thread around all tests of one run, and
        /// OnStop also runs after a cancellation or an exception.
        /// </summary>
        public virtual void OnStart() { }
        public virtual void OnStop() { }
        public virtual void OnHelpRequested(Control control) { }

        /// <summary>
        /// A test body runs on the worker thread, reports text through writeMesgAction and returns
        /// its result; throwing OperationCanceledException marks the run as cancelled.
        /// </summary>
        public delegate DiagnosticsTestResult RunningTask(ICancellationToken cancellationToken, Action<String> writeMesgAction);

        protected AbstractTestCaseTask()
        {
        }
    }
}
