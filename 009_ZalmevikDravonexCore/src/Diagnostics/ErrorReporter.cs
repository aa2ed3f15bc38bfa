using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Zalmevik.Dravonex.Core.Diagnostics
{
    /// <summary>
    /// Enable domain hooks (process exit, unhandled exception) and/or procdump on service start
    /// Settings are preferentially stored in "HKLM\Software\Zalmevik\ErrorReporter".
    /// </summary>
    public class ErrorReporter
    {
        /// <summary>
        /// Gets the service name. Normally this is the calling service executable.
        /// </summary>
        public string ServiceName { get; private set; }

        /// <summary>
        /// Gets the service log directory
        /// </summary>
        public string LogDirectory { get; private set; }

        /// <summary>
        /// Gets whether domain hooks are enabled
        /// </summary>
        public bool DomainEnabled { get; private set; }

        /// <summary>
        /// Gets whether proc dump is enabled
        /// </summary>
        public bool DumpEnabled { get; private set; }

        /// <summary>
        /// Gets the location of the procdump executable
        /// </summary>
        public string ProcDumpPath { get; private set; }

        /// <summary>
        /// Gets options to procdump
        /// </summary>
        public string DumpArgs { get; private set; }

        /// <param name="serviceName">Caller's service name (name of executable minus any suffixes)</param>
        /// <param name="logDirectory">Default service log directory</param>
        public ErrorReporter(string serviceName, string logDirectory)
        {
            // A blank service name disables both features and leaves LogDirectory, ProcDumpPath
            // and DumpArgs null.
            ServiceName = serviceName;
            if (string.IsNullOrWhiteSpace(ServiceName))
            {
                DumpEnabled = false;
                DomainEnabled = false;
                return;
            }

            // read the regkeys from HKLM
            try
            {
                // With no key, everything stays unset, LogDirectory included; the logDirectory
                // argument is used only as the default for a missing value inside an existing key.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Zalmevik\ErrorReporter"))
                {
                    if (key != null)
                    {
                        LogDirectory = (string)key.GetValue("LogDirectory", logDirectory);
                        // Per-service values are named "<ServiceName>_DomainEnabled" and so on.
                        // The flag is on only for a nonzero DWORD; any other value type fails the
                        // cast, the catch below swallows it and the later values stay unset.
                        int? domainEnabled = (int?)key.GetValue(ServiceName + "_DomainEnabled", null);
                        DomainEnabled = domainEnabled != null && domainEnabled != 0;
                        int? dumpEnabled = (int?)key.GetValue(ServiceName + "_DumpEnabled", null);
                        DumpEnabled = dumpEnabled != null && dumpEnabled != 0;
                        ProcDumpPath = (string)key.GetValue("ProcDumpPath", null);
                        // Without a per-service value the arguments are "-ma -e".
                        DumpArgs = (string)key.GetValue(ServiceName + "_DumpArgs", "-ma -e");
                    }
                }
            }
            catch (Exception)
            {
            }

            // verify the log path and disable if not valid
            if (string.IsNullOrWhiteSpace(LogDirectory) || !Directory.Exists(LogDirectory))
            {
                // Dumping needs a working directory, so a missing or nonexistent log directory
                // turns it off.
                DumpEnabled = false;
                LogDirectory = null;
            }

            // verify procdump and disable if not present
            if (string.IsNullOrWhiteSpace(ProcDumpPath) || !File.Exists(ProcDumpPath))
            {
                // DomainEnabled stays as read; only dumping depends on procdump being present.
                DumpEnabled = false;
            }
        }

        /// <summary>
        /// Not idempotent: each call adds another pair of domain handlers and starts another
        /// procdump. Every exception is swallowed.
        /// </summary>
        public void StartMonitor()
        {
            try
            {
                if (DomainEnabled)
                {
                    SystemEventLogger.LogInfoFormat("ErrorReporter: hooking domain for shutdown and exception events, LogDir: {0}", LogDirectory);
                    // Handlers log to the event log always and to a file only when a valid
                    // LogDirectory survived the constructor.
                    AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                        {
                            string msg = string.Format(
                                "{0}: {1} exiting. s: ({2}) {3},  e: ({4}) {5}\n",
                                DateTime.UtcNow,
                                ServiceName,
                                s == null ? "null" : s.GetType().FullName,
                                s == null ? "null" : s.ToString(),
                                e == null ? "null" : e.GetType().FullName,
                                e == null ? "null" : e.ToString());
                            SystemEventLogger.LogWarnFormat(msg);
                            if (LogDirectory != null)
                            {
                                // Appends to "<ServiceName>_exit.log", so the file grows across
                                // runs.
                                File.AppendAllText(Path.Combine(LogDirectory, ServiceName + "_exit.log"), msg);
                            }
                        };
                    AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                        {
                            string msg = string.Format(
                                "{0}: {1} unhandled exception: {2}\n",
                                DateTime.UtcNow,
                                ServiceName,
                                e == null ? "null args" : e.ExceptionObject == null ? "null exception" : e.ExceptionObject.ToString());
                            SystemEventLogger.LogWarnFormat(msg);
                            if (LogDirectory != null)
                            {
                                File.AppendAllText(Path.Combine(LogDirectory, ServiceName + "_unhandled.log"), msg);
                            }
                        };
                }

                if (DumpEnabled)
                {
                    SystemEventLogger.LogInfoFormat("ErrorReporter: starting procdump to monitor for crashes, LogDir: {0}", LogDirectory);
                    string dumpFile = ServiceName + "_dump.dmp";
                    // Disposing the Process object releases only the handle; procdump keeps
                    // running. With the defaults the arguments read "-ma -e Svc Svc_dump.dmp" for
                    // service "Svc", and the relative dump file lands in LogDirectory, the working
                    // directory.
                    using (Process.Start(new ProcessStartInfo(
                        ProcDumpPath,
                        string.Format("{0} {1} {2}", DumpArgs, ServiceName, dumpFile))
                        {
                            CreateNoWindow = true,
                            RedirectStandardError = false,
                            RedirectStandardOutput = false,
                            WorkingDirectory = LogDirectory,
                        }))
                    { }
                }
            }
            catch (Exception)
            {
                // swallow any exceptions, we don't want to disrupt the caller's service
            }
        }
    }
}
