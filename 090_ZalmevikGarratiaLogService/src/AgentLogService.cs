/*
 * Runs the logging service under agent-specific names: the base constructor takes the service name
 * from these overrides, and its OnStart passes the registry key and event source to the Logger.
 */
using Zalmevik.Garratia.LogService;

namespace Zalmevik.Garratia.LogService
{
    class AgentLogService : LogService
    {
        public AgentLogService()
        {
        }

        protected override string LogServiceName
        {
            get { return "Zalmevik Agent Logger"; }
        }
        protected override string LogRegistry
        {
            get { return "Zalmevik Agent Logger"; }
        }

        protected override string EventSource
        {
            get
            {
                return "Zalmevik Agent Logger";
            }
        }
    }
}
