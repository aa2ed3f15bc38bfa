using System.ServiceProcess;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// The agent's Windows service (AgentSettings.ServiceName, installed by ProjectInstaller):
    /// runs Wdad from start to stop and hands it the logon session changes.
    /// </summary>
    public class WdadService : ServiceBase
    {
        private Wdad m_wdad;

        public WdadService()
        {
            ServiceName = AgentSettings.ServiceName;
            CanHandleSessionChangeEvent = true;
        }

        protected override void OnStart(string[] args)
        {
            m_wdad = new Wdad();
            m_wdad.Start();
        }

        protected override void OnStop()
        {
            m_wdad.Stop();
            m_wdad.Dispose();
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            m_wdad.TSSessionHandler(changeDescription);
        }
    }
}
