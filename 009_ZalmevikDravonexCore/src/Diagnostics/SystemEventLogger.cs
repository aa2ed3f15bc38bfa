using System;
using System.Diagnostics;

namespace Zalmevik.Dravonex.Core.Diagnostics
{
    /// <summary>
    /// Provide a simple facility to log message to system event log
    /// </summary>
    public class SystemEventLogger
    {
        /// <summary>
        /// Log information message, either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="infoMsg"></param>
        public static void LogInfo(string infoMsg)
        {
            LogMessage(infoMsg, EventLogEntryType.Information);
        }

        /// <summary>
        /// Log information message, either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void LogInfoFormat(string format, params object[] args)
        {
            LogMessageFormat(EventLogEntryType.Information, format, args);
        }

        /// <summary>
        /// Log warning message, either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="warnMsg"></param>
        public static void LogWarn(string warnMsg)
        {
            LogMessage(warnMsg, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Log warning message, either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void LogWarnFormat(string format, params object[] args)
        {
            LogMessageFormat(EventLogEntryType.Warning, format, args);
        }

        /// <summary>
        /// Log error message, either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="errorMsg"></param>
        public static void LogError(string errorMsg)
        {
            LogMessage(errorMsg, EventLogEntryType.Error);
        }

        /// <summary>
        /// Log error message, either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void LogErrorFormat(string format, params object[] args)
        {
            LogMessageFormat(EventLogEntryType.Error, format, args);
        }
        /// <summary>
        /// Guards the check-then-create sequence so that concurrent first calls do not both try to
        /// create the event source.
        /// </summary>
        static readonly object s_lock = new object();
        /// <summary>
        /// Caches success for the process lifetime; a failed attempt leaves it false, so the next
        /// call tries again.
        /// </summary>
        static bool s_eventSrcCreated = false;

        private static string EventLogSourceName
        {
            get
            {
                // Derived from the running executable, e.g. a process named "agent" logs under
                // source "Zalmevik-agent", so each host process gets its own source.
                return string.Format("Zalmevik-{0}", Process.GetCurrentProcess().ProcessName);
            }
        }

        /// <summary>
        /// Attempts to ensure sytem event log is up and running
        /// </summary>
        public static void EnsureSystemEventLogSourceExists()
        {
            try
            {
                lock (s_lock)
                {
                    if (s_eventSrcCreated)
                    {
                        return;
                    }
                    if (EventLog.SourceExists(EventLogSourceName))
                    {
                        s_eventSrcCreated = true;
                        return;
                    }
                    // Creating a source needs administrative rights on Windows; without them this
                    // throws and the catch below logs the error instead of propagating it.
                    EventLog.CreateEventSource(EventLogSourceName, EventLogName);
                    // The source must exist before this write, or the write would fail.
                    EventLog.WriteEntry(EventLogSourceName, "Event source created", EventLogEntryType.Information);
                    s_eventSrcCreated = true;
                }
            }
            catch (Exception e)
            {
                // Failures here are logged to the agent log only, so callers never see an
                // exception from source setup.
                CoreLogger.GetLogger("SystemEventLogger").ErrorFormat("Unhandled exception in creating event viewer source: {0}", e);
            }
        }

        /// <summary>
        /// Log message , either to system event viewer and/or to agentlog
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="eventType"></param>
        private static void LogMessage(string msg, EventLogEntryType eventType)
        {
            try
            {
                // Try to write to event viewer 
                try
                {
                    // If source setup or the write fails, the message still falls through to the
                    // agent log below.
                    EnsureSystemEventLogSourceExists();
                    EventLog.WriteEntry(EventLogSourceName, msg, eventType);
                }
                catch (Exception)
                {
                }
                // Also log to agentlog
                var logger = CoreLogger.GetLogger("SystemEventLogger");
                if (logger != null)
                {
                    switch (eventType)
                    {
                        case EventLogEntryType.Error:
                        case EventLogEntryType.FailureAudit:
                            // The message is passed as an argument, not as the format string, so
                            // literal braces in it are logged as they are.
                            logger.ErrorFormat("{0}", msg);
                            break;
                        case EventLogEntryType.Warning:
                            logger.WarnFormat("{0}", msg);
                            break;
                        // Information and SuccessAudit entries go to the agent log at debug level,
                        // not as errors.
                        default:
                            logger.DebugFormat("{0}", msg);
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void LogMessageFormat(EventLogEntryType eventType, string format, params object[] args)
        {
            try
            {
                // Try to write to event viewer 
                LogMessage(String.Format(format, args), eventType);
            }
            catch (Exception e)
            {
                try
                {
                    // Nested try keeps logging from ever throwing out of the public Log methods.
                    CoreLogger.GetLogger("SystemEventLogger").ErrorFormat("Unhandled exception in writing event to event viewer: {0}", e);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Default name for the EventLog 
        /// </summary>
        public static readonly string EventLogName = "Application";
    }
}
