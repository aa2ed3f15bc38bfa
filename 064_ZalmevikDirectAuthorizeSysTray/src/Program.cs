using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.SysTray
{
    static class Program
    {
        /// <summary>
        /// Runs the notification icon on the desktop this process was started on.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Log.Listeners.Add(new MailSlotTraceListener("SysTray", "ZALMEVIK_DIRECTAUTHORIZE_AGENT"));
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            Application.ThreadException += (sender, e) => Log.Error("Unhandled exception in the tray: {0}", e.Exception);

            RunTray(Desktop.GetCurrentDesktopName());
        }

        /// <summary>
        /// Runs another notification icon on a newly created role desktop, on a thread of its own
        /// attached to that desktop.
        /// </summary>
        internal static void ShowTrayOnDesktop(string desktopName)
        {
            new DesktopThread(desktopName, data => RunTray((string)data)).Start(desktopName);
        }

        private static void RunTray(string desktopName)
        {
            Log.Verbose("Starting the notification icon on desktop {0}", desktopName);
            using (var context = new TrayContext(desktopName, new NotifyIconModel()))
            {
                Application.Run(context);
            }
        }
    }
}
