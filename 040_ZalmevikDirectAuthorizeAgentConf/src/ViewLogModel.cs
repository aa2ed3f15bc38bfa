using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Mfa;
using Microsoft.Win32;
using Zalmevik.Garratia.Windows.PropertyPage;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    internal class ViewLogModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        //
        // UI relaxation to avoid flicker caused by short task.
        //
        private const int UI_RELAXATION = 700;

        //  Log file name in windows zone, when server core install
        private const string SETTING_FILE_FORMAT = "settings_{0}.log";
        private const string DIAGNOSTIC_FILE_FORMAT = "diagnostics_{0}.log";

        /// <summary>
        /// Evaluated once per instance and shared by the viewer, the options page and the save
        /// path.
        /// </summary>
        private readonly bool m_isServerCore = SystemInfo.GetInstallationState() == SystemInfo.InstallationState.ServerCore;
        private ViewLogForm m_viewLogForm = null;
        private string m_serviceLogLoc = null;
        private string m_registryLogLoc = null;
        private string m_diagnosticLogLoc = null;

        #region Disposable

        private bool m_disposed = false;
        ~ViewLogModel()
        {
            // The finalizer passes false, so the form is never touched from the finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.m_disposed == false)
            {
                if (disposing == true)
                {
                    // Dispose all managed resources
                    ViewLogFormDispose();
                }
                // Set the field to disposed state
                this.m_disposed = true;
            }
        }
        #endregion

        private void ViewLogFormDispose()
        {
            if (m_viewLogForm != null)
            {
                m_viewLogForm.Dispose();
                m_viewLogForm = null;
            }
        }

        #region Tasks
        #region Public
        /// <summary>
        /// Let's user to view the log.
        /// </summary>
        public void ViewLog()
        {
            // Only one viewer exists at a time; closing it disposes and clears the field, so the
            // next call creates a new one.
            if (m_viewLogForm == null)
            {
                m_viewLogForm = new ViewLogForm();
                m_viewLogForm.IsServerCore = m_isServerCore;
                m_viewLogForm.FormClosed += (object o, FormClosedEventArgs args) =>
                    {
                        ViewLogFormDispose();
                    };
                m_viewLogForm.Show();
            }
            else
            {
                //
                // Restore the window if it mininized.
                //
                if (m_viewLogForm.WindowState == FormWindowState.Minimized)
                {
                    m_viewLogForm.WindowState = FormWindowState.Normal;
                }

                //
                // Bring the window to top of other windows and let it get focus.
                //
                m_viewLogForm.Activate();
            }
        }


        /// <summary>
        /// Let's user to change the settings of logging.
        /// </summary>
        /// <param name="owner">The parent window.</param>
        public void ShowOptions(IWin32Window owner)
        {
            // The page is disposed as soon as Show returns.
            using (var ps_page = new LogSettingsPage())
            {
                var propertySheet = new NormalPropertyPages(owner, Resources.TITLE_LOG_OPTIONS, true);
                ps_page.IsServerCore = m_isServerCore;
                propertySheet.AddPage(ps_page);
                propertySheet.Show();
            }
        }


        /// <summary>
        /// Saves the current log.
        /// </summary>
        /// <param name="control">The control who issues the command.</param>
        public void SaveAsLog(Control control)
        {
            // On server core the files go straight to the temp folder with no folder prompt, and
            // the message at the end reports where.
            if (m_isServerCore)
            {
                string strSaveLocation = System.IO.Path.GetTempPath();
                WriteLog(control, strSaveLocation);
            }
            else
            {

                using (var folderBrowser = new FolderBrowserDialog())
                {
                    //
                    // Let user select a folder where the service log will go to.
                    //
                    folderBrowser.Description = Resources.DESC_LOG_SAVE_AS_SELECT_FOLDER;
                    // The browser starts in the user's Documents folder.
                    folderBrowser.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (folderBrowser.ShowDialog() == DialogResult.OK)
                    {
                        WriteLog(control, folderBrowser.SelectedPath);
                    }
                }
            }
        }

        public void CancelAsync()
        {
        }


        public bool IsDiagnosticsTool
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with an empty handler so raising the event needs no subscriber.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (object c, System.ComponentModel.PropertyChangedEventArgs d) => { };

        public bool IsBusy
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region SaveLog

        private static void CopyFile(string sourceFile, string destFile)
        {
            // A null or empty source is skipped without error. An existing destination is
            // overwritten, since the user confirmed it earlier.
            if (!string.IsNullOrEmpty(sourceFile))
            {
                FileInfo objFileInfo = new FileInfo(sourceFile);
                File.Copy(sourceFile, destFile, true);
            }
        }


        private string ExportSetting()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Exports the agent key under HKEY_LOCAL_MACHINE using the value names defined by
            // RegistrySchema.Agent.
            RegistrySetting.Export(builder, RegistrySchema.Agent.AGENT_KEY,
                typeof(RegistrySchema.Agent), Registry.LocalMachine);
            return builder.ToString();
        }


        private void WriteLog(Control control, string location)
        {
            // Clear the previous run's targets so a file declined this time is not written again
            // from an earlier choice.
            m_serviceLogLoc = null;
            m_registryLogLoc = null;
            m_diagnosticLogLoc = null;

            bool fNeedLog = false;
            string strLocation = location;

            //
            // Try to check log file already exists
            //
            string log_file_default = Path.Combine(strLocation, Path.GetFileName(LogSettings.LogFile));

            // The log file name with date will replace the default log file
            string pattern_filter = @"[A-z_]_([\d_]*\..*)";
            System.Text.RegularExpressions.Regex regex_obj = new System.Text.RegularExpressions.Regex(pattern_filter);
            System.Text.RegularExpressions.MatchCollection matches = regex_obj.Matches(Path.GetFileName(LogSettings.LogFile));

            if (matches.Count > 0)
            {
                if (matches[0].Groups.Count > 1)
                {
                    // A dated log name becomes the product name plus its numeric suffix; e.g.
                    // "svc_12_3.log" gives group 1 "12_3.log" and the target "The Zalmevik Agent
                    // for Windows_12_3.log". Without a match the log keeps its own file name.
                    log_file_default = Path.Combine(strLocation, SafeFormat.Format("{0}_{1}", "The Zalmevik Agent for Windows", matches[0].Groups[1].ToString()));
                }
            }

            // The overwrite question is asked only when the file already exists; declining leaves
            // m_serviceLogLoc null, so the copy is skipped.
            if (!File.Exists(log_file_default) || MessageBox.ShowWarningQuestion(SafeFormat.Format(Resources.CONFIRM_FILE, log_file_default)) == DialogResult.Yes)
            {
                // Collect the agent service log location.
                m_serviceLogLoc = log_file_default;
                fNeedLog = true;
            }

            // Collect the registery settings of agent and dadaemon.
            //
            string fileName = string.Format(CultureInfo.CurrentCulture, "{0}_{1}",
                "The Zalmevik Agent for Windows", SETTING_FILE_FORMAT);
            // This is formatted twice. The first pass keeps the "{0}" from SETTING_FILE_FORMAT as
            // text, and the second fills it, giving "The Zalmevik Agent for
            // Windows_settings_DirectAuthorize.log".
            string log_file_registry = Path.Combine(strLocation, string.Format(fileName, "DirectAuthorize"));

            if (!File.Exists(log_file_registry) || MessageBox.ShowWarningQuestion(SafeFormat.Format(Resources.CONFIRM_FILE, log_file_registry)) == DialogResult.Yes)
            {
                m_registryLogLoc = log_file_registry;
                fNeedLog = true;
            }

            //
            // ask user is we should overwrite the existing diagnostic file
            //

            fileName = string.Format(CultureInfo.CurrentCulture, "{0}_{1}",
                "The Zalmevik Agent for Windows", DIAGNOSTIC_FILE_FORMAT);

            // The diagnostics file name depends on the mode, e.g. "The Zalmevik Agent for
            // Windows_diagnostics_IdentityServices.log" when IsDiagnosticsTool is set.
            string log_file_diag = Path.Combine(strLocation, string.Format(fileName, IsDiagnosticsTool ? "IdentityServices" : "PrivilegeElevation"));

            if (!File.Exists(log_file_diag) || MessageBox.ShowWarningQuestion(SafeFormat.Format(Resources.CONFIRM_FILE, log_file_diag)) == DialogResult.Yes)
            {
                m_diagnosticLogLoc = log_file_diag;
                fNeedLog = true;
            }

            //
            // If nothing to save, return now
            //

            if (!fNeedLog)
                return;

            //
            // Run the task now
            //
            bool cancelled = false;
            // The cursor switch and the progress form are both released even if the dialog throws.
            using (new CursorSwitch(control, Cursors.WaitCursor))
            using (ProgressForm pf = new ProgressForm(null))
            {
                pf.DoWork += (object sender, System.ComponentModel.DoWorkEventArgs e) =>
                {
                    DoSaveLog(sender, pf);
                };

                pf.RunWorkerCompleted += (object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) =>
                {
                    if (e.Error != null)
                    {
                        MessageBox.ShowError(SafeFormat.Format(Resources.FailSaveDiagInfo, e.Error.Message));
                    }
                    else if (e.Cancelled)
                    {
                        MessageBox.ShowError(Resources.CancelSaveAs);
                        // Set from the completion handler, so the server-core reminder below is
                        // not shown after a cancel.
                        cancelled = true;
                    }
                };

                pf.StartPosition = FormStartPosition.CenterParent;
                pf.ShowDialog(control);
            }

            //
            // On server core show a message box to remind the user
            // where the logs have been saved.
            //
            if (m_isServerCore && !cancelled)
            {
                MessageBox.ShowInformation(SafeFormat.Format(Resources.SAVING_LOG, strLocation));
            }
        }

        /// <summary>
        /// Save live diagnostic information to file using a background worker thread.
        /// </summary>
        /// <param name="sender">The background worker thread to do the save.</param>
        /// <param name="pf">The dialog handling the save.</param>
        private void DoSaveLog(object sender, ProgressForm pf)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            // Wraps the worker so diagnostics can see a cancel request from the progress dialog.
            CancellationToken token = new CancellationToken(worker);

            {
                // Diagnostics run before the log copy and the registry export. A null location
                // means the user declined to overwrite, so that output is skipped.
                if (!string.IsNullOrEmpty(m_diagnosticLogLoc))
                {
                    //
                    // Set initial status in background-thread.
                    //
                    pf.BeginInvoke((Action)(() => pf.StatusText = SafeFormat.Format("Run Diagnostics ...")));


                    // FileMode.Create truncates an existing file, which the user has already
                    // agreed to overwrite.
                    using (FileStream diagFile = new FileStream(m_diagnosticLogLoc, FileMode.Create, FileAccess.Write))
                    using (StreamWriter diagStream = new StreamWriter(diagFile))
                    {
                        if (IsDiagnosticsTool)
                        {
                            GenericDiagnosticsTask task = new GenericDiagnosticsTask();
                            task.OnStart();

                            try
                            {
                                DiagnosticsTestForm.ExportedMessager exporter = new DiagnosticsTestForm.ExportedMessager();
                                for (int i = 0; i < task.TestCount; i++)
                                {
                                    string title = task.GetTitle(i);
                                    // The text is built here because the posted lambda runs later,
                                    // and by then the shared loop variable i may have moved on.
                                    string status = SafeFormat.Format("Run Diagnostics {0} / {1}", i + 1, task.TestCount);
                                    pf.BeginInvoke((Action)(() => pf.StatusText = status));

                                    exporter.StartSession(title);
                                    var testTask = task.GetRunningTask(i);
                                    var result = testTask(token, exporter.AddMessage);
                                    exporter.EndSession(result.ToString());
                                }

                                // Results are written only after every test has finished. If a
                                // test throws, the file gets just the error line below, not the
                                // earlier results.
                                exporter.Export(diagStream);
                            }
                            catch (Exception ex)
                            {
                                Log.Verbose("Problem in troubleshooting tool: {0}", ex);

                                try
                                {
                                    // CheckAll may throw a more specific exception, and its
                                    // message then replaces the original one in the file.
                                    DiagnosticsExtremeSituationChecker.CheckAll(ex);
                                }
                                catch (Exception ex2)
                                {
                                    ex = ex2;
                                }

                                diagStream.Write(SafeFormat.Format(
                                    "Problem in troubleshooting tool -- {0}", ex.Message));
                            }
                            finally
                            {
                                // OnStop always pairs with OnStart, even when a test throws.
                                task.OnStop();
                            }
                        }
                        else
                        {
                            //
                            // Diagnostics logic using Common messager model.
                            //
                            var diag = new Diagnostics();
                            //
                            // Adden an event handler to process those messages.
                            //
                            diag.MessageReported += (object messageSender, DiagnosticsMessageEventArgs messageEventArgs) =>
                            {
                                // MUST use carriage return + line feed, just line feed doesn't work with Notepad.
                                diagStream.WriteLine(messageEventArgs.Message.Replace("\n", "\r\n"));
                            };

                            //
                            // Run it.
                            //
                            diag.Run(token, true);
                        }
                    }
                }

                //
                // Set status in background-thread.
                //
                pf.BeginInvoke((Action)(() => pf.StatusText = SafeFormat.Format("Saving log ...")));

                //
                // Start timing and do it now.
                //
                var stopWatch = new Stopwatch();
                // Timing starts after diagnostics, so the minimum display time covers only the
                // copy and export.
                stopWatch.Start();

                if (!string.IsNullOrEmpty(m_serviceLogLoc))
                {
                    CopyFile(LogSettings.LogFile, m_serviceLogLoc);
                }

                if (!string.IsNullOrEmpty(m_registryLogLoc))
                {
                    using (FileStream regFile = new FileStream(m_registryLogLoc, FileMode.Create, FileAccess.Write))
                    using (StreamWriter regStream = new StreamWriter(regFile))
                    {
                        // The registry settings and then the install details go into the same
                        // file.
                        regStream.WriteLine(ExportSetting());
                        regStream.WriteLine(Install.Export());
                    }
                }

                //
                // Do the proper sleep to give enough time to show the busy cursor.
                //
                TimeSpan doneTime = TimeSpan.FromMilliseconds(UI_RELAXATION);
                while (stopWatch.Elapsed < doneTime)
                {
                    // Sleeps in slices of at most 50 ms until UI_RELAXATION (700 ms) has passed;
                    // e.g. after 620 ms of work it sleeps 50 ms and then 30 ms. Work that already
                    // took 700 ms or more adds no delay.
                    double sleepTime = Math.Min((doneTime - stopWatch.Elapsed).TotalMilliseconds, 50);
                    System.Threading.Thread.Sleep((int)sleepTime);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Nothing is raised when the value is unchanged; otherwise one event is raised for each
        /// name, so dependent properties can be announced together.
        /// </summary>
        private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;

            //
            // Notify the change of property.
            //
            var propertyChanged = PropertyChanged;
            if (propertyChanged == null)
                return;

            foreach (var p in propertyNames)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
            }
        }
    }
}
