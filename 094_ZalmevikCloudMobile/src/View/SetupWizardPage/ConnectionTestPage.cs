/*
 * Runs a connection test through the base progress-page machinery and shows its overall and
 * per-routine results. TaskStart resets the page to a progress state, TaskProgressUpdate shows the
 * status text, and TaskComplete hides progress and pulls the failure message, the overall result
 * and the routine results from the model. The same three update methods also run on initialization
 * and on model property changes. Routine result panels are matched to routines by name, and the
 * export button writes everything the model holds to a text file the user picks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public class ConnectionTestPage : ProgressPageBase
    {
        public ConnectionTestPage()
        {
            InitializeComponent();

            // The picture boxes exist only after InitializeComponent, so the icons must be
            // assigned after it.
            m_successIcon.Image = SystemIcons.Information.ToBitmap();
            m_failureIcon.Image = SystemIcons.Error.ToBitmap();
        }

        /// <summary>
        /// The page stays put when the test succeeds, so the user can read the results.
        /// </summary>
        protected override bool AutoSwitchPageOnSuccess => false;
        /// <summary>
        /// TaskStart clears this flag, so the test starts on activation only while the model has
        /// set it again.
        /// </summary>
        protected override bool StartTaskOnActive => MyModel.IsAutoRestartTest;
        protected override bool CancelTaskOnInactive => false;

        /// <summary>
        /// The as-cast yields null for a model of another type; InitializeFromModel and
        /// ModelPropertyChanged check for that.
        /// </summary>
        private IConnectionTestModel MyModel => Model as IConnectionTestModel;

        protected override void TaskStart()
        {
            base.TaskStart();

            MyModel.IsAutoRestartTest = false;

            m_successPanel.Visible = false;
            m_failurePanel.Visible = false;
            // After this, no routine panels remain and there is a single AutoSize row style, so
            // RowStyles[0] exists when UpdateRoutineResults adds the first panel.
            m_routinesPanel.Controls.Clear();
            m_routinesPanel.RowStyles.Clear();
            m_routinesPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize, 100));

            m_progressPanel.Visible = true;
            m_retryButton.Visible = false;
            m_exportButton.Visible = false;

            Focus(); //  Undo default focus to button (clipped).
        }

        protected override void TaskProgressUpdate(ProgressObject progress)
        {
            base.TaskProgressUpdate(progress);

            // A null status leaves the previous text shown.
            if (progress.Status != null)
                UI.SetValue(m_progressStatus, progress.Status);
        }

        protected override void TaskComplete(System.Threading.Tasks.Task task)
        {
            base.TaskComplete(task);

            m_progressPanel.Visible = false;
            m_retryButton.Visible = true;

            UpdateFailureMessage(MyModel.FailureMessage);
            UpdateOverallResults(MyModel.Succeeded);
            UpdateRoutineResults(MyModel.Results);
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null)
                return;

            UpdateFailureMessage(MyModel.FailureMessage);
            UpdateOverallResults(MyModel.Succeeded);
            UpdateRoutineResults(MyModel.Results);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null)
                return;

            // Each updater is tied to one model property, so a change refreshes only its part of
            // the page.
            MyModel.HandlePropertyChanged(propertyName, m => m.Succeeded, UpdateOverallResults);
            MyModel.HandlePropertyChanged(propertyName, m => m.Results, UpdateRoutineResults);
            MyModel.HandlePropertyChanged(propertyName, m => m.FailureMessage, UpdateFailureMessage);
        }

        private void UpdateOverallResults(bool? succeeded)
        {
            // Tri-state: null hides both panels and the export button, true shows the success
            // panel, and false shows the failure panel plus export.
            m_successPanel.Visible = succeeded.HasValue && succeeded.Value;
            m_failurePanel.Visible = succeeded.HasValue && ! succeeded.Value;
            m_exportButton.Visible = succeeded.HasValue && ! succeeded.Value;
        }

        private void UpdateFailureMessage(string failureMessage)
        {
            // A null message falls back to the generic failure text from resources.
            m_failureMessage.Text = failureMessage ?? Resx.GetString(() => Resources.CONNECTION_TEST_FAILED_MESSAGE);
        }

        private void UpdateRoutineResults(IDictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>> results)
        {
            // Null results count as empty, which removes every routine panel and hides the
            // routines panel.
            if (results == null)
                results = new Dictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>>();

            m_routinesPanel.SuspendLayout();
            // This is captured before the removals below, so new panels go after the rows of
            // removed panels. Row styles are never removed, and each added panel adds one, so
            // index rowCount is still valid.
            var rowCount = m_routinesPanel.Controls.Count;

            try
            {
                //  Find all existing routine panels that correspond to reported routines.
                var updatedRoutines = (from panel in m_routinesPanel.Controls.OfType<ConnectionTestResultPanel>()
                                       from routine in results.Keys
                                       let key = new { panel, routine }
                                       where key.panel.Description == key.routine.Name
                                       select Tuple.Create(key.panel, key.routine))
                    .ToArray();
                // A panel and a routine match when the panel's Description equals the routine's
                // Name; duplicate names pair every such panel with every such routine.
                var updatedPanels = new HashSet<ConnectionTestResultPanel>(updatedRoutines.Select(i => i.Item1));
                var updatedRoutines2 = new HashSet<ConnectionTestRoutine>(updatedRoutines.Select(i => i.Item2));
                // A copy of the Controls collection is enumerated while removing, so every panel
                // no reported routine claims is dropped.
                foreach (var panel in m_routinesPanel.Controls.OfType<ConnectionTestResultPanel>().Where(panel => ! updatedPanels.Contains(panel)).ToArray())
                    m_routinesPanel.Controls.Remove(panel);

                // This query is lazy and runs in the foreach below, after updatedRoutines2 is
                // filled.
                var addRoutines = from routine in results.Keys where ! updatedRoutines2.Contains(routine) select routine;
                var createdPanels = new List<Tuple<ConnectionTestResultPanel, ConnectionTestRoutine>>();
                foreach (var routine in addRoutines)
                {
                    var panel = new ConnectionTestResultPanel { Description = routine.Name };
                    // For example, after TaskStart there is one style and rowCount is 0. The first
                    // panel turns style 0 to AutoSize, adds a Percent row at index 1 and sits in
                    // row 0. The second does the same at 1 and 2, so only the last, empty row
                    // absorbs spare height.
                    m_routinesPanel.RowStyles[rowCount].SizeType = SizeType.AutoSize; //  Convert the previous row to automatically size so a new one can take up the extra space.
                    m_routinesPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    m_routinesPanel.Controls.Add(panel, 0, rowCount);
                    panel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                    ++rowCount;
                    createdPanels.Add(Tuple.Create(panel, routine));
                }

                //  Populate results in all precreated and updated routines.
                var updateRoutines = updatedRoutines.Concat(createdPanels);
                foreach (var item in updateRoutines)
                {
                    var panel = item.Item1;
                    var routine = item.Item2;
                    panel.ResultMessage = routine.Result;
                    panel.Success = routine.IsSuccess;
                    // Each routine's result messages become one newline-separated log.
                    panel.LogMessage = string.Join(Environment.NewLine, results[routine].Select(r => r.Message));
                }
            }
            finally
            {
                // Running in finally restores layout even if filling the panels throws.
                m_routinesPanel.ResumeLayout();
                m_routinesPanel.PerformLayout();
                m_routinesPanel.Visible = m_routinesPanel.Controls.Count > 0;
            }
        }

        private void m_retryButton_Click(object sender, EventArgs e)
        {
            // Retry reuses TaskStart, which resets the page as at the start of a run.
            TaskStart();
        }

        private void m_exportButton_Click(object sender, EventArgs e)
        {
            if (m_exportLogsDialog.ShowDialog(this) != DialogResult.OK)
                return;

            var results = MyModel.Results;
            using (var output = m_exportLogsDialog.OpenFile())
            using (var writer = new System.IO.StreamWriter(output))
            {
                if (MyModel.Succeeded != null)
                {
                    // Failure text, and any exception block after it, is written only for a failed
                    // test with a non-blank message.
                    if (!MyModel.Succeeded.Value && !string.IsNullOrWhiteSpace(MyModel.FailureMessage))
                    {
                        writer.WriteLine(MyModel.FailureMessage);
                        if (MyModel.FailureException != null)
                        {
                            writer.WriteLine("===== Exception =====");
                            writer.WriteLine(MyModel.FailureException);
                            writer.WriteLine("=====================");
                        }
                    }
                }

                foreach (var pair in results)
                {
                    var routine = pair.Key;
                    writer.WriteLine(routine.Name);
                    // Null messages become empty strings. Splitting on '\n' and trimming also
                    // strips the '\r' of CRLF text: "a\r\nb" is written as "  a" and "  b".
                    foreach (var message in pair.Value.Select(r => r.Message ?? "").SelectMany(m => m.Split('\n')))
                        writer.WriteLine("  {0}", message.Trim());
                    // A routine with null IsSuccess gets no verdict line.
                    if (routine.IsSuccess != null)
                        writer.WriteLine(routine.IsSuccess.Value ? "Test succeeded." : "Test failed.");
                    if (!string.IsNullOrWhiteSpace(routine.Result))
                        writer.WriteLine(routine.Result);
                    // Exceptions from all of the routine's results are written in order; a null
                    // list counts as none.
                    foreach (var exception in pair.Value.SelectMany(r => r.Exceptions ?? Enumerable.Empty<string>()))
                    {
                        writer.WriteLine("===== Exception =====");
                        writer.WriteLine(exception);
                        writer.WriteLine("=====================");
                    }

                    // A blank line separates one routine's block from the next.
                    writer.WriteLine();
                }
            }
        }

        private void m_linePanel_Paint(object sender, PaintEventArgs e)
        {
            System.Drawing.Pen blackPen = new System.Drawing.Pen(System.Drawing.Color.Black);
            // Draws a one-pixel line along the top edge of the panel as a separator between
            // progress and routine results.
            e.Graphics.DrawLine(blackPen, new System.Drawing.Point(0, 0), new System.Drawing.Point(m_linePanel.Width, 0));
        }

        #region Designer Code

        private System.ComponentModel.IContainer components;
        protected TableLayoutPanel m_layoutPanel;
        protected Button m_exportButton;
        protected TableLayoutPanel m_successPanel;
        protected PictureBox m_successIcon;
        protected Label m_successMessage;
        protected TableLayoutPanel m_failurePanel;
        protected PictureBox m_failureIcon;
        protected Label m_failureMessage;
        protected TableLayoutPanel m_routinesPanel;
        protected Panel m_footerPanel;
        protected Label m_skipDesc;
        protected SaveFileDialog m_exportLogsDialog;
        protected ProgressBar m_progressBar;
        protected FlowLayoutPanel m_progressPanel;
        protected Label m_progressStatus;
        protected Panel m_routineScrollPanel;
        protected Button m_retryButton;
        private Panel m_linePanel;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose, not from a finalizer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionTestPage));
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_successPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_successIcon = new System.Windows.Forms.PictureBox();
            this.m_successMessage = new System.Windows.Forms.Label();
            this.m_failurePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_failureIcon = new System.Windows.Forms.PictureBox();
            this.m_failureMessage = new System.Windows.Forms.Label();
            this.m_footerPanel = new System.Windows.Forms.Panel();
            this.m_retryButton = new System.Windows.Forms.Button();
            this.m_exportButton = new System.Windows.Forms.Button();
            this.m_progressPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_progressStatus = new System.Windows.Forms.Label();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_skipDesc = new System.Windows.Forms.Label();
            this.m_routineScrollPanel = new System.Windows.Forms.Panel();
            this.m_routinesPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_linePanel = new System.Windows.Forms.Panel();
            this.m_exportLogsDialog = new System.Windows.Forms.SaveFileDialog();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_layoutPanel.SuspendLayout();
            this.m_successPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_successIcon)).BeginInit();
            this.m_failurePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_failureIcon)).BeginInit();
            this.m_footerPanel.SuspendLayout();
            this.m_progressPanel.SuspendLayout();
            this.m_routineScrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_layoutPanel);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_layoutPanel
            // 
            resources.ApplyResources(this.m_layoutPanel, "m_layoutPanel");
            this.m_layoutPanel.Controls.Add(this.m_successPanel, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_failurePanel, 0, 1);
            this.m_layoutPanel.Controls.Add(this.m_footerPanel, 0, 5);
            this.m_layoutPanel.Controls.Add(this.m_progressPanel, 0, 2);
            this.m_layoutPanel.Controls.Add(this.m_routineScrollPanel, 0, 4);
            this.m_layoutPanel.Controls.Add(this.m_linePanel, 0, 3);
            this.m_layoutPanel.Name = "m_layoutPanel";
            // 
            // m_successPanel
            // 
            resources.ApplyResources(this.m_successPanel, "m_successPanel");
            this.m_successPanel.Controls.Add(this.m_successIcon, 0, 0);
            this.m_successPanel.Controls.Add(this.m_successMessage, 1, 0);
            this.m_successPanel.Name = "m_successPanel";
            // 
            // m_successIcon
            // 
            resources.ApplyResources(this.m_successIcon, "m_successIcon");
            this.m_successIcon.Name = "m_successIcon";
            this.m_successIcon.TabStop = false;
            // 
            // m_successMessage
            // 
            resources.ApplyResources(this.m_successMessage, "m_successMessage");
            this.m_successMessage.Name = "m_successMessage";
            // 
            // m_failurePanel
            // 
            resources.ApplyResources(this.m_failurePanel, "m_failurePanel");
            this.m_failurePanel.Controls.Add(this.m_failureIcon, 0, 0);
            this.m_failurePanel.Controls.Add(this.m_failureMessage, 1, 0);
            this.m_failurePanel.Name = "m_failurePanel";
            // 
            // m_failureIcon
            // 
            resources.ApplyResources(this.m_failureIcon, "m_failureIcon");
            this.m_failureIcon.Name = "m_failureIcon";
            this.m_failureIcon.TabStop = false;
            // 
            // m_failureMessage
            // 
            resources.ApplyResources(this.m_failureMessage, "m_failureMessage");
            this.m_failureMessage.Name = "m_failureMessage";
            // 
            // m_footerPanel
            // 
            resources.ApplyResources(this.m_footerPanel, "m_footerPanel");
            this.m_footerPanel.Controls.Add(this.m_retryButton);
            this.m_footerPanel.Controls.Add(this.m_exportButton);
            this.m_footerPanel.Name = "m_footerPanel";
            // 
            // m_retryButton
            // 
            resources.ApplyResources(this.m_retryButton, "m_retryButton");
            this.m_retryButton.Name = "m_retryButton";
            this.m_helpProvider.SetShowHelp(this.m_retryButton, ((bool)(resources.GetObject("m_retryButton.ShowHelp"))));
            this.m_retryButton.UseVisualStyleBackColor = true;
            this.m_retryButton.Click += new System.EventHandler(this.m_retryButton_Click);
            // 
            // m_exportButton
            // 
            resources.ApplyResources(this.m_exportButton, "m_exportButton");
            this.m_exportButton.Name = "m_exportButton";
            this.m_exportButton.UseVisualStyleBackColor = true;
            this.m_exportButton.Click += new System.EventHandler(this.m_exportButton_Click);
            // 
            // m_progressPanel
            // 
            resources.ApplyResources(this.m_progressPanel, "m_progressPanel");
            this.m_progressPanel.Controls.Add(this.m_progressStatus);
            this.m_progressPanel.Controls.Add(this.m_progressBar);
            this.m_progressPanel.Controls.Add(this.m_skipDesc);
            this.m_progressPanel.Name = "m_progressPanel";
            // 
            // m_progressStatus
            // 
            resources.ApplyResources(this.m_progressStatus, "m_progressStatus");
            this.m_progressStatus.Name = "m_progressStatus";
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // m_skipDesc
            // 
            resources.ApplyResources(this.m_skipDesc, "m_skipDesc");
            this.m_skipDesc.Name = "m_skipDesc";
            // 
            // m_routineScrollPanel
            // 
            resources.ApplyResources(this.m_routineScrollPanel, "m_routineScrollPanel");
            this.m_routineScrollPanel.Controls.Add(this.m_routinesPanel);
            this.m_routineScrollPanel.Name = "m_routineScrollPanel";
            // 
            // m_routinesPanel
            // 
            resources.ApplyResources(this.m_routinesPanel, "m_routinesPanel");
            this.m_routinesPanel.Name = "m_routinesPanel";
            // 
            // m_linePanel
            // 
            resources.ApplyResources(this.m_linePanel, "m_linePanel");
            this.m_linePanel.Name = "m_linePanel";
            this.m_linePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.m_linePanel_Paint);
            // 
            // m_exportLogsDialog
            // 
            this.m_exportLogsDialog.DefaultExt = "txt";
            resources.ApplyResources(this.m_exportLogsDialog, "m_exportLogsDialog");
            // 
            // ConnectionTestPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ConnectionTestPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.m_successPanel.ResumeLayout(false);
            this.m_successPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_successIcon)).EndInit();
            this.m_failurePanel.ResumeLayout(false);
            this.m_failurePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_failureIcon)).EndInit();
            this.m_footerPanel.ResumeLayout(false);
            this.m_progressPanel.ResumeLayout(false);
            this.m_progressPanel.PerformLayout();
            this.m_routineScrollPanel.ResumeLayout(false);
            this.m_routineScrollPanel.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
