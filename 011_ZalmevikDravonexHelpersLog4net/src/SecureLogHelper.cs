using log4net;
using log4net.Core;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    /// <summary>
    /// Messages that carry secrets (one-time URLs, tokens): written at Debug only when the
    /// "Log.SecureData" setting is on.
    /// </summary>
    public static class SecureLogHelper
    {
        public static void SecureDebugFormat(this ILog logger, string format, params object[] args)
        {
            if (logger.IsDebugEnabled && CoreSettingsManager.GetSetting("Log.SecureData", false))
            {
                logger.DebugFormat(format, args);
            }
        }
    }
}
