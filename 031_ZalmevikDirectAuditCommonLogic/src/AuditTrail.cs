using System;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// The audit-trail events DirectAudit itself records (through the audit trail library, which
    /// sends them to the agent and the event log).
    /// </summary>
    public static class AuditTrail
    {
        private const string PRODUCT = "Zalmevik Suite";
        private const string CATEGORY_AGENT = "DirectAudit - Agent";

        private enum AgentEventId
        {
            StartAgentServiceSucceeded = 1,
            StartAgentServiceFailed = 2,
            StopAgentServiceSucceeded = 3,
            StopAgentServiceFailed = 4,
        }

        public static void NotifyStartAgentServiceSucceeded(string installationName, string machineName)
        {
            Notify(AgentEventId.StartAgentServiceSucceeded, installationName, machineName);
        }

        public static void NotifyStartAgentServiceFailed(string installationName, string machineName, string error)
        {
            Notify(AgentEventId.StartAgentServiceFailed, installationName, machineName, error);
        }

        public static void NotifyStopAgentServiceSucceeded(string installationName, string machineName)
        {
            Notify(AgentEventId.StopAgentServiceSucceeded, installationName, machineName);
        }

        public static void NotifyStopAgentServiceFailed(string installationName, string machineName, string error)
        {
            Notify(AgentEventId.StopAgentServiceFailed, installationName, machineName, error);
        }

        /// <summary>
        /// A failure to record is logged; the caller's work goes on.
        /// </summary>
        private static void Notify(AgentEventId eventId, params object[] parameters)
        {
            try
            {
                AuditTrailEventsLibrary.CreateEvent(PRODUCT, CATEGORY_AGENT, (int)eventId, parameters);
            }
            catch (Exception e)
            {
                Log.Warning("Unable to record audit-trail event {0}: {1}", eventId, e.Message);
            }
        }
    }
}
