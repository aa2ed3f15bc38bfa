using System;
using System.Diagnostics;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Hands out the process' <see cref="ILogger"/>s. A logging library registers its factory
    /// (e.g. Log4NetLogger.RegisterAsCoreLogger); until then messages go to System.Diagnostics.Trace.
    /// </summary>
    public static class CoreLogger
    {
        private static Func<string, ILogger> s_factory = name => new TraceLogger(name);

        public static void RegisterLoggerFactory(Func<string, ILogger> factory)
        {
            s_factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public static ILogger GetLogger(string name)
        {
            return s_factory(name);
        }

        private class TraceLogger : ILogger
        {
            private readonly string m_name;

            public TraceLogger(string name)
            {
                m_name = name;
            }

            private void Write(string level, string log, object[] args)
            {
                Trace.WriteLine(string.Format("{0} [{1}] {2}", level, m_name, args == null || args.Length == 0 ? log : string.Format(log, args)));
            }

            public void DebugFormat(string log, params object[] args) { Write("DEBUG", log, args); }

            public void WarnFormat(string log, params object[] args) { Write("WARN", log, args); }

            public void ErrorFormat(string log, params object[] args) { Write("ERROR", log, args); }

            public void UberVerboseFormat(string log, params object[] args) { }
        }
    }
}
