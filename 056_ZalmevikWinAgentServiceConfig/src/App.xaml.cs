using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.WinAgent.ServiceConfig.Properties;
using Zalmevik.WinAgent.ServiceConfig.View;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.WinAgent.ServiceConfig {
    /// <summary>
    /// App.xaml 
    /// </summary>
    public partial class App : System.Windows.Application 
    {
        /// <summary>
        /// Created only on the main-window path. The switch paths leave it null, so OnExit stops
        /// and disposes it only when it was made.
        /// </summary>
        private ConfigClient.Context m_tempServiceContext = null;

        /// <summary>
        /// Handlers and logging are set up before any switch is acted on, so failures in the switch
        /// paths are caught by them and logged.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Enable enhanced security protocols.  Must be done here since there is 
            // no other place in which to enable these security protocols after the 
            // .Net Framework is installed.  The OS requires the flag to be 
            // specifically enabled since some apps have been found to fail when the 
            // newer security protocols are used. See
            // https://www.microsoft.com/en-us/download/details.aspx?id=56046 for
            // details. 
            //
            // Additionally, explicit security protocols are set to wrap-around 
            // the configuration of the enhanced security protocols to work 
            // around the error "Could not create SSL/TLS secure channel" when 
            // creating a HTTPS connection.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            if (!Zalmevik.DirectAuthorize.Common.Validation.IsAdministrator())
            {
                Log.Error("It is not logging in as an administrator, do not show agent control panel.");
                MessageBox.ShowError(Zalmevik.WinAgent.ServiceConfig.Properties.Resources.ERROR_NOT_ADMINISTRATOR);
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Register the Dispatcher-level exception handler
            System.Windows.Application.Current.DispatcherUnhandledException +=
                new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // Register the thread-level exception handler.
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // An additional Dispatcher-level exception handler.
            this.Dispatcher.UnhandledException += 
                new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);

            // Hook up the WinForms Thread-level exception handler.
            System.Windows.Forms.Application.ThreadException +=
                new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            // Visual Style is needed for UI on Win7 and later
            System.Windows.Forms.Application.EnableVisualStyles();
            // Must run before any Windows Forms window or control is created, or it throws
            // InvalidOperationException.
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // Trace to MailSlot 
            var mailslot = new MailSlotTraceListener("Agent configuration", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");

            // Add custom formatter/listener to Log class
            Log.Listeners.Add(mailslot);    // MailSlot listener must be set before logging level, as it will dump buffered trace to MailSlot while setting it
            // Baseline level for this process. The agent settings below can only raise it, never
            // lower it.
            Log.LoggingLevel = LoggingLevel.DefaultError | LoggingLevel.Warning | LoggingLevel.Info | LoggingLevel.Verbose;

            // Keep whichever of the two agent settings is higher, so each agent's request for more
            // detail is honoured.
            if (DirectAudit.Common.Logic.AgentSettings.LoggingLevel > Log.LoggingLevel)
                Log.LoggingLevel = DirectAudit.Common.Logic.AgentSettings.LoggingLevel;

            if (DirectAuthorize.Common.AgentSettings.LoggingLevel > Log.LoggingLevel)
                Log.LoggingLevel = DirectAuthorize.Common.AgentSettings.LoggingLevel;

            Log.Verbose("Start Agent configuration...");

            var args = new Arguments(e.Args);
            // A switch counts as present when its lookup is non-null, and any value it carries is
            // ignored. If both switches are given, checkstatus wins and checkrestart is not acted
            // on.
            bool check_status = args["checkstatus"] != null;

            // command line
            bool check_restart = args["checkrestart"] != null;

            if (check_status)
            {
                try
                {
                    Log.Verbose("Checking status...");

                    // The audit service is started only when this check passes. Otherwise this
                    // path does nothing but exit.
                    if (AuditService.IsConnected())
                    {   // Directaudit Agent is installed

                        var service = new Zalmevik.DirectAudit.Common.Logic.Service(DirectAudit.Common.Logic.AgentSettings.ServiceName);
                        service.Start();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to check status: {0}", ex);
                }
                finally
                {
                    // Shut down even after a failure. This path opens no window, and under the
                    // default shutdown mode the process would otherwise keep running with nothing
                    // shown.
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else if (check_restart)
            {
                try
                {
                    Log.Verbose("Checking restart...");

                    // The restart prompt is offered only when the zone service check passes.
                    if (ZoneService.IsConnected())
                    {   // control panel installed

                        Util.Util.RestartWithPrompt(null);

                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to check restart: {0}", ex);
                }
                finally
                {
                    // Shut down whether the prompt ran, was skipped or threw.
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                // MFA client context needed for GetSystemInformation call in MFA config (DZ-21276).
                // If DZGPService is not connected yet, context might not be created yet.
                // In this case the cached value might not be updated.
                // So, to be safe, create context before the page is shown.
                // Context is destroyed on Application.Exit.
                m_tempServiceContext = new ConfigClient.Context();
                MainPage mainPage = new MainPage();
                ViewModel.CurrentActiveWindow.AddFirst(mainPage);
                mainPage.Show();
            }
        }

        /// <summary>
        /// The base handler runs first. The MFA context is then released, with the static Stop
        /// called before the instance is disposed.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (m_tempServiceContext != null)
            {
                ConfigClient.Context.Stop();
                m_tempServiceContext.Dispose();
            }
        }

        /// <summary>
        /// Show exceptions as defined by various Event methods... 
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null) {
                MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (e.Exception != null) {
                MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception shows
            // no dialog.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null) {
                MessageBox.ShowGlobalExceptionDialog(exception);
            }
        }

        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null) {
                MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }
    }
}
