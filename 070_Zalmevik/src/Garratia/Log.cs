using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// The process-wide trace log. A message is written when its level's bits are all in
    /// LoggingLevel; each listener gets one formatted line through TraceEvent, and every
    /// RawTraceListeners handler gets the unformatted format and arguments.
    /// </summary>
    public static class Log
    {
        private static readonly TraceListenerCollection s_listeners = CreateListenerCollection();
        private static LoggingLevel s_loggingLevel = LoggingLevel.Error;
        private static readonly object s_lock = new object();
        private static readonly int s_processId = Process.GetCurrentProcess().Id;

        /// <summary>
        /// Handlers called with every enabled trace, before it is formatted.
        /// </summary>
        public static event RawTrace RawTraceListeners;

        private static TraceListenerCollection CreateListenerCollection()
        {
            // TraceListenerCollection has no public constructor; a private TraceSource gives one.
            TraceSource source = new TraceSource("Zalmevik.Garratia.Log");
            source.Listeners.Clear();
            return source.Listeners;
        }

        public static TraceListenerCollection Listeners
        {
            get { return s_listeners; }
        }

        public static LoggingLevel LoggingLevel
        {
            get { return s_loggingLevel; }
            set { s_loggingLevel = value; }
        }

        /// <summary>
        /// Resets the log to its first state: no listeners and the default level.
        /// </summary>
        public static void Initialize()
        {
            lock (s_lock)
            {
                s_listeners.Clear();
                s_loggingLevel = LoggingLevel.Error;
            }
        }

        public static void StartLogicalOperation(object operationId)
        {
            System.Diagnostics.Trace.CorrelationManager.StartLogicalOperation(operationId);
        }

        public static void StopLogicalOperation()
        {
            System.Diagnostics.Trace.CorrelationManager.StopLogicalOperation();
        }

        /// <summary>
        /// Turns a level name (Off, Critical, Error, Warning, Information, Verbose, Trace, All,
        /// any case) or a number into a LoggingLevel; anything else gives Error.
        /// </summary>
        public static LoggingLevel StringToLoggingLevel(string level)
        {
            if (level != null)
            {
                level = level.Trim();
                int number;
                if (int.TryParse(level, out number))
                {
                    return (LoggingLevel)number;
                }
                foreach (string name in Enum.GetNames(typeof(LoggingLevel)))
                {
                    if (string.Equals(name, level, StringComparison.OrdinalIgnoreCase))
                    {
                        return (LoggingLevel)Enum.Parse(typeof(LoggingLevel), name);
                    }
                }
            }
            return LoggingLevel.Error;
        }

        /// <summary>
        /// Lists the items, comma separated, for a trace line.
        /// </summary>
        public static string ArrayToString(IEnumerable items)
        {
            if (items == null)
            {
                return "(null)";
            }
            StringBuilder text = new StringBuilder();
            foreach (object item in items)
            {
                if (text.Length > 0)
                {
                    text.Append(", ");
                }
                text.Append(item);
            }
            return text.ToString();
        }

        public static void Critical(string format, params object[] args)
        {
            Write(TracingEventType.Critical, LoggingLevel.Critical, TraceEventType.Critical, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(TracingEventType.Error, LoggingLevel.Error, TraceEventType.Error, format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write(TracingEventType.Warning, LoggingLevel.Warning, TraceEventType.Warning, format, args);
        }

        public static void Information(string format, params object[] args)
        {
            Write(TracingEventType.Information, LoggingLevel.Information, TraceEventType.Information, format, args);
        }

        public static void Verbose(string format, params object[] args)
        {
            Write(TracingEventType.Verbose, LoggingLevel.Verbose, TraceEventType.Verbose, format, args);
        }

        public static void Trace(string format, params object[] args)
        {
            Write(TracingEventType.Trace, LoggingLevel.Trace, TraceEventType.Verbose, format, args);
        }

        private static void Write(TracingEventType type, LoggingLevel level, TraceEventType eventType, string format, object[] args)
        {
            if ((s_loggingLevel & level) != level)
            {
                return;
            }
            MethodBase method = new StackFrame(2, false).GetMethod();
            object operationId = System.Diagnostics.Trace.CorrelationManager.LogicalOperationStack.Count > 0
                ? System.Diagnostics.Trace.CorrelationManager.LogicalOperationStack.Peek() : null;
            object globalOperationId = System.Diagnostics.Trace.CorrelationManager.ActivityId;

            RawTrace raw = RawTraceListeners;
            if (raw != null)
            {
                raw(type, globalOperationId, operationId, method, format, args);
            }
            if (s_listeners.Count == 0)
            {
                return;
            }

            string message = (args == null || args.Length == 0) ? format : SafeFormat.Format(format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}:{2}] {3,-11} {4}{5}{6}",
                DateTime.Now, s_processId, Thread.CurrentThread.ManagedThreadId, type,
                method == null ? string.Empty : method.DeclaringType == null ? method.Name + ": " : method.DeclaringType.Name + "." + method.Name + ": ",
                operationId == null ? string.Empty : "(" + operationId + ") ",
                message);
            lock (s_lock)
            {
                foreach (TraceListener listener in s_listeners)
                {
                    try
                    {
                        listener.TraceEvent(null, listener.Name, eventType, (int)type, line);
                    }
                    catch (Exception)
                    {
                        // A broken listener must not break the program that traces.
                    }
                }
            }
        }
    }
}
