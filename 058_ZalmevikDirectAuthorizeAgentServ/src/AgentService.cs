using System.ServiceProcess;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The "DirectAuthorize Agent" service the service control manager runs: it hosts an
    /// AgentServer from start to stop and hands it the session change events.
    /// </summary>
    public class AgentService : ServiceBase
    {
        private AgentServer m_server;

        public AgentService()
        {
            ServiceName = "DirectAuthorize Agent";
            CanStop = true;
            CanShutdown = true;
            CanHandleSessionChangeEvent = true;
        }

        protected override void OnStart(string[] args)
        {
            m_server = new AgentServer();
            m_server.Start(args);
        }

        protected override void OnStop()
        {
            StopServer();
        }

        protected override void OnShutdown()
        {
            StopServer();
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (m_server != null)
            {
                m_server.SessionChange(changeDescription);
            }
        }

        private void StopServer()
        {
            if (m_server != null)
            {
                m_server.Stop();
                m_server.Dispose();
                m_server = null;
            }
        }
    }
}
