/*
 * Holds the connector's notifiers for groups-enumeration and site-name error events and flushes
 * them together. The notifiers are created once at type initialization, with entry limits and an
 * interval read from settings. NotifyHealth then calls Notify on each of them in turn.
 */
using log4net;
using System;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class HealthNotifier
    {
        private static readonly ILog s_logger = LogManager.GetLogger("HealthNotifier");

        /// <summary>
        /// Max entries default to 1 when the setting is absent.
        /// </summary>
        public static readonly ConnectorEventNotifier s_groupsEnumerationErrorEventNotifier = new ConnectorEventNotifier("GroupsEnumerationErrorEvent",
            Settings.GetInt("AD.GroupsEnumerationErrorEventNotifierMaxEventEntries", 1),
            Settings.GroupsEnumerationErrorEventNotifierInterval);
        public static readonly ConnectorEventNotifier s_siteNameErrorEventNotifier = new ConnectorEventNotifier("SiteNameErrorEvent",
            Settings.GetInt("AD.SiteNameErrorEventNotifierMaxEventEntries", 1),
            Settings.GroupsEnumerationErrorEventNotifierInterval);
        /// <summary>
        /// Must stay below the two fields it lists, because static initializers run in text order;
        /// placed earlier, it would capture nulls.
        /// </summary>
        private static readonly ConnectorEventNotifier[] s_connectorEventNotifiers = new ConnectorEventNotifier[]
        {
            s_groupsEnumerationErrorEventNotifier,
            s_siteNameErrorEventNotifier
        };

        public static void NotifyHealth()
        {
            foreach (var notifier in s_connectorEventNotifiers)
            {
                // Each notifier is guarded on its own, so a failure is logged and the remaining
                // notifiers still run.
                try
                {
                    notifier.Notify();
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Unexpected exception encountered and swallowed in NotifyHealth: {0}", e);
                }
            }
        }
    }
}
