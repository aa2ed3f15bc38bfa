/*
 * Adapts the Windows service controller's callbacks onto a Cfw2ServiceHost, which hands it to
 * ServiceBase.Run in its service start path. The constructor enables every control the host can
 * forward. Each override calls the matching host method before the base implementation, so plugins
 * see an event before ServiceBase does its own handling.
 */
using System.ServiceProcess;

namespace Zalmevik.Dravonex.ServiceModel.Hosting
{
    class BootstrapService : ServiceBase
    {
        private Cfw2ServiceHost Bootstrap;

        public BootstrapService(string serviceName, Cfw2ServiceHost bootstrapHost)
        {
            this.Bootstrap = bootstrapHost;
            this.ServiceName = serviceName;
            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.CanStop = true;
        }

        protected override void OnStart(string[] args)
        {
            Bootstrap.Start(args);
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            Bootstrap.Stop();
            base.OnStop();
        }

        protected override void OnPause()
        {
            Bootstrap.Pause();
            base.OnPause();
        }

        protected override void OnContinue()
        {
            Bootstrap.Continue();
            base.OnContinue();
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Bootstrap.SessionChange(changeDescription);
            base.OnSessionChange(changeDescription);
        }

        protected override void OnShutdown()
        {
            Bootstrap.Shutdown();
            base.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // The && short-circuits: when the host reports false because some service refused, the
            // base handler is skipped and false goes back to the service controller.
            return Bootstrap.PowerEvent(powerStatus) && base.OnPowerEvent(powerStatus);
        }
    }
}
