namespace Zalmevik.Cloud.Mobile
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Threading.Tasks;
    using System.DirectoryServices.ActiveDirectory;
    using Zalmevik.Garratia.Windows;
    using Zalmevik.Dravonex.Rpc;
    using Core.Interfaces.OSSpecific;
    using Core.ProxyLib;
    using Log = ProxyClient.Log;
    using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
    using Resources = Zalmevik.Cloud.Mobile.Properties.Resources;
    using Cloud.Core;
    using Core.Interfaces;

    internal static class Program
    {
        /// <summary>
        /// Hide the window.
        /// </summary>
        private const int SW_HIDE = 0;

        /// <summary>
        /// Shows a window in its most recent size and position. This value is similar to SW_NORMAL, 
        /// except the window is not activated.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Activates the window and displays it as a minimized window. 
        /// </summary>
        private const int SW_SHOWMINIMIZED = 2;

        /// <summary>
        /// Activates the window and displays it as a maximized window.
        /// </summary>
        private const int SW_SHOWMAXIMIZED = 3;

        /// <summary>
        /// Displays a window in its most recent size and position. This value is similar to SW_SHOWNORMAL, 
        /// except the window is not actived.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;

        /// <summary>
        /// Restores a minimized window to its original size and position (it's normal) or its most recent size and position (it's maximized). 
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Shows a window in its current state (it's normal or maximized). 
        /// </summary>
        private const int SW_SHOWDEFAULT = 10;

        /// <summary>
        /// Brings the thread that created the specified window into the foreground and activates the window. 
        /// Keyboard input is directed to the window, and various visual cues are changed for the user. 
        /// The system assigns a slightly higher priority to the thread that created the foreground window than it does to other threads. 
        /// </summary>
        /// <param name="hWnd">[in] Handle to the window that should be activated and brought to the foreground.</param>
        /// <returns>If the window was brought to the foreground, the return value is nonzero.
        /// If the window was not brought to the foreground, the return value is zero.</returns>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Shows or hides the specified window, regardless of whether its calling thread is hung. 
        /// </summary>
        /// <param name="hWnd">[in] Handle to the window. </param>
        /// <param name="nCmdShow">[in] Specifies how the window is to be shown.</param>
        /// <returns>If the window was previously visible, the return value is nonzero. If the window was not previously visible,
        /// the return value is zero.</returns>
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Determines whether the specified window is minimized (iconic). 
        /// </summary>
        /// <param name="hWnd">[in] Handle to the window to be tested.</param>
        /// <returns>If the window is iconic, the return value is TRUE. If the window is not iconic, the return value is false.</returns>
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                // Adds TLS 1.1 and 1.2 to whatever protocols are already enabled instead of
                // replacing them.
                ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var current = Process.GetCurrentProcess();
                // One instance per session: another process with the same executable path in the
                // same session counts as a running copy; other sessions are ignored.
                var processOfSameProxyUi = Process.GetProcessesByName(current.ProcessName)
                    .Where(p => string.Equals(p.MainModule.FileName, current.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
                    .Where(p => p.SessionId == current.SessionId && p.Id != current.Id)
                    .FirstOrDefault();

                // Check if we are asked to restart. If so, we are to ensure no other ProxyUI is running before we continue.
                bool restart = args.Any(arg => "/restart".Equals(arg, StringComparison.OrdinalIgnoreCase));
                // With /restart the old copy gets 10 s to exit, then a close request and 10 more
                // seconds, then it is killed, up to about 20 s in total. Errors are only logged,
                // and the reference is cleared so this start goes on.
                if (processOfSameProxyUi != null && restart)
                {
                    try
                    {
                        // We must wait for the old process to close before we can continue.
                        if(!processOfSameProxyUi.WaitForExit(10000))
                        {
                            processOfSameProxyUi.CloseMainWindow();
                        }
                        if(!processOfSameProxyUi.WaitForExit(10000))
                        {
                            processOfSameProxyUi.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to close old ProxyUI. Exception: {0}", ex);
                    }
                    finally
                    {
                        processOfSameProxyUi = null;
                    }
                }

                if (processOfSameProxyUi != null)
                {
                    // Without /restart the existing window is restored if minimized and brought
                    // forward, and this process exits.
                    var handle = processOfSameProxyUi.MainWindowHandle;
                    if (IsIconic(handle))
                    {
                        ShowWindowAsync(handle, SW_RESTORE);
                    }

                    SetForegroundWindow(handle);
                    return;
                }

                CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

                // Initialize configuration
                Configuration.Initialize(args);

                // Administrator and domain-user checks run right after Configuration.Initialize,
                // because they read its results.
                if (!Configuration.IsAdministrator)
                {
                    MessageBox.ShowError(Resx.GetString(() => Resources.ERROR_ELEVATED_AS_AN_ADMINISTRATOR));
                    return;
                }

                if (Configuration.IsADIntegrated  &&  !Configuration.IsADUser)
                {
                    MessageBox.ShowError(Resx.GetString(() => Resources.ERROR_RUN_AS_AD_USER));
                    return;
                }

                bool initialSetupRequired = false;

                if (Configuration.IsADIntegrated)
                {
                    bool skipBackgroundEnvironmentUpdate = false;
                    // Environment info is taken from the connector when possible; the background
                    // environment refresh runs only if that fails or the legacy cache is in use.
                    if (!ADUtility.UseLegacyADEnvCache())
                    {
                        skipBackgroundEnvironmentUpdate = ConfigureADTopologyFinderAsAppModeAndObtainEnvironmentInfo();
                    }

                    if (!skipBackgroundEnvironmentUpdate)
                    {
                        // Not awaited; the token is cancelled after the main form closes.
                        Task.Run(() => ADUtility.Environment.Update(cancelTokenSource.Token, false, "ProxyUI"));
                    }
                }

                // Set up the connector library
                SystemSettings.CheckServerCertificates = !Settings.SkipServerCertCheck;
                // Connection limit for the connector library. Its TLS list also includes TLS 1.0,
                // unlike the global setting above.
                SystemSettings.ConnectionLimit = 1024;
                SystemSettings.CheckCRLs = Settings.CheckCRLs;
                SystemSettings.SupportedProtocols = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Handlers are installed just before the wizard and main form, so failures in
                // earlier startup steps reach the catch blocks below instead.
                Application.ThreadException += HandleUncaughtException;
                TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;
                AppDomain.CurrentDomain.UnhandledException += HandleCurrentDomainUnhandledException;
                Log.Initialize();

                Settings.RefreshWebProxySettings(null, null, () =>
                {
                    MessageBox.ShowWarning(Resx.GetString(() => Resources.ERROR_WEB_PROXY_URL));
                });

                // A false result from the wizard ends the program without showing the settings
                // form.
                if (!RunSetupWizard(out initialSetupRequired))
                {
                    return;
                }

                // Start the service if after the fresh installation.
                if (Configuration.IsLaunchedFromInstaller && !initialSetupRequired)
                {
                    ThreadPool.QueueUserWorkItem(StartServiceSilently);
                }

                using (var main = new MainForm())
                {
                    Application.Run(main);
                }

                cancelTokenSource.Cancel();
            }
            catch (ActiveDirectoryOperationException ex)
            {
                Log.Error("Program is terminating because of AD operation error. Details: {0}", ex);
                MessageBox.ShowError(Resx.GetString(() => Resources.ERROR_AD_OPERATION_EXCEPTION), ex);
            }
            catch (ActiveDirectoryServerDownException ex)
            {
                Log.Error("Program is terminating because of AD server down. Details: {0}", ex);
                MessageBox.ShowError(Resx.GetString(() => Resources.ERROR_AD_SERVER_DOWN_EXCEPTION), ex);
            }
            catch (Exception ex)
            {
                Log.Critical("Program is terminating becasue there is an unhandle exception. Details: {0}", ex);
                MessageBox.ShowUnexpectedError(ex);
            }
        }

        /// <summary>
        /// Possible ways to run the ConnectorSettings program.
        /// </summary>
        private enum ProgramOptions
        {
            /// <summary>
            /// Start the program to view and change the connector configuration settings.
            /// </summary>
            Default,

            /// <summary>
            /// Start the program to configure Connector for the first time.
            /// </summary>
            InitialSetup,
        }

        /// <summary>
        /// Returns true only when the connector supplied environment info. Any failure is logged
        /// and swallowed so the UI still starts. Local cache file access is turned off even when
        /// this returns false.
        /// </summary>
        private static bool ConfigureADTopologyFinderAsAppModeAndObtainEnvironmentInfo()
        {
            // From now on, none of the eventual Ouser.inf, Fedinfo.inf, or envinfo caches files should not be accessed.
            ADTopologyFinder.SkipEnvironmentInfoFileOperations();
            try
            {
                EnvironmentInfo environmentInfo = InternalProxyClient.GetEnvironmentInfo();
                if (environmentInfo != null)
                {
                    // Make ADTopologyFinder behave as it is running on Connector
                    ADTopologyFinder.CurrentEnvironmentInfo = environmentInfo;
                    Log.Information("Obtained environmentInfo from the connector.");
                    return true;
                }
                else
                {
                    // We swallow all problems of not obtaining environment info from Connector, so that we can use old-fashion style
                    Log.Information("Unable to obtain environmentInfo from connector.");
                }
            }
            catch (Exception ex)
            {
                // We wont stop ProxyUi UI from launching for any reason. Ignore it and try previous approach.
                Log.Warning("Exception caught and swallowed in " + nameof(ConfigureADTopologyFinderAsAppModeAndObtainEnvironmentInfo) + ": {0}", ex);
            }

            return false;
        }

        /// <summary>
        /// Start service silently, report and log any occurring error.
        /// </summary>
        /// <param name="threadContext">Required thread context of a work item.</param>
        private static void StartServiceSilently(object threadContext)
        {
            try
            {
                // Runs on a pool thread, so an error is only logged and never shown.
                ProxyService.Start(null);
            }
            catch (Exception ex)
            {
                Log.Error("Start service error after the installation. Details: {0}", ex);
            }
        }

        /// <summary>
        /// Run setup wizard.
        /// </summary>
        /// <param name="wizardRequired">Whether the setup wizard is required or not.</param>
        /// <returns>True if the wizard was executed.</returns>
        private static bool RunSetupWizard(out bool wizardRequired)
        {
            ISetupWizardModel model = new Model.SetupWizard();
            model.Initialize();

            using (ISetupWizardView wizard = View.UI.CreateWizard<View.SetupWizard>())
            {
                wizard.Model = model;
                wizard.Run();

                wizardRequired = model.Required;
                return model.Success;
            }
        }

        /// <summary>
        /// Handle exception throws in worker thread.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Contains event datas.</param>
        private static void HandleUncaughtException(object sender, ThreadExceptionEventArgs e)
        {
            MessageBox.ShowUnexpectedError(e.Exception);
        }

        /// <summary>
        /// Handle unobserved exception throw in worker thread.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Contains event datas.</param>
        private static void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Warning("Unhandled exception from worker thread: {0}", e.Exception);
            // Marking the exception observed keeps an unobserved task fault from ending the
            // process; it is only logged.
            e.SetObserved();
        }

        /// <summary>
        /// Handle exception throw in any thread.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Contains event datas.</param>
        private static void HandleCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs; it cannot stop the process from terminating.
            Log.Critical("Program is terminating because there is an unhandled exception from worker thread.  Details:{0}", e.ExceptionObject);
        }
    }
}
