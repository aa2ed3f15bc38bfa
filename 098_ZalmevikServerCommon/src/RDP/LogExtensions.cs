/*
 * Provides two extension methods, one for SessionLogger and one for log4net's ILog, that log a
 * message at a LogLevel chosen at run time. Both route VerboseDebug, Debug, Info, Warning and
 * Error to the matching Format call, so a caller needs no switch of its own.
 */
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using FreeRDP;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;

namespace Zalmevik.Server.Common.RDP
{
    public static class LogExtensions
    {
        /// <summary>
        /// Passes format and args through unchanged, so formatting follows the chosen logger
        /// method's own rules. A level added to LogLevel without a case here falls to the default
        /// branch.
        /// </summary>
        public static void Log(this SessionLogger logger, LogLevel level, string format, params object[] args)
        {
            switch(level)
            {
                case LogLevel.VerboseDebug:
                    logger.VerboseDebugFormat(format, args);
                    break;
                case LogLevel.Debug:
                    logger.DebugFormat(format, args);
                    break;
                case LogLevel.Info:
                    logger.InfoFormat(format, args);
                    break;
                case LogLevel.Warning:
                    logger.WarnFormat(format, args);
                    break;
                case LogLevel.Error:
                    logger.ErrorFormat(format, args);
                    break;
                // Any unrecognised level is logged as an error, so nothing is dropped.
                default:
                    logger.ErrorFormat(format, args);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the SessionLogger overload case for case. Changing one mapping without the other
        /// makes the two logger types record the same level differently.
        /// </summary>
        public static void Log(this ILog logger, LogLevel level, string format, params object[] args)
        {
            switch (level)
            {
                case LogLevel.VerboseDebug:
                    logger.VerboseDebugFormat(format, args);
                    break;
                case LogLevel.Debug:
                    logger.DebugFormat(format, args);
                    break;
                case LogLevel.Info:
                    logger.InfoFormat(format, args);
                    break;
                case LogLevel.Warning:
                    logger.WarnFormat(format, args);
                    break;
                case LogLevel.Error:
                    logger.ErrorFormat(format, args);
                    break;
                // Unknown levels are written as errors here too.
                default:
                    logger.ErrorFormat(format, args);
                    break;
            }
        }
    }
}
