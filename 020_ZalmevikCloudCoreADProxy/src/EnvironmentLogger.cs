/*
 * Writes one diagnostic snapshot of the process to the "EnvironmentInfo" log: proxy identity
 * settings, OS, CLR and CPU details, culture, memory figures, processor times, user and machine
 * names, and network details. Most values go through LogIgnoreException, so a value that cannot be
 * read gives a warning and the rest are still logged. Lines logged directly have no such guard: if
 * one throws, the outer catch logs an error and the remaining lines are skipped. The cancellation
 * token is checked only once, after everything has been logged.
 */
namespace Zalmevik.Cloud.Core.ADProxy
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Zalmevik.Cloud.Core.ProxyLib;
    using log4net;

    /// <summary>
    /// Logs runtime environmental information for this process.
    /// </summary>
    internal class EnvironmentLogger
    {
        /// <summary>
        /// Exceptions raised inside the try, including the cancellation from the final token check,
        /// are logged as errors and not passed to the caller.
        /// </summary>
        internal static void LogEnvironmentInfo(CancellationToken token)
        {
            var logger = LogManager.GetLogger("EnvironmentInfo");

            try
            {
                // Identity values come from Settings and are logged first, outside any
                // LogIgnoreException guard.
                logger.DebugFormat("Tanent ID : {0}", Settings.ProxyId);
                logger.DebugFormat("Proxy Guid : {0}", Settings.ProxyGuid.ToString());
                logger.DebugFormat("Client Certificate Thumbprint: {0}", Settings.ClientCertThumbprint);

                LogIgnoreException(logger, log => log.DebugFormat("OS : {0}, {1}bit", Environment.OSVersion, Environment.Is64BitOperatingSystem ? 64 : 32), "os info");
                logger.DebugFormat("CLR Version: {0}", Environment.Version);
                logger.DebugFormat("CPU: {0} virtual processors, {1}bit", Environment.ProcessorCount, Environment.Is64BitProcess ? 64 : 32);
                LogIgnoreException(logger, log => log.DebugFormat("Language: {0}", System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName), "language info");
                LogIgnoreException(logger, log => log.DebugFormat("UI Language: {0}", System.Threading.Thread.CurrentThread.CurrentUICulture.DisplayName), "UI language info");
                // Byte counts are divided by 2^20 as doubles, so 52428800 bytes logs as 50 MB and
                // sizes that don't divide evenly show fractional megabytes.
                logger.DebugFormat("Managed Memory Usage: {0} MB", GC.GetTotalMemory(false) / Math.Pow(2, 20));
                // The Process object is disposed at the end of this block, so every read that uses
                // it sits inside.
                using (var process = Process.GetCurrentProcess())
                {
                    LogIgnoreException(logger, log => log.DebugFormat("Private Memory Usage: {0} MB", process.PrivateMemorySize64 / Math.Pow(2, 20)), "private memory usage");
                    LogIgnoreException(logger, log => log.DebugFormat("Physical Memory Usage: {0} MB", process.WorkingSet64 / Math.Pow(2, 20)), "physical memory usage");
                    LogIgnoreException(logger, log => log.DebugFormat("Peak Physical Memory Usage: {0} MB", process.PeakWorkingSet64 / Math.Pow(2, 20)), "peak physical memory usage");
                    LogIgnoreException(logger, log => log.DebugFormat("Virtual Memory: {0} MB", process.VirtualMemorySize64 / Math.Pow(2, 20)), "virtual memory");
                    LogIgnoreException(logger, log => log.DebugFormat("Peak Virtual Memory: {0} MB", process.PeakVirtualMemorySize64 / Math.Pow(2, 20)), "peak virtual Memory");
                    LogIgnoreException(logger, log => log.DebugFormat("Paged Memory Usage: {0} MB", process.PagedMemorySize64 / Math.Pow(2, 20)), "paged memory usage");
                    LogIgnoreException(logger, log => log.DebugFormat("Peak Paged Memory Usage: {0} MB", process.PeakPagedMemorySize64 / Math.Pow(2, 20)), "paged memory usage");
                    LogIgnoreException(logger, log => log.DebugFormat("Non Paged Memory Usage: {0} MB", process.NonpagedSystemMemorySize64 / Math.Pow(2, 20)), "non paged memory usage");
                    LogIgnoreException(logger, log => log.DebugFormat("Priority Boost Enabled: {0}", process.PriorityBoostEnabled), "priority boost");
                    LogIgnoreException(logger, log => log.DebugFormat("Total Processor Time: {0}", process.TotalProcessorTime), "total processor time");
                    LogIgnoreException(logger, log => log.DebugFormat("User Processor Time: {0}", process.UserProcessorTime), "user processor time");
                    LogIgnoreException(logger, log => log.DebugFormat("Privileged Processor Time: {0}", process.PrivilegedProcessorTime), "privileged processor time");
                    LogIgnoreException(logger, log => log.DebugFormat("Priority: {0}", process.PriorityClass), "priority");
                    LogIgnoreException(logger, log => log.DebugFormat("Threads: {0}", process.Threads.Count), "threads");
                    // The start time is converted to UTC and written in the round-trip "O" format.
                    LogIgnoreException(logger, log => log.DebugFormat("Process Start Time: {0:O}", process.StartTime.ToUniversalTime()), "start time");
                    logger.DebugFormat("User name: {0}", Environment.UserName);
                    logger.DebugFormat("Machine sid: {0}", Account.TryGetComputerSid());
                    LogIgnoreException(logger, log => log.DebugFormat("User domain: {0}", Environment.UserDomainName), "user domain");
                    LogIgnoreException(logger, log => log.DebugFormat("NetBios machine name: {0}", Environment.MachineName), "netbios machine name");
                    LogIgnoreException(logger, log => log.DebugFormat("Host machine name: {0}", Dns.GetHostName()), "host name");
                    // GetIPAddressLogString catches its own errors, so this wrapper mainly guards
                    // the formatting.
                    LogIgnoreException(logger, log => log.DebugFormat("IP Addresses: {0}", GetIPAddressLogString(logger)), "ip addresses");
                    LogIgnoreException(logger, log => log.DebugFormat("Computer domain: {0}", System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName), "computer domain");
                }
                // Reached only if every direct log call succeeded. A cancelled token then throws
                // OperationCanceledException, which the catch below records as an error.
                token.ThrowIfCancellationRequested();
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Error when logging environment information: {0}", ex);
            }
        }

        /// <summary>
        /// Attempt to log some information and log failure if fails.
        /// </summary>
        /// <param name="logger">The logger to log to.</param>
        /// <param name="logAction">The logging action.</param>
        /// <param name="warningMessage">The warning message that says what was going to be logged.</param>
        private static void LogIgnoreException(ILog logger, Action<ILog> logAction, string warningMessage)
        {
            // The action gets the logger passed in, so its own write and any failure warning go to
            // the same log.
            try
            {
                logAction(logger);
            }
            catch (Exception ex)
            {
                // The exception is passed to Warn so its details appear next to the name of the
                // value that was skipped.
                logger.Warn("Failed to log " + warningMessage, ex);
            }
        }

        private static void Log(StringBuilder builder, int indent, string log)
        {
            builder.Append(new string(' ', indent * 2));
            builder.AppendLine(log);
        }

        private static void Log(StringBuilder builder, int indent, string format, params object[] args)
        {
            builder.Append(new string(' ', indent * 2));
            builder.AppendLine(string.Format(format, args));
        }

        private static string Aggregate<T>(IEnumerable source, Func<T, string> select)
        {
            var strings = source.Cast<T>().Select(select);
            if (!strings.Any())
            {
                return string.Empty;
            }

            return strings.Aggregate((a, b) => a + ", " + b);
        }

        private static string GetIPAddressLogString(ILog logger)
        {
            try
            {
                // Resolves the local host name through DNS and lists every address the lookup
                // returns.
                IPHostEntry hostInfo = Dns.GetHostEntry(Dns.GetHostName());
                StringBuilder sb = new StringBuilder();
                foreach (var ip in hostInfo.AddressList)
                {
                    sb.AppendFormat("{0}, ", ip);
                }
                return sb.ToString().TrimEnd(new char[] { ' ', ',' });
            }
            catch (Exception ex)
            {
                // A lookup failure is logged as an error and returns an empty string, so the
                // caller still writes its IP Addresses line.
                logger.Error("Unable to read IP addresses", ex);
                return string.Empty;
            }
        }
    }
}
