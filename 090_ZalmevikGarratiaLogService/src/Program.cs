using System;
using System.Diagnostics;
using System.ServiceProcess;
using Zalmevik.Garratia;
using Zalmevik;
using Zalmevik.Garratia.Logger;
using System.Security.Cryptography;
using Zalmevik.Platform.IO;
using System.Security.Principal;
using Zalmevik.Platform.Diagnostics.Logging;

namespace Zalmevik.Garratia.LogService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Without a debug switch the process runs under the service controller. With it, the
            // process runs in a console.
            if(new Arguments(args)["debug"] == null)
            {
                // In order to allow us to install this service without the UI, disable the Assert UI when we can get to DefaultTraceListeners
                foreach (TraceListener Listener in Debug.Listeners)
                {
                    if (Listener is DefaultTraceListener)
                        ((DefaultTraceListener)Listener).AssertUiEnabled = false;
                }
                ServiceBase[] ServicesToRun = new ServiceBase[] { new AgentLogService() };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                // These strings match AgentLogService's LogRegistry and EventSource, so console
                // mode logs the same way. Change both together.
                Logger Server = new Logger("Zalmevik Agent Logger", "Zalmevik Agent Logger");
                Server.Start();
                    Console.WriteLine("Hit <cr> to stop service.");
                    Console.ReadLine();
                    Server.Stop();
                    // The second prompt keeps the console open after the logger has stopped.
                    Console.WriteLine("Hit <cr> to exit.");
                    Console.ReadLine();

            }
        }
    }
}
