/*
 * Runs a console diagnostic that fetches status from the Zalmevik Agent for Windows and prints it,
 * returning 0 on success and 1 on failure. Main first sets verbose logging and the ADForest domain
 * filters, then parses the command line through GetArgs, which only sets the two static flags.
 * Unless usage was requested, it collects either the full diagnostics or only the offline MFA
 * diagnostics, then hands them to DisplayDiagnostics writing to the console. Retrieval and display
 * failures are caught separately so each prints its own message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Diag
{
    class Program
    {
        /// <summary>
        /// Main returns SUCCESS only after printing diagnostics or after usage was requested with
        /// h; every failure path returns ERROR.
        /// </summary>
        const int SUCCESS = 0;
        const int ERROR = 1;

        /// <summary>
        /// When set, Main prints usage and exits before contacting the agent, even if o was given
        /// as well.
        /// </summary>
        static bool g_showUsage = false;

        /// <summary>
        /// When set, the full GetDiagnostics call is skipped and only offline MFA data is
        /// displayed.
        /// </summary>
        static bool g_offlinePasscodeOnly = false;

        static int Main(string[] args)
        {
            Log.LoggingLevel = LoggingLevel.ALL;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // The handler only prints the exception object; it does not stop the process from
            // terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                GetArgs(args.ToList());
            }
            catch (ArgumentException e)
            {
                // An empty message comes from the missing-option-argument case in GetArgs, so only
                // the usage text is printed.
                if (!String.IsNullOrEmpty(e.Message))
                {
                    Console.WriteLine(e.Message);
                }
                Usage();
                return ERROR;
            }

            if (g_showUsage)
            {
                Usage();
                return SUCCESS;
            }

            BasicDiagnostics basicDiagnostics = null;
            List<LogonInfoDiagnostics> logonInfoDiagnostics = null;
            List<SessionDiagnostics> sessionDiagnostics = null;
            List<PsSessionDiagnostics> psSessionDiagnostics = null;
            BindingDiagnostics bindingDiagnostics = null;
            MfaDiagnostics mfaDiagnostics = null;
            OfflineMfaDiagnostics offlineMfaDiagnostics = null;
            string bannerMessage = null;
            LocalAccountManagementDiagnostics localAccountManagementDiagnostics = null;

            try
            {
                // In offline-only mode the full-diagnostics outputs stay null, but the offline MFA
                // call below still runs in both modes.
                if (!g_offlinePasscodeOnly)
                {
                    Client.GetDiagnostics(out basicDiagnostics, out logonInfoDiagnostics, out sessionDiagnostics, out psSessionDiagnostics, out bindingDiagnostics, out mfaDiagnostics, out bannerMessage, out localAccountManagementDiagnostics);
                }

                Client.GetOfflineMfaDiagnostics(null, out offlineMfaDiagnostics);
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to retrieve diagnostic information from the Zalmevik Agent for Windows: {0}", e);

                // The full exception goes only to the verbose log; the console shows just a
                // message.
                Exception reported = e;
                try
                {
                    // If CheckAll throws, its exception replaces the original in the console
                    // message; if it returns normally, the original message is shown.
                    DiagnosticsExtremeSituationChecker.CheckAll(e);
                }
                catch (Exception checkException)
                {
                    reported = checkException;
                }

                Console.WriteLine("Unable to retrieve diagnostic information from the Zalmevik Agent for Windows: {0}", reported.Message);

                return ERROR;
            }

            try
            {
                var displayDiagnostics = new DisplayDiagnostics(Console.Out);

                // Offline-only mode passes just the offline MFA data, since the other values were
                // never fetched.
                if (g_offlinePasscodeOnly)
                {
                    displayDiagnostics.Display(offlineMfaDiagnostics);
                }
                else
                {
                    displayDiagnostics.Display(basicDiagnostics, logonInfoDiagnostics, sessionDiagnostics, psSessionDiagnostics, bindingDiagnostics, mfaDiagnostics, offlineMfaDiagnostics, bannerMessage, localAccountManagementDiagnostics);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Problem displaying diagnostic information: {0}", e.Message);

                return ERROR;
            }

            return SUCCESS;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject == null)
            {
                Console.WriteLine("Caught unhandled null exception");
            }
            else
            {
                Console.WriteLine("Caught unhandled exception: {0}", e.ExceptionObject);
            }
        }

        static void GetArgs(IList<string> args)
        {
            ///
            /// Define and parse the command line arguments
            ///
            const int INVALID = 0;
            // Option codes are character values, so GetOption returns 'h' or 'o' as ints; INVALID
            // (0) marks an unrecognised option, whose text arrives in optarg for the error
            // message.
            const int SHOW_USAGE = 'h';
            const int OFFLINE_ONLY = 'o';

            var options = new List<Option> {
                new Option("h", Argument.none, SHOW_USAGE),
                new Option("o", Argument.none, OFFLINE_ONLY)
            };

            GetOptLib getopt = new GetOptLib(args, options, true);

            int ch;
            string optarg = null;
            // Loops until GetOptLib.DONE; results matching no case are ignored.
            while ((ch = getopt.GetOption(ref optarg)) != GetOptLib.DONE)
            {
                switch (ch)
                {
                    case INVALID:
                        throw new ArgumentException(String.Format("Invalid option - '{0}'\n", optarg));
                    case SHOW_USAGE:
                        g_showUsage = true;
                        break;
                    case OFFLINE_ONLY:
                        g_offlinePasscodeOnly = true;
                        break;
                    case GetOptLib.MISSING_OPTION_ARGUMENT:
                        // An empty message tells Main to print usage without a separate error
                        // line.
                        throw new ArgumentException("");
                }


            }
        }

        static void Usage()
        {
            Console.WriteLine("Usage: dzdiag [/h][/o]");
            Console.WriteLine("");
            Console.WriteLine("/h      Show usage.");
            Console.WriteLine("/o      Show offline passcode provisioning information only.");
            Console.WriteLine();
        }       
    }
}
