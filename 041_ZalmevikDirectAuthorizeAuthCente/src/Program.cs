/*
 * Starts the authorization center as a Windows Forms app. It installs global exception handlers,
 * sends log output to a mail slot listener, and applies logging and domain-filter settings from
 * the agent settings. The main dialog is shown only when the agent reports the machine as joined.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Auth.Center.Properties;
using Zalmevik.DirectAuthorize.Common;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    static class Program
    {
        static readonly object g_lock = new object();
        static string g_desktopName = "";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Exceptions on the UI thread during Application.Run go to ThreadException. Exceptions
            // from other threads reach UnhandledException, after which the process still
            // terminates.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // enable mail slot listener only
            MailSlotTraceListener mail = new MailSlotTraceListener("Authorization center", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(mail);

            // set logging level
            Log.LoggingLevel = AgentSettings.LoggingLevel;

            // Set forest settings
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // only run if joined
            bool ready, joined;
            Client.GetAgentState(out joined, out ready);
            // If the agent reports the machine as not joined, an error is shown and Main returns
            // before any dialog is created, so the app exits.
            if (!joined) {
                MessageBox.ShowError(Resources.ErrorLoadDzInfoNotJoined);
                return;
            }

            // main loop
            Log.Verbose("authorization center start");
            // Application.Run blocks until the dialog closes, so the next log line marks shutdown.
            Application.Run(new AuthorizationCenterDialog());
            Log.Verbose("authorization center done");
        }

        /// <summary>
        /// handle thread exception
        /// </summary>
        static private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) {
            if (e.Exception != null) {
                MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        /// <summary>
        /// handle app domain unhandled exception
        /// </summary>
        static private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // ExceptionObject need not be an Exception; when it is not, the cast yields null and
            // no dialog is shown.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null) {
                MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }
    }
}
