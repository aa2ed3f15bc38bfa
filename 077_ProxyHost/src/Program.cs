/*
 * Starts the proxy as a service host. It sets up log4net as the core logger, sends core settings
 * lookups to Settings.GetString, and logs any unhandled exception. It then configures a
 * manual-start host under an NT service account, adds two plugin folders and passes the
 * command-line arguments to the host.
 */
using System;
using System.IO;
using System.Reflection;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Dravonex.ServiceModel.Hosting;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;

namespace ProxyHost
{
    internal class Program
    {
        static private ILog s_logger;

        /// <summary>
        /// The empty catch stops a logging failure from throwing again inside the
        /// unhandled-exception handler.
        /// </summary>
        static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                s_logger.ErrorFormat("UnhandledException: {0}", e.ExceptionObject);
            }
            catch { }
        }

        static void Main(string[] args)
        {
            Log4NetLogger.RegisterAsCoreLogger();
            // This must be assigned before the handler below is attached, because the handler uses
            // s_logger.
            s_logger = LogManager.GetLogger("ProxyHost");
            CoreSettingsManager.ConfigSettingReaderDelegate(s => Settings.GetString(s, null));

            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_UnhandledException);

            string displayname = "Zalmevik Cloud Proxy Server";

            Cfw2ServiceHost host = new Cfw2ServiceHost
            {
                ServiceName = "adproxy",
                DisplayName = displayname,
                InitScheduler = true,
                Description = "Connects Active Directory to Cloud Service.",
                StartType = Cfw2ServiceHost.Mode.Manual,
                Account = Cfw2ServiceHost.AccountType.NT_SERVICE
            };

            // look for plugins in "<ProxyHost directory>\ServicePlugins"
            host.AddPluginDirectory(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ServicePlugins"));
            // look for plugins in current working directory
            host.AddPluginDirectory(Path.Combine(Directory.GetCurrentDirectory(), "ServicePlugins"));

            // If the working directory is the executable's own folder, both plugin entries name
            // the same directory.
            host.Run(args);
        }
    }
}
