/*
 * Shows the tail of a service log file in a read-only text box, loading it on a background worker
 * and offering File and Edit menus plus a matching context menu. The form owns a private model
 * that wraps the text box. Menu builders receive that model: their items read its Can* properties
 * when built and call its Copy, SelectAll, Clear and Lines members when clicked. Loading starts
 * from OnLoad once the menu strip is filled, and the model reports IsLoading changes back to the
 * form, which toggles the wait cursor. Closing the form cancels the worker and drops it, so late
 * worker events are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using StreamReader = System.IO.StreamReader;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public class ViewLogForm : Form
    {
        #region ViewLogForm
        /// <summary>
        /// Set this before the form loads: OnLoad builds the File menu once, and the Save item
        /// reads its caption from this value then, while its click reads it again to choose where
        /// the file goes.
        /// </summary>
        public bool IsServerCore {
            get { return m_model.IsServerCore; }
            set { m_model.IsServerCore = value; }
        }

        /// <summary>
        /// Wraps the form's text box; every menu item and IsServerCore go through it.
        /// </summary>
        private readonly ViewLogModel m_model;

        private MenuStrip m_menuStrip;
        private ContextMenuStrip m_contextMenuStrip;
        private TextBox m_textBox;
        /// <summary>
        /// Placeholder entry from the designer; ContextMenuOpening clears the strip and refills it
        /// with real items each time it opens.
        /// </summary>
        private ToolStripMenuItem dummyToolStripMenuItem;
        private IContainer components = null;

        public ViewLogForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since m_textBox is null until then.
            m_model = new ViewLogModel(m_textBox);
            m_model.PropertyChanged += ModelPropertyChanged;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling first stops a running worker from pushing text into controls that are
            // about to be disposed, and the model stops treating that worker as current.
            m_model.CancelWorker();
            base.OnClosing(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Drops any designer-made items so the strip holds only what FormMenu builds from the
            // model.
            m_menuStrip.Items.Clear();
            var menuItems = FormMenu.GetMenuItems(this, m_model);
            foreach (var item in menuItems)
                m_menuStrip.Items.Add(item.GetToolStripItem());
            // Loading starts last, after the menus exist.
            m_model.StartLoading();
        }

        private void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            // Items are rebuilt on every opening because each item copies its enabled state from
            // the model only when constructed; for example, CanCopy is true only if text is
            // selected at that moment and no load is running.
            m_contextMenuStrip.Items.Clear();
            var menuItems = FormMenu.GetContextMenuItems(m_model);
            foreach (var item in menuItems)
                m_contextMenuStrip.Items.Add(item.GetToolStripItem());
        }

        /// <summary>
        /// Matches by ordinal comparison against the names the model passes to ChangeProperty;
        /// other names are ignored.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "IsLoading", StringComparison.Ordinal))
                m_textBox.UseWaitCursor = m_model.IsLoading;
            else if (string.Equals(e.PropertyName, "Title", StringComparison.Ordinal))
                Text = m_model.Title;
        }

        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: text, sizes and layout come from the form's resources, and the
        /// text box is made read-only with the context menu attached.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(ViewLogForm));
            m_menuStrip = new MenuStrip();
            m_contextMenuStrip = new ContextMenuStrip(components);
            dummyToolStripMenuItem = new ToolStripMenuItem();
            m_textBox = new TextBox();
            m_contextMenuStrip.SuspendLayout();
            SuspendLayout();

            resources.ApplyResources(m_menuStrip, "m_menuStrip");
            m_menuStrip.Name = "m_menuStrip";

            m_contextMenuStrip.Items.AddRange(new ToolStripItem[] { dummyToolStripMenuItem });
            m_contextMenuStrip.Name = "m_contextMenuStrip";
            resources.ApplyResources(m_contextMenuStrip, "m_contextMenuStrip");
            m_contextMenuStrip.Opening += ContextMenuOpening;

            dummyToolStripMenuItem.Name = "dummyToolStripMenuItem";
            resources.ApplyResources(dummyToolStripMenuItem, "dummyToolStripMenuItem");

            m_textBox.BackColor = System.Drawing.SystemColors.Window;
            m_textBox.ContextMenuStrip = m_contextMenuStrip;
            resources.ApplyResources(m_textBox, "m_textBox");
            m_textBox.Name = "m_textBox";
            m_textBox.ReadOnly = true;

            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_textBox);
            Controls.Add(m_menuStrip);
            MainMenuStrip = m_menuStrip;
            Name = "ViewLogForm";
            m_contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #region FormMenu
        /// <summary>
        /// Builds menu models: the main strip gets File (Save or Save As, a separator, Exit) and
        /// Edit, while the context menu gets the Edit entries alone, so both surfaces share one set
        /// of commands.
        /// </summary>
        private static class FormMenu
        {
            public static IList<ContextMenuItem> GetMenuItems(Form form, ViewLogModel model)
            {
                var menuItems = new List<ContextMenuItem>();

                var fileItem = new FileMenuItem();
                AddFileMenuItems(fileItem.SubItems, form, model);
                menuItems.Add(fileItem);

                var editItem = new EditMenuItem(model);
                AddEditMenuItems(editItem.SubItems, model);
                menuItems.Add(editItem);

                return menuItems;
            }

            public static IList<ContextMenuItem> GetContextMenuItems(ViewLogModel model)
            {
                var menuItems = new List<ContextMenuItem>();

                // The context menu has no parent item, so the Edit entries go straight into the
                // top-level list.
                AddEditMenuItems(menuItems, model);

                return menuItems;
            }
            #region FileMenuItem
            /// <summary>
            /// A container only: GetToolStripItem wires Click solely for items without sub items,
            /// and AddFileMenuItems always fills this one, so its Invoke is not reached.
            /// </summary>
            private class FileMenuItem : ContextMenuItem
            {
                protected override string Name
                {
                    get { return Resources.MENU_LOG_VIEW_FILE; }
                }

                protected override void Invoke()
                {
                    throw new InvalidOperationException("This item should not be invoked.");
                }
            }

            private class SaveAsMenuItem : ContextMenuItem
            {
                /// <summary>
                /// Placeholders are filled in order with year, month, day and the executing
                /// assembly's version; the numbers have no zero padding, so month 3 gives "_3_".
                /// </summary>
                private const string LOG_FILE = "DirectAuthorizeAgent_{0}_{1}_{2}_{3}.log";
                private readonly ViewLogModel m_model;

                public SaveAsMenuItem(ViewLogModel model)
                {
                    m_model = model;
                }

                protected override string Name
                {
                    // On Server Core the item saves straight to the temp folder, so its caption
                    // switches from Save As to Save.
                    get { return m_model.IsServerCore ? Resources.MENU_LOG_VIEW_SAVE : Resources.MENU_LOG_VIEW_SAVE_AS; }
                }

                protected override void Invoke()
                {
                    var fileName = string.Format(CultureInfo.CurrentCulture, LOG_FILE,
                        DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    if (m_model.IsServerCore)
                    {
                        // No dialog on this branch: the file goes into the temp folder under the
                        // generated name, and the folder is reported only after a successful
                        // write.
                        var tempPath = Path.GetTempPath();
                        var path = Path.Combine(tempPath, fileName);
                        if (WriteStream(path, m_model.Lines))
                        {
                            MessageBox.ShowInformation(SafeFormat.Format(Resources.SAVING_LOG, tempPath));
                        }
                    }
                    else
                    {
                        using (var dialog = new SaveFileDialog())
                        {
                            dialog.DefaultExt = "log";
                            dialog.Filter = Resources.LOG_VIEW_SAVEAS_FILTER;
                            dialog.FileName = fileName;
                            // Only an OK result writes; a failed write has already shown its own
                            // error from WriteStream, so the return value is not needed here.
                            if (DialogResult.OK == dialog.ShowDialog())
                            {
                                WriteStream(dialog.FileName, m_model.Lines);
                            }
                        }
                    }
                }

                /// <summary>
                /// Opens the path with append set to false, so an existing file is overwritten, and
                /// writes the model's lines one per line. Any exception, including one from the
                /// constructor on a bad path, is shown as an error and turns into false; the
                /// finally disposes the writer either way, which also flushes it on success.
                /// </summary>
                private bool WriteStream(string path, IEnumerable<string> data)
                {
                    StreamWriter stream = null;
                    try
                    {
                        stream = new StreamWriter(path, false);
                        foreach (var line in m_model.Lines)
                        {
                            stream.WriteLine(line);
                        }
                        return true;
                    }
                    catch (Exception e)
                    {
                        MessageBox.ShowError(SafeFormat.Format(Resources.ERROR_SAVING_LOG, e.Message));
                        return false;
                    }
                    finally
                    {
                        if (stream != null) stream.Dispose();
                    }
                }
            }

            private class ExitMenuItem : ContextMenuItem
            {
                /// <summary>
                /// May be null; Invoke then does nothing.
                /// </summary>
                private readonly Form m_form;

                public ExitMenuItem(Form form)
                {
                    m_form = form;
                }

                protected override string Name
                {
                    get { return Resources.MENU_LOG_VIEW_EXIT; }
                }

                protected override void Invoke()
                {
                    if (m_form != null)
                        m_form.Close();
                }
            }
            #endregion FileMenuItem

            #region EditMenuItem
            private class EditMenuItem : ContextMenuItem
            {
                private readonly ViewLogModel m_model;

                public EditMenuItem(ViewLogModel model)
                {
                    m_model = model;
                }

                protected override string Name
                {
                    get { return Resources.MENU_LOG_VIEW_EDIT; }
                }

                /// <summary>
                /// Rebuilds the drop-down each time it opens, so Copy, Select All and Clear reflect
                /// the text box state at that moment instead of when OnLoad built the main menu.
                /// </summary>
                protected override void AddSubMenuOpeningHandler(ToolStripMenuItem item)
                {
                    item.DropDownOpening += (o, e) =>
                    {
                        item.DropDownItems.Clear();
                        var subItems = FormMenu.GetContextMenuItems(m_model);
                        foreach (var subItem in subItems)
                        {
                            item.DropDownItems.Add(subItem.GetToolStripItem());
                        }
                    };
                }

                /// <summary>
                /// Never wired to Click, because GetToolStripItem gives Click only to items without
                /// SubItems and GetMenuItems always fills this one.
                /// </summary>
                protected override void Invoke()
                {
                    throw new InvalidOperationException("This item should not be invoked.");
                }
            }

            private class CopyMenuItem : ContextMenuItem
            {
                private readonly ViewLogModel m_model;

                public CopyMenuItem(ViewLogModel model)
                {
                    m_model = model;
                    // Read once here; keeping it current depends on callers rebuilding items
                    // before each display.
                    IsEnabled = model.CanCopy;
                }

                protected override string Name
                {
                    get { return Resources.MENU_LOG_VIEW_COPY; }
                }

                protected override void Invoke()
                {
                    m_model.Copy();
                }
            }

            private class SelectAllMenuItem : ContextMenuItem
            {
                private readonly ViewLogModel m_model;

                public SelectAllMenuItem(ViewLogModel model)
                {
                    m_model = model;
                    IsEnabled = model.CanSelectAll;
                }

                protected override string Name
                {
                    get { return Resources.MENU_LOG_VIEW_SELECT_ALL; }
                }

                protected override void Invoke()
                {
                    m_model.SelectAll();
                }
            }

            private class ClearMenuItem : ContextMenuItem
            {
                private readonly ViewLogModel m_model;

                public ClearMenuItem(ViewLogModel model)
                {
                    m_model = model;
                    // Clear and Select All share one rule: enabled only when no load is running
                    // and the text box holds text.
                    IsEnabled = model.CanClear;
                }

                protected override string Name
                {
                    get { return Resources.MENU_LOG_VIEW_CLEAR; }
                }

                protected override void Invoke()
                {
                    m_model.Clear();
                }
            }
            #endregion EditMenuItem

            /// <summary>
            /// A null list is ignored rather than thrown on.
            /// </summary>
            private static void AddFileMenuItems(IList<ContextMenuItem> items, Form form, ViewLogModel model)
            {
                if (items == null) return;

                items.Add(new SaveAsMenuItem(model));
                items.Add(ContextMenuItem.Separator);
                items.Add(new ExitMenuItem(form));
            }

            private static void AddEditMenuItems(IList<ContextMenuItem> items, ViewLogModel model)
            {
                if (items == null) return;

                items.Add(new CopyMenuItem(model));
                items.Add(new SelectAllMenuItem(model));
                items.Add(ContextMenuItem.Separator);
                items.Add(new ClearMenuItem(model));
            }
        }

        /// <summary>
        /// Base for menu entries kept as plain objects and turned into ToolStrip items on demand;
        /// Name gives the caption, IsEnabled the initial Enabled state, and Invoke the click
        /// action.
        /// </summary>
        private abstract class ContextMenuItem
        {
            #region Static
            /// <summary>
            /// Returns a fresh instance on every read, so each strip gets its own
            /// ToolStripSeparator and no item is shared between owners.
            /// </summary>
            public static ContextMenuItem Separator
            {
                get { return new SeparatorMenuItem(); }
            }

            private class SeparatorMenuItem : ContextMenuItem
            {
                protected override string Name
                {
                    get { return "-"; }
                }

                protected override void Invoke()
                {
                    throw new InvalidOperationException("This item should not be invoked.");
                }

                /// <summary>
                /// Overrides the base so no menu item, Click handler or sub items are made for a
                /// separator.
                /// </summary>
                public override ToolStripItem GetToolStripItem()
                {
                    return new ToolStripSeparator();
                }
            }
            #endregion Static

            /// <summary>
            /// Defaults to enabled, with an empty sub item list that builders fill after
            /// construction.
            /// </summary>
            protected ContextMenuItem()
            {
                SubItems = new List<ContextMenuItem>();
                IsEnabled = true;
            }

            public bool IsEnabled { get; set; }
            public IList<ContextMenuItem> SubItems { get; private set; }
            protected abstract string Name { get; }

            /// <summary>
            /// Leaf items get Click wired to Invoke; items with children get the opening hook, then
            /// each child is converted recursively. For Edit this means the initial children are
            /// added here and replaced on each DropDownOpening.
            /// </summary>
            public virtual ToolStripItem GetToolStripItem()
            {
                var item = new ToolStripMenuItem(Name) { Enabled = IsEnabled };
                if (!SubItems.Any())
                {
                    item.Click += MenuItemClick;
                }
                else
                {
                    AddSubMenuOpeningHandler(item);
                }
                foreach(var subItem in SubItems) 
                    item.DropDownItems.Add(subItem.GetToolStripItem());
                return item;
            }

            protected abstract void Invoke();

            private void MenuItemClick(object sender, EventArgs e)
            {
                Invoke();
            }

            protected virtual void AddSubMenuOpeningHandler(ToolStripMenuItem item) { }
        }
        #endregion FormMenu

        #region ViewLogModel
        /// <summary>
        /// Wraps the text box, runs one background load at a time, and raises PropertyChanged for
        /// IsLoading. A worker counts only while it is the one stored in m_loadWorker; its DoWork,
        /// progress and completion handlers each return early for any other sender.
        /// </summary>
        private class ViewLogModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Read window in bytes, 1024 * 1024 = 1,048,576; about this many bytes from the end of
            /// the log are loaded.
            /// </summary>
            private const int INITIAL_MAX_READ_COUNT = 1024 * 1024;

            private readonly TextBox m_textBox;
            private bool m_isLoading;
            /// <summary>
            /// Set while the text box shows an error message instead of log text, so the next batch
            /// of lines clears it first.
            /// </summary>
            private string m_errorMessage;
            private BackgroundWorker m_loadWorker;
            private bool m_isServerCore = false;

            /// <summary>
            /// Starts with an empty delegate, so the event is never null even without subscribers.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            public ViewLogModel(TextBox textBox)
            {
                m_textBox = textBox;
            }

            public bool IsServerCore {
                get { return m_isServerCore; }
                set { m_isServerCore = value; }
            }
            public bool CanClear
            {
                // While a load runs, this and the other Can* properties report false, which keeps
                // the Edit commands disabled.
                get { return !IsLoading && m_textBox.TextLength > 0; }
            }

            public bool CanCopy
            {
                get { return !IsLoading && m_textBox.SelectionLength > 0; }
            }

            public bool CanSelectAll
            {
                get { return !IsLoading && m_textBox.TextLength > 0; }
            }

            public bool IsLoading
            {
                get { return m_isLoading; }
                private set { ChangeProperty(ref m_isLoading, value, "IsLoading"); }
            }

            /// <summary>
            /// Read from the text box itself, so Save writes exactly what is displayed, including
            /// after Clear.
            /// </summary>
            public IEnumerable<string> Lines
            {
                get { return m_textBox.Lines; }
            }

            public string Title
            {
                get { return Resources.TITLE_LOG_VIEW; }
            }

            /// <summary>
            /// Requests cancellation and forgets the worker; events it raises afterwards fail the
            /// sender check and are ignored. IsLoading is reset here because the dropped worker's
            /// completion handler will not reset it.
            /// </summary>
            public void CancelWorker()
            {
                if (m_loadWorker != null)
                {
                    m_loadWorker.CancelAsync();
                    m_loadWorker = null;
                }
                IsLoading = false;
            }

            public void Clear()
            {
                m_textBox.Clear();
            }

            public void Copy()
            {
                m_textBox.Copy();
            }

            public void SelectAll()
            {
                m_textBox.SelectAll();
            }

            public void StartLoading()
            {
                // A call while the current worker is busy is ignored.
                if (m_loadWorker != null && m_loadWorker.IsBusy) return;

                m_loadWorker = new BackgroundWorker
                               {
                                   WorkerReportsProgress = true,
                                   WorkerSupportsCancellation = true,
                               };
                m_loadWorker.DoWork += LoadWorkerDoWork;
                m_loadWorker.ProgressChanged += LoadWorkerProgressChanged;
                m_loadWorker.RunWorkerCompleted += LoadWorkerRunWorkerCompleted;
                // Raised before the worker starts, so the form shows the wait cursor for the whole
                // load.
                IsLoading = true;
                m_loadWorker.RunWorkerAsync();
            }

            private void LoadWorkerDoWork(object sender, DoWorkEventArgs e)
            {
                var worker = (BackgroundWorker)sender;
                // Runs on a worker thread; a worker that was replaced or dropped before it got
                // here does nothing.
                if (worker != m_loadWorker) return;

                var offset = 0L;
                var readCount = (long)INITIAL_MAX_READ_COUNT;
                var token = new CancellationToken(worker);
                // Wait the service to crate the log file.
                try
                {
                    var service = new Service(LogSettings.ServiceName);
                    // Starts the service named by LogSettings.ServiceName with a token built from
                    // this worker. A cancellation exception sets e.Cancel, which the last line of
                    // this method overwrites; any other exception is rethrown as ZalmevikException
                    // naming the service, and RunWorkerCompleted shows it.
                    service.Start(token);
                }
                catch (OperationCanceledException)
                {
                    Log.Verbose("Change zone operation is cancelled.");
                    e.Cancel = true;
                }
                catch (Exception ex)
                {
                    throw new ZalmevikException(string.Format(Resources.ERROR_LOG_SERVICE_NOT_STARTED, LogSettings.ServiceName), ex);
                }

                var logFile = LogSettings.LogFile;
                // A missing or empty path fails the load with ERROR_LOG_FILE_NOT_FOUND, shown by
                // the completion handler.
                if (string.IsNullOrEmpty(logFile))
                {
                    throw new ZalmevikException(Resources.ERROR_LOG_FILE_NOT_FOUND);
                }
                var lines = new List<string>();
                string line = null;
                try
                {
                    // Shared read, write and delete access lets other processes keep writing to or
                    // deleting the file while it is open here.
                    using (var stream = File.Open(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        // Chooses the window: for a 3 MiB file, offset becomes 3,145,728 -
                        // 1,048,576 = 2,097,152 and readCount stays 1,048,576; for a 500-byte
                        // file, offset stays 0 and readCount becomes 500.
                        if (stream.Length > INITIAL_MAX_READ_COUNT)
                            offset = stream.Length - INITIAL_MAX_READ_COUNT;
                        else
                            readCount = stream.Length;
                        // The seek is by bytes, so reading begins wherever that offset falls
                        // rather than at a line start.
                        stream.Seek(offset, SeekOrigin.Begin);
                        using (var reader = new StreamReader(stream))
                        {
                            while (true)
                            {
                                line = reader.ReadLine();
                                if (line == null) break;
                                lines.Add(line);
                                // Stops on cancellation or once the stream has moved past the
                                // window end. Position includes bytes StreamReader has buffered
                                // ahead, so this check counts buffered bytes, not lines returned.
                                if (worker.CancellationPending || stream.Position > (offset + readCount))
                                    break;
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    // An I/O failure is reported as the Exception object; lines gathered so far
                    // are still reported afterwards by the finally block.
                    worker.ReportProgress(0, ex);
                }
                finally
                {
                    // Lines read before an I/O error still reach the screen. In
                    // LoadWorkerProgressChanged, the exception report first replaces the text with
                    // its message and sets m_errorMessage; the lines report then clears that
                    // message and appends the lines.
                    if (lines.Count > 0)
                    {
                        worker.ReportProgress(0, lines.ToArray());
                    }
                }
                // The final cancelled state comes only from CancellationPending, overriding any
                // earlier e.Cancel.
                e.Cancel = worker.CancellationPending;
            }

            private void LoadWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                // Reports can arrive after the form has closed and its controls are disposed.
                if (m_textBox.IsDisposed) return;

                var worker = (BackgroundWorker)sender;
                if (worker != m_loadWorker) return;

                // UserState is either a string array or an Exception; the other cast gives null
                // and its branch is skipped.
                var lines = e.UserState as string[];
                var exception = e.UserState as Exception;
                // Walks up to the top-level control so the whole form's layout is suspended while
                // the text changes.
                Control control = m_textBox;
                while (control.Parent != null)
                    control = control.Parent;
                try
                {
                    control.SuspendLayout();
                    if (m_errorMessage != null)
                    {
                        m_textBox.Clear();
                        m_errorMessage = null;
                    }
                    // AppendText ignores null, so an exception report appends nothing.
                    AppendText(lines);

                    if (exception != null)
                    {
                        m_errorMessage = exception.Message;
                        m_textBox.Clear();
                        m_textBox.Text = m_errorMessage;
                    }
                }
                finally
                {
                    control.ResumeLayout();
                }
            }

            private void LoadWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // Completion can arrive after the form is disposed; nothing is touched then.
                if (m_textBox.IsDisposed) return;

                var worker = (BackgroundWorker)sender;
                if (worker != m_loadWorker) return;

                IsLoading = false;
                // A cancelled load ends silently; an error thrown in DoWork, such as the
                // ZalmevikException for a missing log file, is logged and shown in a message box.
                if (e.Cancelled) return;

                if (e.Error != null)
                {
                    Log.Error("Failed to load log: {0}", e.Error);
                    MessageBox.ShowError(e.Error.Message);
                }
            }

            /// <summary>
            /// Appends a batch while keeping the user's view: if the scroll position was at or near
            /// the bottom, it follows the new end, otherwise it stays put. The selection is
            /// restored either way.
            /// </summary>
            void AppendText(string[] lines)
            {
                if (lines == null) return;
                var selectionStart = m_textBox.SelectionStart;
                var selectionLength = m_textBox.SelectionLength;
                // Number of fully visible lines, leaving room for a horizontal scroll bar.
                // Example: a client height of 300, a scroll bar of 17 and a font height of 13 give
                // (300 - 17) / 13 = 21.
                int servelineCount = (m_textBox.ClientSize.Height - SystemInformation.HorizontalScrollBarHeight)
                                     / m_textBox.Font.Height;
                int nPos = NativeMethods.GetScrollPos(m_textBox.Handle, NativeMethods.SB_VERT);
                int nPosMin, nPosMax;

                NativeMethods.GetScrollRange(m_textBox.Handle, NativeMethods.SB_VERT, out nPosMin, out nPosMax);
                // Counts as at the bottom when within one line of the last full page: with a max
                // of 100 and 21 visible lines, any nPos of 78 or more qualifies.
                var moveToBottom = nPos >= nPosMax - servelineCount - 1;

                // Replaces the whole text with the old lines plus the new ones, which resets the
                // scroll position and selection; both are restored below.
                m_textBox.Lines = m_textBox.Lines
                                           .Concat(lines)
                                           .ToArray();

                if (moveToBottom)
                {
                    NativeMethods.GetScrollRange(m_textBox.Handle, NativeMethods.SB_VERT, out nPosMin, out nPosMax);
                    // The range is read again because the new lines enlarged it; nPos becomes the
                    // new max minus one page.
                    nPos = nPosMax - servelineCount;
                }
                NativeMethods.SetScrollPos(m_textBox.Handle, NativeMethods.SB_VERT, nPos, true);
                // SetScrollPos only moves the bar; the posted WM_VSCROLL, with SB_THUMBPOSITION in
                // the low word and nPos in the high word (0x10000 * nPos), makes the edit control
                // scroll its text to match.
                NativeMethods.PostMessageA(m_textBox.Handle, NativeMethods.WM_VSCROLL,
                    NativeMethods.SB_THUMBPOSITION + 0x10000 * nPos, 0);
                m_textBox.SelectionStart = selectionStart;
                m_textBox.SelectionLength = selectionLength;

                // The wait cursor clears as soon as the first batch is shown, before
                // RunWorkerCompleted.
                IsLoading = false;
            }

            private void ChangeProperty<T>(ref T field, T value, string propertyName)
            {
                // Equal values raise nothing, so handlers see only real changes.
                if (EqualityComparer<T>.Default.Equals(field, value)) return;

                field = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #region NativeMethods
            /// <summary>
            /// Win32 scroll bar functions and constants from user32.dll used by AppendText; SB_VERT
            /// selects the vertical bar.
            /// </summary>
            private static class NativeMethods
            {
                public const int SB_HORZ = 0x0;
                public const int SB_VERT = 0x1;
                public const int WM_HSCROLL = 0x114;
                public const int WM_VSCROLL = 0x115;
                public const int SB_THUMBPOSITION = 4;
                public const int SB_BOTTOM = 7;
                public const int SB_OFFSET = 13;
                [DllImport("user32.dll")]
                public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

                [DllImport("user32.dll", CharSet = CharSet.Auto)]
                public static extern int GetScrollPos(IntPtr hWnd, int nBar);

                [DllImport("user32.dll")]
                public static extern bool PostMessageA(IntPtr hWnd, int nBar, int wParam, int lParam);

                [DllImport("user32.dll")]
                public static extern bool GetScrollRange(IntPtr hWnd, int nBar, out int lpMinPos, out int lpMaxPos);
            }
            #endregion NativeMethods
        }
        #endregion ViewLogModel
        #endregion ViewLogForm
    }
}
