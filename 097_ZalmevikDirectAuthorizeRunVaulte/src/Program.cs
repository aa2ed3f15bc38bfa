using System;
using System.Threading;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.RunVaulted.Common;

namespace Zalmevik.DirectAuthorize.RunVaultedDialog
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] commandLineArgs)
        {
            // The listener is registered before anything else logs, so even the command-line entry
            // below reaches the agent under the "RunAsAlternateAccount(Gui)" source name.
            MailSlotTraceListener listener = new MailSlotTraceListener("RunAsAlternateAccount(Gui)", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(listener);
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            // Domain filters are copied from the agent before RunVaultedHelper runs, so any forest
            // lookup it makes already honours them.
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // Exceptions on the UI thread raise this event; other threads fall through to
            // UnhandledException.
            Application.ThreadException += Application_ThreadException;

            // Add the event handler for handling non-UI thread exceptions to the event. 
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Application.EnableVisualStyles();
            // Both calls must come before the first window is created, or Windows Forms rejects
            // the rendering setting.
            Application.SetCompatibleTextRenderingDefault(false);

            Log.Verbose("RunAsAlternateAccount(Gui) command line args: {0}", String.Join(" ", commandLineArgs));

            var rv = new RunVaultedHelper(commandLineArgs, false);
            rv.Run();
        }
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // All exceptions that were not handled by the try/catch blocks in the app go here.
            if (e.Exception != null)
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // All exceptions that were not handled by the try/catch blocks in the app go here.
            if (e.ExceptionObject is Exception ex)
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(ex);
        }
    }
}
