using System.ServiceProcess;
using System.Threading;

namespace Zalmevik.DirectAudit.Configuration
{
    /// <summary>
    /// The agent diagnostics service: started by the configuration tool's "diagnose agent"
    /// dialog, it runs one diagnostic (Program.RunDiag) as LocalSystem, writing the report to the
    /// dialog's pipe, and stops when the report is written.
    /// </summary>
    internal class DiagnosticsService : ServiceBase
    {
        private Thread m_thread;

        public DiagnosticsService()
        {
            ServiceName = Logic.Diagnose.DIAGNOSTICS_SERVICE_NAME;
            CanStop = true;
        }

        protected override void OnStart(string[] args)
        {
            m_thread = new Thread(() =>
            {
                Program.RunDiag(args);
                Stop();
            });
            m_thread.IsBackground = true;
            m_thread.Name = "Agent diagnostics";
            m_thread.Start();
        }

        protected override void OnStop()
        {
        }
    }
}
