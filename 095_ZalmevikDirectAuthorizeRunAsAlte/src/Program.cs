/*
 * Sets up logging and agent settings, then hands the raw command-line arguments to
 * RunVaultedHelper and runs it. Before that, a handler for unhandled exceptions is hooked up so
 * that failures are written to the log and to standard error.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.RunVaulted.Common;


namespace Zalmevik.DirectAuthorize.RunAsAlternateAccount
{
    class Program
    {
        [STAThread]
        static void Main(string[] commandLineArgs)
        {
            MailSlotTraceListener mailSlot = new MailSlotTraceListener("RunVaulted", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            // The listener is added before any Log call, so the argument trace below already goes
            // to the mail slot.
            Log.Listeners.Add(mailSlot);
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;
            // Registered before the helper runs, so its failures reach the log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Log.Verbose("RunAsAlternateAccount command line args: {0}", string.Join(" ", commandLineArgs));

            RunVaultedHelper runvaultedArg = new RunVaultedHelper(commandLineArgs, true);
            runvaultedArg.Run();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; other objects are silently not reported.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                Log.Error("Error occurred in RunAsAlternateAccount: {0}", exception);
                Console.Error.WriteLine("Error: {0}", exception);
            }
        }
    }
}
