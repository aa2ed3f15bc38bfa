/*
 * Collects discovery log messages into a shared list and echoes them to log4net. A root logger
 * holds the level threshold and the list. A logger built from an outer logger keeps neither and
 * forwards every call upward, prefixing its module name for debug and warning messages, so nested
 * modules produce chained prefixes.
 */
using System;
using System.Collections.Generic;

using Zalmevik.Dravonex.Core;
using Zalmevik.Server.Interface;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Helpers.Log4net;
using LoggingLevel = Zalmevik.Garratia.LoggingLevel;

namespace Zalmevik.Server.Discovery
{
    public class Logger
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("Logger");
        private readonly LoggingLevel m_loggingLevel;
        private readonly List<LogEntry> m_logEntries;
        private readonly string m_module;
        private readonly Logger m_outerLogger;

        private delegate void LogMethod(string format, params object[] args);

        public Logger(string module, LoggingLevel loggingLevel, List<LogEntry> logEntries)
        {
            Contract.IsNotNullOrWhitespace(module, "module");
            Contract.IsNotNull(logEntries, "logEntries");
            m_module = module;
            m_loggingLevel = loggingLevel;
            m_logEntries = logEntries;
        }

        public Logger(string module, Logger outerLogger)
        {
            Contract.IsNotNullOrWhitespace(module, "module");
            Contract.IsNotNull(outerLogger, "outerLogger");
            m_module = module;
            m_outerLogger = outerLogger;
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (m_outerLogger != null)
            {
                m_outerLogger.InfoFormat(format, args);
                return;
            }

            if (m_loggingLevel >= LoggingLevel.Information)
            {
                var msg = String.Format(format, args);
                // The entries list may be shared by loggers running on several worker threads, so
                // each append is locked.
                lock (m_logEntries)
                {
                    m_logEntries.Add(new LogEntry(LoggingLevel.Information, msg));
                }
                s_logger.Info(msg);
            }
        }

        public void DebugFormat(string format, params object[] args)
        {
            // A nested logger passes its outer logger's method so the call climbs the chain; only
            // the root gets null and records the message itself.
            Log(LoggingLevel.Verbose, m_outerLogger == null ? null : m_outerLogger.DebugFormat, s_logger.DebugFormat, format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            Log(LoggingLevel.Warning, m_outerLogger == null ? null : m_outerLogger.WarnFormat, s_logger.WarnFormat, format, args);
        }

        private void Log(LoggingLevel messageLoggingLevel, LogMethod outerLogMethod, LogMethod staticLogMethod, string format, params object[] args)
        {
            if (outerLogMethod != null)
            {
                // Only the format is prefixed and args are passed on unformatted. A WorkerThread 2
                // logger under a PortSearcher logger turns "x {0}" into "PortSearcher:
                // WorkerThread 2: x {0}" before the root formats it.
                outerLogMethod(string.Format("{0}: {1}", m_module, format), args);
                return;
            }

            if (m_loggingLevel >= messageLoggingLevel)
            {
                // The timestamp is UTC in H:mm:ss.fff form, such as 9:05:07.042, followed by the
                // root's module name.
                format = string.Format("{0:H:mm:ss.fff}: {1}: {2}", DateTime.UtcNow, m_module, format);
                var msg = String.Format(format, args);
                lock (m_logEntries)
                {
                    m_logEntries.Add(new LogEntry(messageLoggingLevel, msg));
                }
                // Passing the finished text as an argument keeps any braces in it from being
                // parsed again as placeholders.
                staticLogMethod("{0}", msg);
            }
        }
    }
}
