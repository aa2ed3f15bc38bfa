/*
 * Command-line tool that asks the agent to refresh its cache data immediately. Main sets logging
 * levels and copies domain filters from agent settings, then hooks a handler that prints any
 * unhandled exception. GetArgs parses the arguments and either sets the usage flag or throws
 * ArgumentException. Main then prints usage or calls Client.RefreshCache, returning 0 on success
 * or a help request and 1 on bad arguments or a failed refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Refresh
{
    class Program
    {
        private const int SUCCESS = 0;
        private const int FAILURE = 1;

        /// <summary>
        /// Set only by GetArgs, so Main reads it only after parsing has finished.
        /// </summary>
        static bool g_showUsage = false;

        static int Main(string[] args)
        {
            Log.LoggingLevel = LoggingLevel.Error | LoggingLevel.Warn | LoggingLevel.Event | LoggingLevel.Info;
			
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // to understand exception is from where
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                GetArgs(args.ToList());
            }
            catch (ArgumentException ex)
            {
                // The '?' case in GetArgs throws with an empty message, so in that case only the
                // usage text is printed.
                if (!String.IsNullOrEmpty(ex.Message))
                {
                    Console.WriteLine(ex.Message);
                }
                Usage();
                return FAILURE;
            }

            if (g_showUsage)
            {
                Usage();
                // A help request exits with success without refreshing anything.
                return SUCCESS;
            }
  
            try
            {
                // Triggers the agent to refresh all the cache data immediately
                Client.RefreshCache();
            }
            catch (Exception ex)
            {
                // Any exception from the refresh is reported by its message and turned into exit
                // code 1 instead of propagating.
                Console.WriteLine("Unable to refresh the cache data: {0}", ex.Message);
                return FAILURE;
            }

            Console.WriteLine("Successfully initiated refresh of the cache data");

            return SUCCESS;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This handler only prints; it does not stop the runtime from terminating the process.
            if (e.ExceptionObject == null)
            {
                Console.WriteLine("Caught unhandled null exception");
            }
            else
            {
                Console.WriteLine("Caught unhandled exception: {0}", e.ExceptionObject);
            }
        }

        private static void GetArgs(IList<string> args)
        {
            var opts = new List<Option>
            {
                new Option("h",  Argument.NONE, 'h')
            };

            var getopt = new GetOptLib(args, opts, true);

            int c;
            string optarg = null;
            // The loop ends when GetOption returns -1; optarg carries the text for the result 0
            // case.
            while ((c = getopt.GetOption(ref optarg)) != -1)
            {
                switch (c)
                {
                    case 0:
                        throw new ArgumentException(String.Format("Invalid option - '{0}'\n", optarg));
                    case 'h':
                        g_showUsage = true;
                        break;
                    case '?':
                        throw new ArgumentException("");
                }
            }
        }

        private static void Usage()
        {
            Console.WriteLine("Usage: dzrefresh [/h]");
            Console.WriteLine("");
            Console.WriteLine("/h      Show usage.");
            Console.WriteLine();
        }
    }
}
