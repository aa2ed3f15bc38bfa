/*
 * Runs the MFA configuration Windows service while sending log output to a mailslot listener. The
 * logging level is read from agent settings at startup and read again whenever a registry value
 * under the agent key changes. The registry watcher is disposed once the service has finished
 * running.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Microsoft.Win32;
using System;
using System.Security.Principal;
using System.ServiceProcess;

namespace Zalmevik.DirectAuthorize.Mfa.Config
{
    /// <summary>
    /// The main program.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main program entry.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Declared outside the try so the finally block can dispose it; it stays null if
            // construction fails.
            RegistryWatcher _logLevelWatcher = null;
            try
            {
                MailSlotTraceListener listener = new MailSlotTraceListener("Mfa configuration", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
                Log.Listeners.Add(listener);
                Log.LoggingLevel = AgentSettings.LoggingLevel;
                ServiceBase[] ServicesToRun;
                try
                {
                    _logLevelWatcher = new RegistryWatcher(RegistryHive.LocalMachine, RegistrySchema.Agent.AGENT_REG_KEY, RegistryWatcher.RegChangeNotifyFilter.Value);
                    _logLevelWatcher.Changed += (sender, e) =>
                    {
                        // Fires on any value change under the agent key, not only the logging
                        // value.
                        Log.LoggingLevel = AgentSettings.LoggingLevel;
                    };
                    _logLevelWatcher.Start();
                }
                catch (Exception ex)
                {
                    Log.Error("Cannot monitor changes in logging level: {0}", ex.Message);
                }
                Log.Verbose("Starting Mfa configuration...");
                ServicesToRun = new ServiceBase[]
                {
                    new ConfigService()
                };
                // ServiceBase.Run blocks while the service runs, so the watcher keeps working
                // until it returns.
                ServiceBase.Run(ServicesToRun);
                Log.Verbose("Mfa configuration started.");
            }
            finally
            {
                if (_logLevelWatcher != null)
                {
                    _logLevelWatcher.Dispose();
                }
            }
        }
    }
}
