using System;
using System.Diagnostics;
using System.Reflection;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Product tracing. Messages at or below the switch level ("DirectControl" in the
    /// application's configuration file, Off by default) go to the product log file through a
    /// CimsTraceListener; unexpected errors also go to the "_error" log file.
    /// </summary>
    public static class Trace
    {
        private static readonly TraceSwitch m_switch = new TraceSwitch("DirectControl", "DirectControl trace level");
        private static readonly object m_lock = new object();
        private static CimsTraceListener m_listener;

        /// <summary>
        /// Current trace level.
        /// </summary>
        public static TraceLevel TraceLevel
        {
            get { return m_switch.Level; }
            set { m_switch.Level = value; }
        }

        /// <summary>
        /// Folder the log files are written to.
        /// </summary>
        public static string LogFolderPath
        {
            get { return Paths.LogFolderPath; }
        }

        public static void Error(string format, params object[] args)
        {
            Write(TraceLevel.Error, TraceEventType.Error, format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write(TraceLevel.Warning, TraceEventType.Warning, format, args);
        }

        public static void Information(string format, params object[] args)
        {
            Write(TraceLevel.Info, TraceEventType.Information, format, args);
        }

        public static void Verbose(string format, params object[] args)
        {
            Write(TraceLevel.Verbose, TraceEventType.Verbose, format, args);
        }

        /// <summary>
        /// Logs the exception at error level and into the separate "_error" log file.
        /// </summary>
        public static void UnexpectedError(Exception e)
        {
            Error("Unexpected error: {0}", e);
            lock (m_lock)
            {
                CimsTraceListener errorListener = new CimsTraceListener(Version, true);
                try
                {
                    errorListener.TraceEvent(null, null, TraceEventType.Critical, 0, e.ToString());
                }
                finally
                {
                    errorListener.Close();
                }
            }
        }

        private static Version Version
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(Trace).Assembly;
                return assembly.GetName().Version;
            }
        }

        /// <summary>
        /// Formats the message with the arguments; an exception given as the last argument is
        /// appended in full.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            string message = format ?? String.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = String.Format(message, args);
                }
                catch (FormatException)
                {
                }
                Exception e = args[args.Length - 1] as Exception;
                if (e != null)
                {
                    message += Environment.NewLine + e.ToString();
                }
            }
            return message;
        }

        private static void Write(TraceLevel level, TraceEventType eventType, string format, object[] args)
        {
            if (m_switch.Level < level)
            {
                return;
            }
            string message = Format(format, args);
            lock (m_lock)
            {
                if (m_listener == null)
                {
                    m_listener = new CimsTraceListener(Version);
                }
                m_listener.TraceEvent(null, null, eventType, 0, message);
            }
        }
    }
}
