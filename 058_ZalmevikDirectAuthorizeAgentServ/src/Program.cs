/*
 * Starts the agent as a Windows service, or, when a console switch is given, runs the same server
 * interactively until Enter is pressed.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            Arguments arguments = new Arguments(args, null);
            // Console mode is chosen whenever the parsed arguments contain a console entry,
            // whatever its value.
            bool isConsoleMode = arguments["console"] != null;
            if (!isConsoleMode)
            {
                // avoid raising asserting dialog to block agent service starting, asserting dialog should be
                //    raised in debug monitor manually
                foreach (TraceListener listener in Debug.Listeners)
                    if (listener is DefaultTraceListener) ((DefaultTraceListener)listener).AssertUiEnabled = false;

                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new AgentService()
}	;
                // ServiceBase.Run hands the services to the service control manager and returns
                // only when they have stopped.
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                using (AgentServer server = new AgentServer())
                {
                    // The server receives the raw command line, including the console switch.
                    server.Start(args);

                    Console.WriteLine("Hit <cr> to stop the service.");
                    Console.ReadLine();

                    // The server is stopped before the second prompt, and disposal happens only
                    // after that prompt when the using block exits.
                    server.Stop();

                    Console.WriteLine("Hit <cr> to exit.");
                    Console.ReadLine();
                }
            }
        }
    }
}
