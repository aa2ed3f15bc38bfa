/*
 * Collects connector events keyed by registration id and posts them in batches to the cloud core
 * service, at most once per interval. Register adds events under a shared lock and triggers an
 * immediate post only before the first successful notification; after that, posting happens only
 * when Notify is called. Failures are logged and swallowed, and pending events stay in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class ConnectorEventNotifier
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ConnectorEventNotifier");

        string m_name;
        int m_maxEventEntries;
        TimeSpan m_notifierInterval;

        object m_eventEntriesLock = new object();
        Dictionary<string, DataEntity> m_eventEntries = new Dictionary<string, DataEntity>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// MinValue means nothing has been posted yet. This lets the first Notify pass the interval
        /// check and makes Register notify right away.
        /// </summary>
        DateTime m_lastNotifiedTime = DateTime.MinValue;


        public ConnectorEventNotifier(string name, int maxEventEntries, TimeSpan notifierInterval)
        {
            m_name = name;
            m_maxEventEntries = maxEventEntries;
            m_notifierInterval = notifierInterval;
        }

        public void Notify()
        {
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) => NotifyHelper(channel));
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Unexpected exception encountered and swallowed when notifying {0}: {1}", m_name, e);
            }
        }

        private void NotifyHelper(ICoreService channel)
        {
            // Example: with a 5-minute interval and a post 2 minutes ago, the call returns without
            // touching the pending events.
            if (DateTime.UtcNow - m_lastNotifiedTime < m_notifierInterval)
            {
                s_logger.InfoFormat("Skip {0} notification. m_lastNotifiedTime={1}, m_notifierInterval={2}", m_name, m_lastNotifiedTime, m_notifierInterval);
                return;
            }

            lock (m_eventEntriesLock)
            {
                var eventEntries = m_eventEntries.Values.ToList();
                if (eventEntries.Count == 0)
                {
                    s_logger.InfoFormat("No {0} to be notified", m_name);
                    return;
                }

                channel.PostEvent(eventEntries);

                s_logger.InfoFormat("Notified {0} {1}(s)", eventEntries.Count, m_name);
                // Clearing and stamping the time happen only after PostEvent returns, so if it
                // throws, the events remain queued for the next attempt.
                m_eventEntries.Clear();
                m_lastNotifiedTime = DateTime.UtcNow;
            }
        }

        public void Register(ConnectorEvent connectorEvent)
        {
            lock (m_eventEntriesLock)
            {
                string id = connectorEvent.GetRegistrationId();

                // Once the limit is reached, new events are dropped, and an id that is already
                // pending (compared case-insensitively) keeps its first entry.
                if (m_eventEntries.Count < m_maxEventEntries 
                    && !m_eventEntries.ContainsKey(id))
                {
                    m_eventEntries[id] = connectorEvent.ToDataEntity();
                    if (m_lastNotifiedTime == DateTime.MinValue)
                    {
                        // Try to notify immediately as long as there are new events and
                        // no events were ever notified.
                        this.Notify();
                    }
                }
            }
        }
    }
}
