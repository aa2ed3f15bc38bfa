using System;
using log4net;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    /// <summary>
    /// The core <see cref="ILogger"/> written to log4net.
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        private readonly ILog m_logger;

        public Log4NetLogger(ILog logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Makes every CoreLogger.GetLogger hand out log4net loggers.
        /// </summary>
        public static void RegisterAsCoreLogger()
        {
            CoreLogger.RegisterLoggerFactory(name => new Log4NetLogger(LogManager.GetLogger(name)));
        }

        public void DebugFormat(string log, params object[] args)
        {
            m_logger.DebugFormat(log, args);
        }

        public void WarnFormat(string log, params object[] args)
        {
            m_logger.WarnFormat(log, args);
        }

        public void ErrorFormat(string log, params object[] args)
        {
            m_logger.ErrorFormat(log, args);
        }

        public void UberVerboseFormat(string log, params object[] args)
        {
            m_logger.VerboseDebugFormat(log, args);
        }
    }
}
