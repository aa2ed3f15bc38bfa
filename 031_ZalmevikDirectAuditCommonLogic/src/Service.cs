using System;
using System.ServiceProcess;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// State of a Windows service as the control panels show it. The upper-case and verb names
    /// are the same states under the names other panels use.
    /// </summary>
    public enum ServiceStatus
    {
        NotInstalled = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        STOPPED = Stopped,
        Stop = Stopped,
        RUNNING = Running,
        Started = Running,
    }

    /// <summary>
    /// A Windows service by name (the agent, the collector, the logger): its status, and start and
    /// stop that wait for the service to get there.
    /// </summary>
    public class Service
    {
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(60);
        private readonly string m_name;

        public Service(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// A service status as the panels show it ("StartPending" as "Start pending").
        /// </summary>
        public static string GetStatus(ServiceStatus status)
        {
            return status.EnumToString();
        }

        public ServiceStatus Status
        {
            get
            {
                try
                {
                    using (ServiceController controller = new ServiceController(m_name))
                    {
                        return (ServiceStatus)(int)controller.Status;
                    }
                }
                catch (InvalidOperationException e)
                {
                    Log.Verbose("Service {0} is not installed: {1}", m_name, e.Message);
                    return ServiceStatus.NotInstalled;
                }
            }
        }

        public void Start()
        {
            using (ServiceController controller = new ServiceController(m_name))
            {
                Log.Verbose("Starting service {0}", m_name);
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, WaitTimeout);
            }
        }

        public void Stop()
        {
            using (ServiceController controller = new ServiceController(m_name))
            {
                Log.Verbose("Stopping service {0}", m_name);
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, WaitTimeout);
            }
        }

        /// <summary>
        /// Stops the service if it is installed and not stopped already (uninstall and
        /// reconfiguration call it whatever state the service is in); waits until it has stopped.
        /// A service that does not stop in time gives a ZalmevikException.
        /// </summary>
        public void CustomStop()
        {
            ServiceStatus status = Status;
            if (status == ServiceStatus.NotInstalled || status == ServiceStatus.Stopped)
            {
                Log.Verbose("Service {0} needs no stop ({1})", m_name, status);
                return;
            }
            try
            {
                Stop();
            }
            catch (System.ServiceProcess.TimeoutException e)
            {
                throw new ZalmevikException(SafeFormat.Format("Service {0} did not stop", m_name), e);
            }
        }
    }
}
