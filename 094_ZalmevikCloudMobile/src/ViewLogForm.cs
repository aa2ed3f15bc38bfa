/*
 * Shows a log file in a read-only text box and keeps it current by polling the file once a second
 * on a BackgroundWorker, appending only what was added since the last read. ViewLogForm builds its
 * menu bar and context menu from ContextMenuItem trees produced by FormMenu, and every item acts
 * through one ViewLogModel that owns the worker and the text box's contents. The model's
 * PropertyChanged drives the form's caption and wait cursor. Loading starts in OnLoad after the
 * menus exist and is cancelled in OnClosing; worker callbacks compare their sender with the
 * current worker so that reports from a cancelled worker are dropped. Menus are rebuilt whenever
 * they open because each item's enabled state is fixed when the item is constructed.
 */
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile
{
    public class ViewLogForm : BaseForm
    {
        private readonly ViewLogModel m_model;

        private IContainer components;
        private MenuStrip m_menuStrip;
        private ContextMenuStrip m_contextMenuStrip;
        private TextBox m_textBox;
        /// <summary>
        /// Placeholder in the context menu; ContextMenuOpening clears it and puts the live items in
        /// its place.
        /// </summary>
        private ToolStripMenuItem dummyToolStripMenuItem;

        public ViewLogForm(string filePath, string title)
        {
            InitializeComponent();
            // The model needs the text box, so it can only be created after InitializeComponent
            // has built it.
            m_model = new ViewLogModel(m_textBox, filePath);
            // Subscribing before Title is set lets that first change reach ModelPropertyChanged
            // and set the caption. A null title equals the field's initial value and raises
            // nothing.
            m_model.PropertyChanged += ModelPropertyChanged;
            m_model.Title = title;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling first drops the model's worker reference, so progress or completion
            // events still queued fail the identity check and do not touch the closing form. It
            // also clears the wait cursor.
            m_model.CancelWorker();
            base.OnClosing(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Removes whatever the designer put in the strip, so the bar holds only the File and
            // Edit menus built from the model.
            m_menuStrip.Items.Clear();
            foreach (ContextMenuItem menuItem in FormMenu.GetMenuItems(this, m_model))
            {
                m_menuStrip.Items.Add(menuItem.GetToolStripItem());
            }

            // Runs after the menus exist. When the file path is empty nothing starts and IsLoading
            // stays false.
            m_model.StartLoading();
        }

        private void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            // Rebuilt on every opening because Copy, Select All and Clear read CanCopy,
            // CanSelectAll and CanClear only in their constructors. Reusing old items would show
            // stale states, e.g. Copy still disabled after the user selects text.
            m_contextMenuStrip.Items.Clear();
            foreach (ContextMenuItem menuItem in FormMenu.GetContextMenuItems(m_model))
            {
                m_contextMenuStrip.Items.Add(menuItem.GetToolStripItem());
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are matched ordinally against the strings passed to ChangeProperty; any other
            // name is ignored.
            if (string.Equals(e.PropertyName, "IsLoading", StringComparison.Ordinal))
            {
                // The wait cursor follows IsLoading, which turns true in StartLoading and false on
                // the first progress report, on completion or on cancellation.
                m_textBox.UseWaitCursor = m_model.IsLoading;
            }
            else if (string.Equals(e.PropertyName, "Title", StringComparison.Ordinal))
            {
                Text = m_model.Title;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: texts and layout come from the form's resources, the read-only
        /// text box gets the context menu, and the menu's Opening event is wired to
        /// ContextMenuOpening.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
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

            m_textBox.BackColor = SystemColors.Window;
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

        #region Context Menu

        /// <summary>
        /// Describes a menu entry apart from WinForms; GetToolStripItem turns a tree of these into
        /// ToolStrip items and wires Click to Invoke only on leaves.
        /// </summary>
        private abstract class ContextMenuItem
        {
            /// <summary>
            /// Returns a new instance on each read, so each list gets its own separator object.
            /// </summary>
            public static ContextMenuItem Separator
            {
                get { return new SeparatorMenuItem(); }
            }

            protected ContextMenuItem()
            {
                SubItems = new List<ContextMenuItem>();
                // Items start enabled; subclasses overwrite IsEnabled from model state in their
                // constructors.
                IsEnabled = true;
            }

            protected abstract string Name { get; }

            protected abstract void Invoke();

            public bool IsEnabled { get; set; }

            public IList<ContextMenuItem> SubItems { get; private set; }

            protected virtual void AddSubMenuOpeningHandler(ToolStripMenuItem item) { }

            public virtual ToolStripItem GetToolStripItem()
            {
                var item = new ToolStripMenuItem(Name) { Enabled = IsEnabled };

                // Items with sub-items open a drop-down instead of acting, so only leaves get a
                // Click handler and parents get the hook that can rebuild their drop-down.
                if (!SubItems.Any())
                {
                    item.Click += MenuItemClick;
                }
                else
                {
                    AddSubMenuOpeningHandler(item);
                }

                // Sub-items are converted recursively. For Edit this first set is replaced each
                // time its drop-down opens.
                foreach(ContextMenuItem subItem in SubItems)
                {
                    item.DropDownItems.Add(subItem.GetToolStripItem());
                }

                return item;
            }

            private void MenuItemClick(object sender, EventArgs e)
            {
                Invoke();
            }

            /// <summary>
            /// Overrides GetToolStripItem to return a plain separator, so the base Click wiring,
            /// and with it Invoke, is never attached.
            /// </summary>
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

                public override ToolStripItem GetToolStripItem()
                {
                    return new ToolStripSeparator();
                }
            }
        }

        #endregion Context Menu

        #region Menu

        /// <summary>
        /// Assembles menu trees: the menu bar gets File (Save As, Exit) and Edit, while the context
        /// menu is the Edit list at top level. Both read the same model.
        /// </summary>
        private class FormMenu
        {
            public static IList<ContextMenuItem> GetMenuItems(Form form, ViewLogModel model)
            {
                var menu = new List<ContextMenuItem>();

                var file = new FileMenuItem();
                // File's children are built once here and never refreshed; Save As and Exit stay
                // enabled.
                AddFileMenuItems(file.SubItems, form, model);
                menu.Add(file);

                var edit = new EditMenuItem(model);
                // These Edit children carry the enabled states of this moment; EditMenuItem
                // rebuilds them on each opening.
                AddEditMenuItems(edit.SubItems, model);
                menu.Add(edit);

                return menu;
            }

            public static IList<ContextMenuItem> GetContextMenuItems(ViewLogModel model)
            {
                var menu = new List<ContextMenuItem>();
                AddEditMenuItems(menu, model);
                return menu;
            }

            private static void AddFileMenuItems(IList<ContextMenuItem> items, Form form, ViewLogModel model)
            {
                if (items == null) { return; }

                items.Add(new SaveAsMenuItem(model));
                items.Add(new ExitMenuItem(form));
            }

            private static void AddEditMenuItems(IList<ContextMenuItem> items, ViewLogModel model)
            {
                if (items == null) { return; }

                items.Add(new CopyMenuItem(model));
                items.Add(new SelectAllMenuItem(model));
                items.Add(ContextMenuItem.Separator);
                items.Add(new ClearMenuItem(model));
            }

            /// <summary>
            /// A pure parent: it is always given sub-items, so GetToolStripItem never wires its
            /// Click and Invoke is not reached through the menus.
            /// </summary>
            private class FileMenuItem : ContextMenuItem
            {
                protected override string Name
                {
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_FILE); }
                }

                protected override void Invoke()
                {
                    throw new InvalidOperationException("This item should not be invoked.");
                }
            }

            private class SaveAsMenuItem : ContextMenuItem
            {
                private readonly ViewLogModel m_model;

                public SaveAsMenuItem(ViewLogModel model)
                {
                    m_model = model;
                }

                protected override string Name
                {
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_SAVE_AS); }
                }

                /// <summary>
                /// Writes the text box's current lines, not the file on disk, so cleared text or a
                /// displayed error message is what gets saved. The chosen file is overwritten
                /// because append is false, and every line, including the last, ends with a line
                /// break.
                /// </summary>
                protected override void Invoke()
                {
                    using (var dialog = new SaveFileDialog())
                    {
                        dialog.Filter = Resx.GetString(() => Properties.Resources.VIEW_LOG_SAVE_AS_FILTER);
                        // Cancelling the dialog writes nothing.
                        if (DialogResult.OK == dialog.ShowDialog())
                        {
                            using (var streamWriter = new StreamWriter(dialog.FileName, false))
                            {
                                foreach (string line in m_model.Lines)
                                {
                                    streamWriter.WriteLine(line);
                                }
                            }
                        }
                    }
                }
            }

            private class ExitMenuItem : ContextMenuItem
            {
                private readonly Form m_form;

                public ExitMenuItem(Form form)
                {
                    m_form = form;
                }

                protected override string Name
                {
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_EXIT); }
                }

                protected override void Invoke()
                {
                    // Close raises OnClosing on this form, which stops the polling worker.
                    if (m_form != null)
                    {
                        m_form.Close();
                    }
                }
            }

            private class EditMenuItem : ContextMenuItem
            {
                private readonly ViewLogModel m_model;

                public EditMenuItem(ViewLogModel model)
                {
                    m_model = model;
                }

                protected override string Name
                {
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_EDIT); }
                }

                /// <summary>
                /// Clears and refills the Edit drop-down on each opening, for the same reason the
                /// context menu is rebuilt: enablement is read only at construction.
                /// </summary>
                protected override void AddSubMenuOpeningHandler(ToolStripMenuItem item)
                {
                    item.DropDownOpening += (o, e) => {
                        item.DropDownItems.Clear();
                        foreach (ContextMenuItem menuItem in FormMenu.GetContextMenuItems(m_model))
                        {
                            item.DropDownItems.Add(menuItem.GetToolStripItem());
                        }
                    };
                }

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
                    // Enabled only when text is selected and no load is pending.
                    IsEnabled = model.CanCopy;
                }

                protected override string Name
                {
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_COPY); }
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
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_SELECT_ALL); }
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
                    IsEnabled = model.CanClear;
                }

                protected override string Name
                {
                    get { return Resx.GetString(() => Properties.Resources.MENUITEM_VIEW_LOG_CLEAR); }
                }

                protected override void Invoke()
                {
                    // Empties only the view. The file and the worker's read offset are untouched,
                    // so later polls append only newly written text.
                    m_model.Clear();
                }
            }
        }

        #endregion Menu

        #region ViewModel

        /// <summary>
        /// Owns the text box contents and the polling worker. The worker reads on a background
        /// thread and hands text or an IOException to ReportProgress; the handlers run on the UI
        /// thread and append or show it.
        /// </summary>
        private class ViewLogModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Delay between polls, and also before the first read.
            /// </summary>
            private const int POOL_TIMEOUT_MS = 1000;

            private readonly TextBox m_textBox;
            private readonly string m_filePath;

            private string m_title;
            private bool m_isLoading;
            /// <summary>
            /// Text of the error currently shown in place of the log, or null; while it is set, the
            /// next report clears the box first.
            /// </summary>
            private string m_errorMessage;

            /// <summary>
            /// Current worker, or null after CancelWorker; handlers compare their sender with it to
            /// drop events from a replaced or cancelled worker.
            /// </summary>
            private BackgroundWorker m_loadWorker;

            public ViewLogModel(TextBox textBox, string filePath)
            {
                m_textBox = textBox;
                m_filePath = filePath;
            }

            public bool CanClear
            {
                // All three Can properties are false while loading; Clear and Select All need some
                // text, and Copy needs a selection.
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
                // Only the load flow and CancelWorker change this, each through ChangeProperty, so
                // the form hears only real changes.
                private set { ChangeProperty(ref m_isLoading, value, "IsLoading"); }
            }

            public IEnumerable<string> Lines
             {
                get { return m_textBox.Lines; }
            }

            public string Title
            {
                get { return m_title; }
                set { ChangeProperty(ref m_title, value, "Title"); }
            }

            public void CancelWorker()
            {
                // CancelAsync only requests a stop, and DoWork sees it at the top of its next
                // loop, up to about one poll interval later. Dropping the reference at once makes
                // later events from this worker fail the identity checks.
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
                // A running worker is left alone, so repeated calls never start a second poller.
                if (m_loadWorker != null && m_loadWorker.IsBusy)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(m_filePath))
                {
                    m_loadWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                    m_loadWorker.DoWork += LoadWorkerDoWork;
                    m_loadWorker.ProgressChanged += LoadWorkerProgressChanged;
                    m_loadWorker.RunWorkerCompleted += LoadWorkerRunWorkerCompleted;

                    // Set before RunWorkerAsync so the wait cursor shows before any report can
                    // arrive.
                    IsLoading = true;
                    m_loadWorker.RunWorkerAsync(m_filePath);
                }
            }

            private void LoadWorkerDoWork(object sender, DoWorkEventArgs e)
            {
                var worker = (BackgroundWorker)sender;
                // If the model has already moved on to another worker or to null, this worker
                // exits without polling.
                if (worker != m_loadWorker) { return; }

                string filePath = (string)e.Argument;
                // Byte offset just past the text already sent; each poll reads only from here to
                // the end.
                long position = 0;
                Exception error = null;
                // Becomes true after the first successful open, so an empty file is reported once
                // and not on every poll.
                bool loaded = false;

                do
                {
                    // Inside the loop this is the only exit apart from an escaping exception;
                    // setting Cancel makes RunWorkerCompleted see Cancelled.
                    if (worker.CancellationPending) { e.Cancel = true; break; }
                    // Because the sleep comes before the read, the first text appears about one
                    // second after loading starts.
                    Thread.Sleep(POOL_TIMEOUT_MS);

                    var lines = new StringBuilder();

                    try
                    {
                        // Opened fresh on each poll with Write and Delete sharing, so the writing
                        // program can keep appending. A missing or renamed file shows up on the
                        // next poll as an IOException.
                        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                        {
                            // Equal length means nothing new; otherwise reading resumes at the
                            // offset. Example: after a first read of 1,200 bytes, position is
                            // 1,200, and if the file now holds 1,500 bytes, only the last 300 are
                            // read.
                            if (stream.Length != position)
                            {
                                stream.Seek(position, SeekOrigin.Begin);
                                var reader = new StreamReader(stream);
                                string line = reader.ReadLine();
                                while (line != null)
                                {
                                    lines.AppendLine(line);
                                    line = reader.ReadLine();
                                }

                                // The reader has drained the stream, so its position marks where
                                // the next poll starts. A successful read also forgets the last
                                // error.
                                position = stream.Position;
                                error = null;
                            }
                            else if (!loaded)
                            {
                                // An empty file is still reported once, so the view leaves its
                                // loading state.
                                worker.ReportProgress(0, null);
                            }
                            loaded = true;
                        }
                    }
                    catch (IOException ex)
                    {
                        // An error whose message matches the last one is not reported again, so a
                        // missing file is shown once instead of every second. The continue still
                        // runs the finally block and goes on to the next poll.
                        if ((error != null) && (error.Message == ex.Message)) { continue; }
                        error = ex;
                        // Resetting the offset makes the next successful open read the whole file
                        // again. Because an error is on screen by then, the progress handler
                        // clears it first, so the box again holds the file's full content.
                        position = 0;
                        worker.ReportProgress(0, ex);
                    }
                    finally
                    {
                        // Runs on every path, including after a caught error, so any text gathered
                        // in this poll is sent; an empty builder sends nothing.
                        if (lines.Length > 0)
                        {
                            worker.ReportProgress(0, lines.ToString());
                        }
                    }
                } while (true);
            }

            private void LoadWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                // The report may arrive after the form has closed and disposed the text box.
                if (m_textBox.IsDisposed) { return; }

                var worker = (BackgroundWorker)sender;
                if (worker != m_loadWorker) { return; }

                string lines = e.UserState as string;
                Exception error = e.UserState as Exception;

                // Layout is suspended on the top-level parent so that the clear, the append and
                // the scroll land as one update.
                Control parent = m_textBox;
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                }

                try
                {
                    parent.SuspendLayout();

                    // New text replaces a displayed error instead of following it.
                    if (m_errorMessage != null)
                    {
                        m_textBox.Clear();
                        m_errorMessage = null;
                    }

                    // AppendText ignores null, which lets the one-time empty-file report and the
                    // error reports pass through.
                    AppendText(lines);

                    // An error wipes the log text and shows only its message; DoWork reset the
                    // offset to 0, so the text returns in full once reading works again.
                    if (error != null)
                    {
                        m_errorMessage = error.Message;
                        m_textBox.Clear();
                        m_textBox.Text = m_errorMessage;
                    }

                    // Any report, whether it carries text, an error or nothing, ends the loading
                    // state.
                    IsLoading = false;
                }
                finally
                {
                    parent.ResumeLayout();
                }
            }

            private void LoadWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                if (m_textBox.IsDisposed) { return; }

                var worker = (BackgroundWorker)sender;
                if (worker != m_loadWorker) { return; }

                IsLoading = false;
                // Within its loop DoWork stops only by cancellation or by an exception that is not
                // an IOException, such as UnauthorizedAccessException from File.Open. Such an
                // exception ends polling and its message is shown once.
                if (e.Cancelled) { return; }

                if (e.Error != null)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(e.Error.Message);
                }
            }

            /// <summary>
            /// Appends new text while keeping the user's selection. Unless the view was at the
            /// bottom, the scroll position is also kept; at the bottom the view follows the new
            /// lines.
            /// </summary>
            private void AppendText(string lines)
            {
                if (lines == null) { return; }

                int selectionStart = m_textBox.SelectionStart;
                int selectionLength = m_textBox.SelectionLength;
                // Visible line count: the client height minus a horizontal scroll bar's height,
                // divided by the line height. Example: 317 pixels, a 17-pixel bar and a 15-pixel
                // font give (317 - 17) / 15 = 20 lines.
                int contentHeight = (m_textBox.ClientSize.Height - SystemInformation.HorizontalScrollBarHeight) / m_textBox.Font.Height;

                int scrollPos = NativeMethods.GetScrollPos(m_textBox.Handle, NativeMethods.SB_VERT);
                int minScroll, maxScroll;
                NativeMethods.GetScrollRange(m_textBox.Handle, NativeMethods.SB_VERT, out minScroll, out maxScroll);
                // At the bottom means the position reaches the last full page, with one line of
                // slack. Example: with maxScroll 119 and 20 visible lines, any position from 98 up
                // counts.
                bool atBottom = scrollPos >= maxScroll - contentHeight - 1;

                // AppendText moves the caret to the end and may scroll, which is why selection and
                // scroll position were saved first.
                m_textBox.AppendText(lines);

                if (atBottom)
                {
                    // The range grew with the new text, so it is read again and the position set
                    // to the new last page.
                    NativeMethods.GetScrollRange(m_textBox.Handle, NativeMethods.SB_VERT, out minScroll, out maxScroll);
                    scrollPos = maxScroll - contentHeight;
                }

                // SetScrollPos moves only the bar. The posted WM_VSCROLL carries SB_THUMBPOSITION
                // in the low word and the position in the high word (65536 times the position),
                // which makes the text box scroll its content to match.
                NativeMethods.SetScrollPos(m_textBox.Handle, NativeMethods.SB_VERT, scrollPos, true);
                NativeMethods.PostMessageA(m_textBox.Handle, NativeMethods.WM_VSCROLL, NativeMethods.SB_THUMBPOSITION + 65536 * scrollPos, 0);

                // Restores the selection the append moved, so text the user has selected survives
                // polling.
                m_textBox.SelectionStart = selectionStart;
                m_textBox.SelectionLength = selectionLength;
                IsLoading = false;
            }

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Stores the value and raises PropertyChanged only when it differs by the type's
            /// default equality; e.g. setting IsLoading to false while it is already false raises
            /// nothing.
            /// </summary>
            private void ChangeProperty<T>(ref T field, T value, string propertyName)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) { return; }

                field = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion INotifyPropertyChanged

            #region NativeMethods

            /// <summary>
            /// Win32 scroll bar calls from user32 that AppendText uses to read and set the text
            /// box's vertical scroll position.
            /// </summary>
            private static class NativeMethods
            {
                public const int SB_HORZ = 0x0;
                public const int SB_VERT = 0x1;
                public const int WM_HSCROLL = 0x0114;
                public const int WM_VSCROLL = 0x0115;
                public const int SB_THUMBPOSITION = 4;
                public const int SB_BOTTOM = 7;
                public const int SB_OFFSET = 13;

                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

                [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
                public static extern int GetScrollPos(IntPtr hWnd, int nBar);

                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern bool PostMessageA(IntPtr hWnd, int nBar, int wParam, int lParam);

                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern bool GetScrollRange(IntPtr hWnd, int nBar, out int lpMinPos, out int lpMaxPos);
            }

            #endregion NativeMethods
        }

        #endregion ViewModel
    }
}
