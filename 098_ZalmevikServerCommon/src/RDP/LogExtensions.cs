using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using FreeRDP;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;

namespace Zalmevik.Server.Common.RDP
{
    /// <summary>
    /// Maps FreeRDP log levels onto the gateway's loggers. Trace goes to verbose debug.
    /// </summary>
    public static class LogExtensions
    {
        public static void Log(this SessionLogger logger, LogLevel level, string format, params object[] args)
        {
            switch(level)
            {
                case LogLevel.@trace:
                    logger.VerboseDebugFormat(format, args);
                    break;
                case LogLevel.@debug:
                    logger.DebugFormat(format, args);
                    break;
                case LogLevel.@info:
                    logger.InfoFormat(format, args);
                    break;
                case LogLevel.@warn:
                    logger.WarnFormat(format, args);
                    break;
                case LogLevel.@error:
                    logger.ErrorFormat(format, args);
                    break;
                // Fatal and any unrecognised level are both logged as errors, so nothing is
                // dropped.
                case LogLevel.@fatal:
                default:
                    logger.ErrorFormat(format, args);
                    break;
            }
        }

        /// <summary>
        /// This overload repeats the same mapping for a plain log4net ILog, so keep the two
        /// switches in step.
        /// </summary>
        public static void Log(this ILog logger, LogLevel level, string format, params object[] args)
        {
            switch (level)
            {
                case LogLevel.@trace:
                    logger.VerboseDebugFormat(format, args);
                    break;
                case LogLevel.@debug:
                    logger.DebugFormat(format, args);
                    break;
                case LogLevel.@info:
                    logger.InfoFormat(format, args);
                    break;
                case LogLevel.@warn:
                    logger.WarnFormat(format, args);
                    break;
                case LogLevel.@error:
                    logger.ErrorFormat(format, args);
                    break;
                // Fatal and unknown levels are written as errors here too.
                case LogLevel.@fatal:
                default:
                    logger.ErrorFormat(format, args);
                    break;
            }
        }
    }
}
