/*
 * Routes trace events into log4net through a logger named after the class and method that raised
 * them. LogMessage picks that logger, sets Log.LoggingLevel from it through GetLoggingLevel, and
 * then writes the message at the log4net level that matches the event type.
 */
using Zalmevik.Garratia;
using log4net;
using System.Reflection;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class Log4NetTraceListener
    {
        public static void LogMessage (TracingEventType tracingEventType, object globalOperationId, object operationId, MethodBase method, string format, params object[] args)
        {
            // Missing method information still yields a logger name, such as "<Unknown
            // class>.<Unknown method>".
            string className = (method == null || method.DeclaringType == null ? "<Unknown class>" : method.DeclaringType.Name);
            string methodName = (method == null ? "<Unknown method>" : method.Name);

            ILog log = LogManager.GetLogger(className + "." + methodName);

            // Set on every call from this method's logger, so the level left in place is that of
            // the last caller.
            Log.LoggingLevel = GetLoggingLevel(log);

            switch (tracingEventType)
            {
                case TracingEventType.Critical:
                    if (log.IsFatalEnabled)
                    {
                        // The message is formatted only when the level is enabled, and it is
                        // passed as the argument to a constant "{0}" so braces inside it are not
                        // parsed a second time.
                        log.FatalFormat("{0}", SafeFormat.Format(format, args));
                    }
                    break;

                case TracingEventType.Error:
                    if (log.IsErrorEnabled)
                    {
                        log.ErrorFormat("{0}", SafeFormat.Format(format, args));
                    }
                    break;

                case TracingEventType.Warning:
                    if (log.IsWarnEnabled)
                    {
                        log.WarnFormat("{0}", SafeFormat.Format(format, args));
                    }
                    break;

                case TracingEventType.Information:
                    if (log.IsInfoEnabled)
                    {
                        log.InfoFormat("{0}", SafeFormat.Format(format, args));
                    }
                    break;

                case TracingEventType.Verbose:
                case TracingEventType.Trace:
                // Verbose, Trace and any unlisted event type all go to Debug.
                default:
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("{0}", SafeFormat.Format(format, args));
                    }
                    break;
            }
        }

        public static LoggingLevel GetLoggingLevel(ILog logger)
        {
            // Checks run from most to least verbose, so the first enabled level wins: a logger set
            // to WARN fails the Debug and Info checks and returns Warning.
            if (logger.IsDebugEnabled)
                return LoggingLevel.Verbose;

            if (logger.IsInfoEnabled)
                return LoggingLevel.Information;

            if (logger.IsWarnEnabled)
                return LoggingLevel.Warning;

            if (logger.IsErrorEnabled)
                return LoggingLevel.Error;

            if (logger.IsFatalEnabled)
                return LoggingLevel.Critical;

            // Reached only when log4net has every level disabled for this logger.
            return LoggingLevel.Off;
        }
    }
}
