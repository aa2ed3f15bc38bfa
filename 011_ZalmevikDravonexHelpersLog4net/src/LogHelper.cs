using System;
using log4net;
using log4net.Core;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    /// <summary>
    /// log4net loggers and the Verbose* calls: a verbose message goes out at its own level only
    /// when the logger is enabled for log4net's VERBOSE level (below DEBUG).
    /// </summary>
    public static class LogHelper
    {
        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        public static bool IsVerboseEnabled(this ILog logger)
        {
            return logger.Logger.IsEnabledFor(Level.Verbose);
        }

        public static void VerboseDebug(this ILog logger, object message)
        {
            if (logger.IsVerboseEnabled())
            {
                logger.Logger.Log(typeof(LogHelper), Level.Debug, message, null);
            }
        }

        public static void VerboseDebugFormat(this ILog logger, string format, params object[] args)
        {
            VerboseLog(logger, Level.Debug, format, args);
        }

        public static void VerboseInfoFormat(this ILog logger, string format, params object[] args)
        {
            VerboseLog(logger, Level.Info, format, args);
        }

        public static void VerboseWarnFormat(this ILog logger, string format, params object[] args)
        {
            VerboseLog(logger, Level.Warn, format, args);
        }

        public static void VerboseErrorFormat(this ILog logger, string format, params object[] args)
        {
            VerboseLog(logger, Level.Error, format, args);
        }

        private static void VerboseLog(ILog logger, Level level, string format, object[] args)
        {
            if (logger.IsVerboseEnabled())
            {
                logger.Logger.Log(typeof(LogHelper), level, new ArgsFormat(format, args), null);
            }
        }
    }
}
