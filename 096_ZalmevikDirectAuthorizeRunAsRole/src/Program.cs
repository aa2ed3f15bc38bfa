/*
 * Starts the GUI form of the run-as-role helper. It sends log output to a mailslot listener,
 * copies the logging level and domain filters from agent settings, and installs handlers that show
 * a global exception dialog. It then passes the raw arguments to RunAsRoleHelper and runs it.
 * Everything is configured before Run so it is in effect throughout.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.RunAsRole.Common;

namespace Zalmevik.DirectAuthorize.RunAsRoleDialog
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] commandLineArgs)
        {
            // Connect to MailSlot
            MailSlotTraceListener mailSlotListener = new MailSlotTraceListener("InternalRunAsRole", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            // The listener is added first, so the verbose argument log below already reaches the
            // mailslot.
            Log.Listeners.Add(mailSlotListener);

            Log.LoggingLevel = AgentSettings.LoggingLevel;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // ThreadException covers exceptions on the Windows Forms UI thread; UnhandledException
            // covers the rest but cannot stop the process from ending.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Log.Verbose("RunAsRole(Gui) command line args: {0}", string.Join(" ", commandLineArgs));

            RunAsRoleHelper runAsRoleInstance = new RunAsRoleHelper(commandLineArgs, false);

            runAsRoleInstance.Run();
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and need not be an Exception, so a non-Exception
            // shows no dialog.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }
    }
}
