using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using Zalmevik.Dravonex.Helpers.Log4net;

using log4net;
using Cfw = Zalmevik.Garratia;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    /// <summary>
    /// Interface to this assembly's .net4 wrapper for cfw logging functionality
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Initializes logging
        /// </summary>
        public static void Initialize()
        {
            // The config is read from the assembly's folder, not the working directory, and
            // ConfigureAndWatch reloads it whenever the file changes.
            XmlConfigurator.ConfigureAndWatch(
                new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "log4netConnectorClient.config")));

            // Use the CFW logger, redirected to Log4Net
            Zalmevik.Garratia.Log.LoggingLevel = Zalmevik.Garratia.LoggingLevel.All; // user will set logging level in the .config
            // From here on every CFW trace goes through WriteToLog4Net, so log4net's levels decide
            // what is written.
            Zalmevik.Garratia.Log.RawTraceListeners += WriteToLog4Net;

            // Update Settings.ConnectionClientLogFolderPaths in the registry to make sure the latest values are there
            ILog log = LogManager.GetLogger("ProxyClient.Log");
            // Failure to read the appenders or write the registry only logs a warning; logging
            // itself stays configured.
            try
            {
                // Get the FileAppender paths
                var newPaths = new System.Collections.Generic.List<string>();
                // Only file appenders attached to the root logger are collected; those on named
                // loggers are not recorded.
                var newAppenders = ((Hierarchy) LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().ToList();
                foreach (var appender in newAppenders)
                {
                    if (appender != null)
                    {
                        newPaths.Add(appender.File);
                        log.DebugFormat("Initialize: Added appender file: {0}", appender.File);
                    }
                }

                // Merge the path with Settings.ConnectionClientLogFolderPaths in the registry
                Settings.ConnectorClientLogFolderPaths = MergeConnectorClientLogFolderPaths(newPaths);
                log.DebugFormat("Initialize: ConnectorClientLogFolderPaths={0}", string.Join("|", Settings.ConnectorClientLogFolderPaths));
            }
            catch (Exception ex)
            {
                // The ?? guard keeps string.Join from throwing when nothing has been stored yet.
                log.WarnFormat("Initialize: Unable to save ConnectorClientLogFolderPaths={0} to registry: {1}", string.Join("|", Settings.ConnectorClientLogFolderPaths ?? new string[0]), ex);
            }
        }

        /// <summary>
        /// Merge connectorClientLogFolderPaths. Remove duplications.
        /// </summary>
        /// <param name="newPaths"></param>
        /// <returns></returns>
        private static string[] MergeConnectorClientLogFolderPaths(System.Collections.Generic.List<string> newPaths)
        {
            // Case-insensitive, as Windows paths are: C:\Logs\a.log and c:\logs\A.log count once.
            // Paths already in the registry are kept, so the list only grows.
            var logPaths = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

            // Current values in the registry
            var oldPaths = Settings.ConnectorClientLogFolderPaths;
            // Null when the value or the key is absent.
            if (oldPaths != null)
            {
                foreach (var path in oldPaths)
                {
                    if (!logPaths.Contains(path)) { logPaths.Add(path); }
                }
            }

            // New values in the Log4Net config file
            if (newPaths != null)
            {
                foreach (var newPath in newPaths)
                {
                    if (!logPaths.Contains(newPath)) { logPaths.Add(newPath); }
                }
            }

            return logPaths.ToArray();
        }

        private static void WriteToLog4Net(Cfw.TracingEventType tracingEventType, object globalOperationId, object operationId, MethodBase method, string format, params object[] args)
        {
            // The logger is named Class.Method of the traced code, e.g. Ns.Foo.Bar, so the log4net
            // config can set levels per class or method; a null method gets placeholder names.
            string class_name = method == null || method.DeclaringType == null ? "<Unknown class>" : method.DeclaringType.FullName;
            string method_name = method == null ? "<Unknown method>" : method.Name;
            ILog logger = LogManager.GetLogger(string.Format("{0}.{1}", class_name, method_name));
            switch (tracingEventType)
            {
                // Critical (Garratia's highest) maps to log4net Fatal.
                case Cfw.TracingEventType.Critical:
                    logger.FatalFormat(format, args);
                    break;
                case Cfw.TracingEventType.Error:
                    logger.ErrorFormat(format, args);
                    break;
                case Cfw.TracingEventType.Warning:
                    logger.WarnFormat(format, args);
                    break;
                case Cfw.TracingEventType.Information:
                    logger.InfoFormat(format, args);
                    break;
                case Cfw.TracingEventType.Verbose:
                    logger.VerboseInfoFormat(format, args);
                    break;
                default: // for all tracing levels starting with VerboseDebug
                    // Unlisted types with value 32 or more go to VerboseDebug, lower ones to
                    // Debug.
                    if ((int) tracingEventType >= (1 << 5))
                    {
                        logger.VerboseDebugFormat(format, args);
                    }
                    else
                    {
                        logger.DebugFormat(format, args);
                    }
                    break;
            }
        }

        private static void TraceEvent(Cfw.TracingEventType tracingEventType, string format, params object[] args)
        {
            // Find calling method
            int frame = 1;
            // Frame 1 is TraceEvent's caller. Frames of Log, Cfw.Log and Cfw.Event are skipped so
            // the logger names the real caller: for Log.Error called from Foo.Bar, frame 1 is
            // Log.Error and frame 2, Foo.Bar, is used. If the stack runs out, method becomes null.
            MethodBase method = new StackFrame(frame).GetMethod();
            while (method != null && (method.DeclaringType == typeof(Log) || method.DeclaringType == typeof(Cfw.Log) || method.DeclaringType == typeof(Cfw.Event)))
            {
                // If it's a call from our Log class, or the CFW's Log class or Event class, we need to continue up to just before that
                frame += 1;
                method = new StackFrame(frame).GetMethod();
            }

            // No operation ids are available on this path.
            WriteToLog4Net(tracingEventType, null, null, method, format, args);
        }

        /// <summary>
        /// Tracing critical system-level error
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void Critical(string format, params object[] args)
        {
            TraceEvent(Cfw.TracingEventType.Critical, format, args);
        }

        /// <summary>
        /// Tracing general error
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void Error(string format, params object[] args)
        {
            TraceEvent(Cfw.TracingEventType.Error, format, args);
        }

        /// <summary>
        /// Tracing general warning
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void Warning(string format, params object[] args)
        {
            TraceEvent(Cfw.TracingEventType.Warning, format, args);
        }

        /// <summary>
        /// Tracing general information
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void Information(string format, params object[] args)
        {
            TraceEvent(Cfw.TracingEventType.Information, format, args);
        }

        /// <summary>
        /// Tracing verbose information
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void Verbose(string format, params object[] args)
        {
            TraceEvent(Cfw.TracingEventType.Verbose, format, args);
        }

        /// <summary>
        /// Tracing debug information
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void Trace(string format, params object[] args)
        {
            // Trace (VerboseDebug) has no case of its own and is handled by the default branch in
            // WriteToLog4Net.
            TraceEvent(Cfw.TracingEventType.Trace, format, args);
        }
    }
}
