// Stands in for a WiX Burn bundle's setup.exe (Windows only): like Burn's managed host, it loads the bundle's
// bootstrapper application into an AppDomain set up from BootstrapperCore.config and runs the engine there.
// Usage: BurnHost.exe [-state:FOLDER] [/modify | /repair | /uninstall]
using System;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var bundleFolder = AppDomain.CurrentDomain.BaseDirectory;
            var stateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BurnHost");
            var action = LaunchAction.Install;
            foreach (var arg in args)
            {
                if (arg.StartsWith("-state:", StringComparison.OrdinalIgnoreCase)) stateFolder = arg.Substring("-state:".Length);
                else if (arg.Equals("/modify", StringComparison.OrdinalIgnoreCase)) action = LaunchAction.Modify;
                else if (arg.Equals("/repair", StringComparison.OrdinalIgnoreCase)) action = LaunchAction.Repair;
                else if (arg.Equals("/uninstall", StringComparison.OrdinalIgnoreCase)) action = LaunchAction.Uninstall;
            }

            var domain = AppDomain.CreateDomain("BootstrapperApplication", null, new AppDomainSetup
            {
                ApplicationBase = bundleFolder,
                ConfigurationFile = Path.Combine(bundleFolder, "BootstrapperCore.config"),
            });
            var burn = (Burn)domain.CreateInstanceAndUnwrap(typeof(Burn).Assembly.FullName, typeof(Burn).FullName, false, 0, null,
                new object[] { bundleFolder, stateFolder }, null, null);
            var exitCode = burn.Run(action);
            Console.WriteLine("Exit code: " + exitCode + ", log: " + burn.LogFile);
            return exitCode;
        }
    }
}
