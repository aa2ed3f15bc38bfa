using System;
using System.Windows.Forms;
using System.Security.Principal;
using Zalmevik.Cloud.Tools.ConnectionTest.Gui.Properties;
using System.Net;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Allows TLS 1.0, 1.1 and 1.2 for outgoing connections, so checks can reach endpoints
            // that accept only TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Options.ParseArguments(args);

            // Checks run in this process only under the system account, or when --user or -u is
            // given.
            if (WindowsIdentity.GetCurrent().IsSystem || Options.HasArgument(new[] { "user", "u" }))
            {
                // A null or blank output shows the window, while a file name sends results to an
                // XML log.
                string output = Options.GetArgument(new[] { "output", "o" });

                ICheckController controller = new CheckController();
                var form = new MainForm(output) { Icon = Resources.Logo };
                form.SetController(controller);

                form.Run();
            }
            else
            {
                // user did not specify '--user' and we're not SYSTEM
                // we should start another instance of ourself running as SYSTEM
                Helper.RelaunchAsSystem();
            }
        }
    }
}
