/*
 * Shows the tail of a logging service's log file in a read-only text box and lets the user copy,
 * clear or save it. On Load a ReadLogThread is created with LoggerServiceName and LoggerLogFile.
 * Its Run starts the service, reads up to the last 1,048,576 bytes of the file and reports the
 * text as one progress item, which ReadLogProgressChanged appends to m_logBuffer and displays.
 * Saving copies the whole log file through CopyFile: into the temp folder when IsServerCore is
 * set, otherwise to a path chosen in a SaveFileDialog.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Zalmevik.DirectControl.Util;
using StreamReader = System.IO.StreamReader;

namespace Zalmevik.DirectAudit.Configuration.Dialogs
{
    [SuppressMessage("Microsoft.Globalization", "CA1301:AvoidDuplicateAccelerators")]
    public partial class ViewLogDialog : Form
    {
        /// <summary>
        /// Selects the save behaviour: a direct copy into the temp folder, with a "&amp;Save" menu
        /// item instead of a file dialog.
        /// </summary>
        public bool IsServerCore { get; set; }
        public String LoggerServiceName { get; set; }
        public String LoggerLogFile { get; set; }
        /// <summary>
        /// Composite format string for the saved file name; m_saveAsMenu_Click fills {0} to {3}
        /// with the year, month, day and executing assembly version.
        /// </summary>
        public String SaveLogFile { get; set; }

        /// <summary>
        /// Cap on m_logBuffer entries; because the trim runs only when Count exceeds it, the buffer
        /// holds at most 301 entries.
        /// </summary>
        private const int MAX_LOG_COUNT = 300;
        /// <summary>
        /// Bytes read from the end of the log file: 1,048,576, that is 1 MiB.
        /// </summary>
        private const int MAX_LOG_BYTES_READ_COUNT = 1048576;
        /// <summary>
        /// Each entry is one progress report, which may hold many lines; the text box shows all
        /// entries joined.
        /// </summary>
        private List<string> m_logBuffer;
        private ReadLogThread m_thread;

        //
        // Public method
        //

        public ViewLogDialog()
        {
            InitializeComponent();
            m_logBuffer = new List<string>(MAX_LOG_COUNT);
        }

        //
        // Private method
        //

        private static bool CopyFile(string sourceFile, string destFile)
        {
            // Returns false without copying when the source is null or empty, or names the
            // destination itself, compared ignoring case.
            if (!string.IsNullOrEmpty(sourceFile) && !sourceFile.Equals(destFile, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Overwrites an existing destination file.
                    File.Copy(sourceFile, destFile, true);
                    return true;
                }
                catch (UnauthorizedAccessException exception)
                {
                    // Only access and I/O failures are logged and shown as a warning before
                    // returning false; other exceptions from File.Copy reach the caller.
                    Log.Error("Error occurs when copying log file, error={0}", exception);
                    MessageBox.ShowWarning(
                        String.Format(CultureInfo.CurrentCulture, Resources.ERROR_SAVE_LOG_FILE,
                            exception.Message));
                }
                catch (System.IO.IOException exception)
                {
                    Log.Error("Error occurs when copying log file, error={0}", exception);
                    MessageBox.ShowWarning(
                        String.Format(CultureInfo.CurrentCulture, Resources.ERROR_SAVE_LOG_FILE,
                            exception.Message));
                }
            }
            return false;
        }

        //
        // Event handler
        //

        private void ViewLogDialog_Load(object sender, EventArgs e)
        {
            m_saveAsMenu.Text = IsServerCore ? "&Save" : "&Save As...";
            // A new worker is created on each Load; the designer part disposes it with the form.
            m_thread = new ReadLogThread(LoggerServiceName, LoggerLogFile);
            m_thread.ProgressChanged += ReadLogProgressChanged;
            m_thread.Completed += ReadLogCompleted;
            m_thread.Start(this);
        }

        private void ReadLogCompleted(object sender, ReadLogThread.CompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private void ReadLogProgressChanged(object sender, ReadLogThread.ProgressChangedEventArgs e)
        {
            foreach (ReadLogThread.ProgressData progress in e.ProgressObjects)
            {
                // Drops the oldest entry before adding: with Count at 301, one is removed and the
                // new one brings it back to 301.
                if (m_logBuffer.Count > MAX_LOG_COUNT)
                {
                    m_logBuffer.RemoveAt(0);
                }
                m_logBuffer.Add(progress.LogMessage);
            }
            m_log.Lines = m_logBuffer.ToArray();
            // Moves the caret to the end and scrolls, so the newest text stays in view after each
            // report.
            m_log.SelectionStart = m_log.Text.Length;
            m_log.ScrollToCaret();
        }

        private void m_exitMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_saveAsMenu_Click(object sender, EventArgs e)
        {
            // Get the file name.
            var fileName = string.Format(CultureInfo.CurrentCulture, this.SaveLogFile, DateTime.Now.Year, DateTime.Now.Month,
                DateTime.Now.Day, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // With IsServerCore there is no file dialog. The log is copied straight into
            // Path.GetTempPath(), and the folder is named in a message only if the copy succeeded.
            if(IsServerCore)
            {
                // Save as a file in current Windows temp folder.
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    var target = Path.GetTempPath();
                    if (CopyFile(this.LoggerLogFile, Path.Combine(target, fileName)))
                    {
                        MessageBox.ShowInformation(String.Format(Resources.SAVING_LOG, target));
                    }
                }
            }
            else
            {
                // The dialog offers the formatted name with a .log filter; the copy result is not
                // checked here because CopyFile already shows its own warning.
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.DefaultExt = "log";
                    saveFileDialog.Filter = "Log files (*.log)|*.log";
                    saveFileDialog.FileName = fileName;
                    if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        using (new CursorSwitch(this, Cursors.WaitCursor))
                        {
                            CopyFile(this.LoggerLogFile, saveFileDialog.FileName);
                        }
                    }
                }
            }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both are cleared; clearing only the text box would let the next progress report
            // bring the old entries back.
            m_logBuffer.Clear();
            m_log.Clear();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_log.SelectAll();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_log.Copy();
        }

        private void editToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Copy is enabled only while text is selected; the context menu handler below applies
            // the same rule to its own item.
            copyToolStripMenuItem.Enabled = m_log.SelectionLength > 0;
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            copyToolStripMenuItem1.Enabled = m_log.SelectionLength > 0;
        }

        //
        // Internal thread
        //

        private partial class ReadLogThread : WorkerThread<ReadLogThread.ProgressData, ReadLogThread.ResultData>
        {
            /// <summary>
            /// The run hands on no result: its output goes out as progress.
            /// </summary>
            internal class ResultData
            {
            }

            /// <summary>
            /// One chunk of log text; Run sends everything it read as a single item.
            /// </summary>
            public struct ProgressData
            {
                public String LogMessage;

                public ProgressData(String log)
                {
                    LogMessage = log;
                }
            }

            private readonly string m_loggerServiceName;
            private readonly string m_loggerLogFile;

            public ReadLogThread(string loggerServiceName, string loggerLogFile)
            {
                m_loggerServiceName = loggerServiceName;
                m_loggerLogFile = loggerLogFile;
            }

            protected override String Name
            {
                get { return "Read log file thread"; }
            }

            protected override void Run(object[] arguments)
            {
                try
                {
                    // The logging service is started before reading; a failure is rethrown as
                    // DirectAuditException naming the service, with the original as inner
                    // exception.
                    var service = new Service(m_loggerServiceName);
                    try
                    {
                        service.Start();
                    }
                    catch (Exception exception)
                    {
                        throw new DirectAuditException(
                            string.Format(Resources.ERROR_LOG_SERVICE_NOT_STARTED, m_loggerServiceName), exception);
                    }

                    UpdateInterval = 0;
                    // An empty path stops the run after the service start but before any file
                    // access.
                    if (string.IsNullOrEmpty(m_loggerLogFile))
                    {
                        throw new DirectAuditException(Resources.ERROR_LOG_FILE_NOT_FOUND);
                    }

                    long readStart = 0;
                    long readCount = MAX_LOG_BYTES_READ_COUNT;
                    var sb = new StringBuilder();
                    String line = null;
                    // FileShare.ReadWrite allows opening the file while another process still
                    // writes it.
                    using (var fs = File.Open(m_loggerLogFile, FileMode.Open, FileAccess.Read,FileShare.ReadWrite))
                    {
                        // Example: a 5,000,000-byte file gives readStart 3,951,424 and readCount
                        // 1,048,576, while a 600,000-byte file reads from 0 with readCount
                        // 600,000. Either way readStart + readCount equals the length at open.
                        // When reading starts mid-file, the first line read may be partial.
                        if (fs.Length > MAX_LOG_BYTES_READ_COUNT)
                        {
                            readStart = fs.Length - MAX_LOG_BYTES_READ_COUNT;
                        }
                        else
                        {
                            readCount = fs.Length;
                        }

                        fs.Seek(readStart, SeekOrigin.Begin);
                        using (var streamReader = new StreamReader(fs))
                        {
                            // fs.Position advances by the StreamReader's buffer fills, not per
                            // line. Since the bound equals the opened length, reading goes on
                            // until ReadLine returns null or cancellation is requested.
                            do
                            {
                                line = streamReader.ReadLine();
                                if (line == null)
                                {
                                    break;
                                }
                                sb.AppendLine(line);
                            } while (!IsCancellationPending && fs.Position <= (readStart + readCount));
                        }
                    }
                    // All text goes out in one report after the file is closed; nothing is
                    // reported when an exception is thrown.
                    ReportProgress(new ProgressData(sb.ToString()));
                }
                catch (SecurityException exception)
                {
                    // Security, access, unsupported-path and I/O errors are rethrown as
                    // DirectAuditException with the same message and the original as inner
                    // exception.
                    throw new DirectAuditException(exception.Message, exception);
                }
                catch (UnauthorizedAccessException exception)
                {
                    throw new DirectAuditException(exception.Message, exception);
                }
                catch (NotSupportedException exception)
                {
                    throw new DirectAuditException(exception.Message, exception);
                }
                catch (IOException exception)
                {
                    throw new DirectAuditException(exception.Message, exception);
                }
            }
        }
    }
}
