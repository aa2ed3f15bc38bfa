using System;
using System.Diagnostics;
using System.Linq;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    public static class Helper
    {
        private const string TASK_NAME = "Zalmevik Cloud Connection Test";

        /// <summary>
        /// Starts this program again under the system account through a one-off scheduled task
        /// (schtasks.exe, Windows only), passing the same arguments plus /user.
        /// </summary>
        public static void RelaunchAsSystem()
        {
            var args = Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(" ") ? "\\\"" + a + "\\\"" : a);
            var command = "\\\"" + Process.GetCurrentProcess().MainModule.FileName + "\\\" /user " + string.Join(" ", args);
            RunSchtasks("/create /f /ru SYSTEM /sc once /st 00:00 /rl highest /tn \"" + TASK_NAME + "\" /tr \"" + command + "\"");
            RunSchtasks("/run /tn \"" + TASK_NAME + "\"");
            RunSchtasks("/delete /f /tn \"" + TASK_NAME + "\"");
        }

        private static void RunSchtasks(string arguments)
        {
            var startInfo = new ProcessStartInfo("schtasks.exe", arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
