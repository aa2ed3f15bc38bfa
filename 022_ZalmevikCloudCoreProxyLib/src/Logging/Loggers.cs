/*
 * Log4net appenders that add the proxy's id and GUID to each logging event before it is written.
 * The file, rolling-file, debug-output and console appenders add them in Append only when
 * RenderProperties is set, then pass the event to their base. The two async appenders add them
 * through their base's InsertCustomProperties hook instead. All six use one static helper.
 */
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net.Util;

namespace Zalmevik.Cloud.Core.ProxyLib.Logging
{
    internal static class ConnectorLoggingCommon
    {
        /// <summary>
        /// Property keys for the id and GUID on the event, so layouts can refer to them by these
        /// names.
        /// </summary>
        public const string ConnectorIdKey = "zalmevik:proxyId";
        public const string ConnectorUuidKey = "zalmevik:proxyUuid";

        internal static void InsertCustomProperties(log4net.Core.LoggingEvent loggingEvent)
        {
            var props = (ReadOnlyPropertiesDictionary)loggingEvent.Properties;
            // Both values are read from Settings on every call, so each event carries the values
            // that are current when it is appended.
            props[ConnectorIdKey] = Settings.ProxyId;
            props[ConnectorUuidKey] = Settings.ProxyGuid;
        }
    }

    public class ConnectorRollingFileLogger : RollingFileAppenderOverride
    {
        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            if (RenderProperties)
            {
                // Properties must be inserted before base.Append so that the written output can
                // include them.
                ConnectorLoggingCommon.InsertCustomProperties(loggingEvent);
            }
            base.Append(loggingEvent);
        }
    }

    public class ConnectorFileLogger : FileAppenderOverride
    {
        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            if (RenderProperties)
            {
                ConnectorLoggingCommon.InsertCustomProperties(loggingEvent);
            }
            base.Append(loggingEvent);
        }
    }

    public class ConnectorOutputDebugStringLogger : OutputDebugStringAppenderOverride
    {
        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            if (RenderProperties)
            {
                ConnectorLoggingCommon.InsertCustomProperties(loggingEvent);
            }
            base.Append(loggingEvent);
        }
    }

    public class ConnectorConsoleLogger : ConsoleAppenderOverride
    {
        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            if (RenderProperties)
            {
                ConnectorLoggingCommon.InsertCustomProperties(loggingEvent);
            }
            base.Append(loggingEvent);
        }
    }

    public class ConnectorAsyncConsoleLogger : AsyncConsoleAppender
    {
        protected override void InsertCustomProperties(log4net.Core.LoggingEvent loggingEvent)
        {
            // There is no RenderProperties check here: the helper runs whenever the base class
            // calls this hook.
            ConnectorLoggingCommon.InsertCustomProperties(loggingEvent);
        }
    }

    public class ConnectorAsyncDispatchingLogger : AsyncDispatchingAppender
    {
        protected override void InsertCustomProperties(log4net.Core.LoggingEvent loggingEvent)
        {
            ConnectorLoggingCommon.InsertCustomProperties(loggingEvent);
        }
    }
}
