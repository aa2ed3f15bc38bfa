/*
 * Starts an administrator-only configuration tool that sets up logging and global exception
 * dialogs, then runs one window chosen by command-line switches. Main builds an ordered list of
 * Selection entries and runs the first one whose name appears as a switch; the unnamed last entry
 * is the fallback. Selections marked single-instance hold a named mutex, built from MutexLock plus
 * the selection name, until their form closes, and Main reports a TimeoutException as the tool
 * already running. Each runner keeps its form on top only until it is first shown. The audit
 * runner runs diagnostics on a background worker while its form is open and rethrows any failure
 * once the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.DirectoryServices;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Dialogs;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Agent.Common;
using ADForest = Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    static class Program
    {
        /// <summary>
        /// Prefix for the per-selection mutex name, so the troubleshootingzone selection locks
        /// "Zalmevik.DirectAuthorize.Agent.Config.troubleshootingzone" and one copy of each
        /// single-instance window is kept apart from the others.
        /// </summary>
        public static string MutexLock = "Zalmevik.DirectAuthorize.Agent.Config.";
        
        [STAThread]
        static void Main(string[] args)
        {
            // Declared outside the try so the TimeoutException handler can name the selection; it
            // is still null if the failure comes before a selection is made.
            Selection curSelection = null;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
 
                // These handlers only show the global exception dialog, for UI-thread exceptions
                // and for exceptions from any other thread.
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                MailSlotTraceListener mailListener = new MailSlotTraceListener("Agent configuration", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
                Zalmevik.Garratia.Log.Listeners.Add(mailListener);
                // The logging level and domain filters come from agent settings and are applied
                // before any form is created.
                Zalmevik.Garratia.Log.LoggingLevel = AgentSettings.LoggingLevel;
                ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
                ADForest.AllowedDomains = AgentSettings.AllowedDomains;

                Log.Verbose("launch agent control panel with arg '{0}'", string.Join(" ", args));

                if (Validation.IsAdministrator())
                {
                    // Order matters because Find returns the first match: with both
                    // troubleshootingcip and troubleshootingaudit given, troubleshootingcip wins.
                    // The empty-named entry matches anything, so it must stay last, and it ensures
                    // the search never returns null.
                    List<Selection> selections = new List<Selection>()
                    {
                       new Selection(){OnlyOneInstance = false, Name= "instanceplatform", Action = RunIdentityPlatformControlPanel},
                       new Selection(){OnlyOneInstance = true, Name= "troubleshootingcip", Action = RunTroubleshootingIdentityPlaform},
                       new Selection(){OnlyOneInstance = true, Name= "troubleshootingzone", Action = RunTroubleshootingPrivilegeElevation},
                       new Selection(){OnlyOneInstance = true, Name= "troubleshootingaudit", Action = RunTroubleshootingAuditMonitoring},
                       new Selection(){OnlyOneInstance = false, Name= "", Action = RunPrivilegeElevationControlPanel}
                    };

                    Arguments arg = new Arguments(args, null); 
                    // A selection matches when the Arguments indexer returns non-null for its
                    // name.
                    curSelection = selections.Find(x => string.IsNullOrEmpty(x.Name) || (arg[x.Name] != null));

                    // Only single-instance selections get a mutex, so several control panel
                    // windows can be open at the same time.
                    NamedMutex mutex = curSelection.OnlyOneInstance ? new NamedMutex(SafeFormat.Format("{0}{1}", MutexLock, curSelection.Name), false) : null;
                    // A null resource is allowed in using. The scope lasts for the whole Action,
                    // which blocks in Application.Run until the form closes, so the lock is held
                    // for the window's lifetime; the wait is one second.
                    using (mutex != null ? new NamedMutex.Scope(mutex, TimeSpan.FromSeconds(1)) : null)
                    {
                        try
                        {
                            // Exceptions from the action are handled here rather than in the outer
                            // catch, so a TimeoutException raised inside a form is shown as an
                            // error, not as "already running".
                            curSelection.Action();
                        }
                        catch (Exception ex)
                        {
                            Log.Error("No permission to run agent configuration:\n{0}", ex);
                            MessageBox.ShowGlobalExceptionDialog(ex);
                        }
                    }
                }
                else
                {
                    Log.Error("It is not logging in as an administrator, do not show agent control panel.");
                    MessageBox.ShowError(Zalmevik.DirectAuthorize.Agent.Config.Properties.Resources.ERROR_NOT_ADMINISTRATOR);
                }

                Log.Verbose("agent configuration done");
            }
            catch (TimeoutException)
            {
                Log.Warning("{0} - Action Name {1}", Zalmevik.DirectAuthorize.Agent.Config.Properties.Resources.ERROR_ALREADY_RUNNING, curSelection != null ? curSelection.Name : "<none>" );
                // In a non-interactive session the warning is only logged.
                if (Environment.UserInteractive)
                {
                    MessageBox.ShowWarning(Zalmevik.DirectAuthorize.Agent.Config.Properties.Resources.ERROR_ALREADY_RUNNING);
                }
            }
            catch (Exception ex)
            {
                Log.Error("No permission to run agent configuration:\n{0}", ex);
                MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }		

        /// <summary>
        /// Each runner blocks in Application.Run until its form closes.
        /// </summary>
        private static void RunIdentityPlatformControlPanel()
        {
            var mainForm = new IdentityPlatformMainForm();
            BringToFrontWhenPopup(mainForm);
            Application.Run(mainForm);
        }

        private static void RunPrivilegeElevationControlPanel()
        {
            var mainForm = new MainForm();
            BringToFrontWhenPopup(mainForm);
            Application.Run(mainForm);
        }

        private static void RunTroubleshootingIdentityPlaform()
        {
            var mainForm = new DiagnosticsTestForm(new GenericDiagnosticsTask());
            BringToFrontWhenPopup(mainForm);
            Application.Run(mainForm);
        }

        private static void RunTroubleshootingPrivilegeElevation()
        {
            var mainForm = new DiagnosticsForm();
            BringToFrontWhenPopup(mainForm);
            Application.Run(mainForm);
        }

        private static void RunTroubleshootingAuditMonitoring()
        { 
            // The domain comes from SystemInfo; if that call throws, the domain cached in agent
            // settings is used instead.
            string domain = string.Empty;
            try
            {
                domain = SystemInfo.GetDomainName();
            }
            catch (Exception)
            {
                Log.Verbose("Cannot get the domain fro systemInfo. Try to use cache.");
                domain = AgentSettings.Domain;
            }

            // Audit diagnostics require an authenticated user of that domain; otherwise the runner
            // shows an error and returns without opening a form.
            if (!AgentServiceHelper.IsAuthenticatedDomainUser(domain))
            {
                Log.Error("It is not logging in as a domain user, do not show agent control panel.");
                MessageBox.ShowError(Zalmevik.DirectAuthorize.Agent.Config.Properties.Resources.ERROR_NOT_DOMAIN_USER);
                return;
            }

            // Diagnostics
            using (Diagnose diagnose = new Diagnose(DiagnoseType.AUDIT_AND_MONITORING))
            {
                using (BackgroundWorker background = new BackgroundWorker())
                {
                    try
                    {
                        Exception ex = null;
                        DiagnoseAgent diagnoseAgent = new DiagnoseAgent();
                        // The worker starts from the form's Load event, so diagnostics begin only
                        // once the form is loading, using the executable's directory.
                        diagnoseAgent.Load += delegate(object sender, EventArgs obj)
                        {
                            background.WorkerReportsProgress = false;
                            background.WorkerSupportsCancellation = true;
                            background.DoWork += delegate(object c, DoWorkEventArgs d) { diagnose.ShowDiagnostics(Path.GetDirectoryName(Application.ExecutablePath), true); };
                            // On failure, the exception is stored in the captured variable and the
                            // form is closed, which ends Application.Run. On success the form
                            // stays open for the user.
                            background.RunWorkerCompleted += delegate(object snd, RunWorkerCompletedEventArgs evt)
                            {
                                if (evt.Error != null)
                                {
                                    ex = evt.Error;
                                    diagnoseAgent.Close();
                                }
                            };
                            background.RunWorkerAsync();
                        };

                        BringToFrontWhenPopup(diagnoseAgent);
                        Application.Run(diagnoseAgent);
                        // The worker's error is rethrown on this thread after the message loop
                        // exits, so the catch below logs it and shows it.
                        if (ex != null)
                        {
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Show agent diagnostics error: {0}", ex);
                        try
                        {
                            // CheckAll may throw a different exception, and its message then
                            // replaces the original one in the error box.
                            DiagnosticsExtremeSituationChecker.CheckAll(ex);
                        }
                        catch (Exception ex2)
                        {
                            ex = ex2;
                        }

                        MessageBox.ShowError(ex.Message);
                    }
                    finally
                    {
                        // If the form closes while diagnostics are still running, cancellation is
                        // requested before the worker is disposed.
                        if (background.IsBusy)
                        {
                            background.CancelAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps at most one subscription if the same form is
        /// passed twice.
        /// </summary>
        static void BringToFrontWhenPopup(Form form)
        {
            form.TopMost = true;
            form.Shown -= new EventHandler(FormPostShownAction);
            form.Shown += new EventHandler(FormPostShownAction);
        }

        private static void FormPostShownAction(object sender, EventArgs evt)
        {
            // After the first Shown event the form stops being topmost and unsubscribes, so this
            // runs once per form.
            Form form = sender as Form;
            if (form != null)
            {
                form.TopMost = false; // Can be moved by other windows now.
                form.Shown -= new EventHandler(FormPostShownAction);
            }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // An ExceptionObject that is not an Exception is ignored, and no dialog is shown.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Maps a command-line switch name to the action Main runs; an empty Name matches any
        /// arguments.
        /// </summary>
        public class Selection
        {
            public string Name { get; set; }
            public Action Action { get; set; }

            public bool OnlyOneInstance { get; set; }
        }
    }
}
