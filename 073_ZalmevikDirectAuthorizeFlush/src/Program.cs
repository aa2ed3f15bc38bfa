/*
 * Runs a console tool that parses its arguments and then does one of three things: shows usage,
 * synchronizes zone managed local accounts, or flushes the agent cache. GetArgs sets the two
 * static flags, and Main reads them after parsing. The usage flag is checked first, so "/h /l"
 * only prints help. The process exit code is SUCCESS (0) or FAILURE (1).
 */
using Cfw = Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Flush
{
    class Program
    {
        private const int SUCCESS = 0;
        private const int FAILURE = 1;
        /// <summary>
        /// Set by GetArgs for /h. Main checks it before the sync flag.
        /// </summary>
        private static bool g_showUsage = false;
        private static bool g_syncLocalWindowsAccounts = false;

        static int Main(string[] args)
        {
            // set logging level
            Cfw.Log.LoggingLevel = Cfw.LoggingLevel.Error | Cfw.LoggingLevel.Warning | Cfw.LoggingLevel.Debug | Cfw.LoggingLevel.Raw | Cfw.LoggingLevel.Info;

            //set ignored/allowed domains
            Cfw.DirectoryServices.ActiveDirectory.ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            Cfw.DirectoryServices.ActiveDirectory.ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // The handler only writes the exception to the console.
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
                // Bad arguments print usage but exit with FAILURE, while an explicit /h exits with
                // SUCCESS.
                return FAILURE;
            }

            if (g_showUsage)
            {
                Usage();
                return SUCCESS;
            }

            if (g_syncLocalWindowsAccounts)
            {
                try
                {
                    String logResult;
                    // The log text returned by the client is printed unchanged on success.
                    Agent.Client.Client.SyncZoneManagedLocalAccounts(out logResult);

                    Console.WriteLine(logResult);
                    return SUCCESS;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to sync zone managed local accounts: {0}", ex.Message);
                    return FAILURE;
                }
            }

            // The cache flush is the default action and runs only when neither /h nor /l was
            // given.
            try
            {
                Agent.Client.Client.FlushCache();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to flush the cache data: {0}", ex.Message);
                return FAILURE;
            }

            Console.WriteLine("Successfully flushed the cache data");
            return SUCCESS;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (null == e.ExceptionObject)
            {
                Console.WriteLine("Caught unhandled null exception");
            }
            else
            {
                Console.WriteLine(String.Format("Caught unhandled exception: {0}", e.ExceptionObject));
            }
        }

        private static void GetArgs(IList<string> args)
        {
            List<Option> optDef = new List<Option>();
            optDef.Add(new Option("h", Argument.No, 'h'));  // show usage
            // /l is defined as taking an optional argument, but any value passed with it is not
            // used.
            optDef.Add(new Option("l", Argument.Optional, 'l'));  // synchronize local Windows accounts

            GetOptLib optArg = new GetOptLib(args, optDef, true);

            int opt;
            string value = null;
            // GetOption returns -1 when the options are exhausted. A return of 0 means an
            // unrecognised option, and its text is placed in value for the error message. Return
            // values other than those handled in the switch are skipped without effect.
            while ((opt = optArg.GetOption(ref value)) != -1)
            {
                switch (opt)
                {
                    case 0:
                        throw new ArgumentException(String.Format("Invalid option - '{0}'\n", value));

                    case 'h':
                        g_showUsage = true;
                        break;

                    case 'l':
                        g_syncLocalWindowsAccounts = true;
                        break;

                    case '?':
                        throw new ArgumentException("");
                }
            }
        }

        private static void Usage()
        {
            Console.WriteLine("Usage: dzflush [/h] [/l]");
            Console.WriteLine("");
            Console.WriteLine("/h      Show usage.");
            Console.WriteLine("/l      Synchronize local Windows accounts.");
            Console.WriteLine();
        }
    }
}
