using System.Security.Principal;
using System.ServiceProcess;
using Zalmevik.Garratia;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Class to control service status.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Create a new service object.
        /// </summary>
        /// <param name="serviceName">The service name</param>
        public Service(string serviceName)
        {
            ServiceName = serviceName;
        }

        /// <summary>
        /// Get the service name
        /// </summary>
        public string ServiceName { get; private set; }

        /// <summary>
        /// Check whether the service exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                using (ServiceController service = ServiceController.GetServices().FirstOrDefault(c => c.ServiceName == ServiceName))
                {
                    // The service counts as existing only when its service name matches exactly
                    // and case-sensitively.
                    return  service != null;
                }
            }
        }

        /// <summary>
        /// Check if the service is stopped.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                using (ServiceController service = ServiceController.GetServices().FirstOrDefault(c => c.ServiceName == ServiceName))
                {
                    // If the service is not found, the lookup gives null and reading Status then
                    // throws a NullReferenceException.
                    return service.Status == ServiceControllerStatus.Stopped;
                }
            }
        }

        /// <summary>
        /// Start the service.
        /// </summary>
        /// <param name="cancellationToken">Permision to start the service.</param>
        public void Start(ICancellationToken cancellationToken)
        {
            Log.Verbose("Begin starting service '{0}'.", ServiceName);
            Run(cancellationToken, new Argument { NeedStop = false, NeedStart = true });
            Log.Verbose("Starting service '{0}' completed.", ServiceName);
        }

        /// <summary>
        /// Stop the service.
        /// </summary>
        /// <param name="cancellationToken">Permision to stop the service.</param>
        public void Stop(ICancellationToken cancellationToken)
        {
            Log.Verbose("Begin stopping service '{0}'.", ServiceName);
            Run(cancellationToken, new Argument { NeedStop = true, NeedStart = false });
            Log.Verbose("Stopping service '{0}' completed.", ServiceName);
        }

        /// <summary>
        /// Restart the service (first stop then start).
        /// </summary>
        /// <param name="cancellationToken">Permision to restart the service.</param>
        public void Restart(ICancellationToken cancellationToken)
        {
            Log.Verbose("Begin restarting service '{0}'.", ServiceName);
            Run(cancellationToken, new Argument { NeedStop = true, NeedStart = true });
            Log.Verbose("Restarting service '{0}' completed.", ServiceName);
        }

        class Argument
        {
            public bool NeedStop { get; set; }
            public bool NeedStart { get; set; }
        }

        private void Run(ICancellationToken cancellationToken, Argument args)
        {
            // Cancellation is checked before any lookup. WaitForStatus also checks it before each
            // wait.
            cancellationToken.ThrowIfCancellationRequested();
            using (ServiceController service = ServiceController.GetServices().FirstOrDefault(c => c.ServiceName == ServiceName))
            {
                if (service != null)
                {
                    // Check current status and do action.
                    var status = WaitForStatus(cancellationToken,
                        service,
                        ServiceControllerStatus.Stopped,
                        ServiceControllerStatus.Running);

                    if (status == ServiceControllerStatus.Running)
                    {
                        // For a restart, a running service is stopped here and the code then falls
                        // through to the start step below.
                        if (args.NeedStop)
                        {
                            Log.Verbose("Service is running, stopping service...");
                            service.Stop();
                            WaitForStatus(cancellationToken, service, ServiceControllerStatus.Stopped);
                            Log.Verbose("Service '{0}' is now stopped.", ServiceName);
                        }
                        else if (args.NeedStart)
                        {
                            Log.Verbose("Service '{0}' is already running.", ServiceName);
                            // A start request on a service that is already running does nothing.
                            return;
                        }
                    }

                    // When the service is settled as Stopped, a stop request does nothing and a
                    // start or restart request goes ahead.
                    if (args.NeedStart)
                    {
                        Log.Verbose("Service stopped. Now starting service...");
                        service.Start();
                        WaitForStatus(cancellationToken, service, ServiceControllerStatus.Running);
                        Log.Verbose("Service '{0}' is now running.", ServiceName);
                    }
                }
                else
                {
                    Log.Error("Service '{0}' is not found.", ServiceName);
                }
            }
        }

        // First is to Wait for either Running or Stopped. Then actutall Stop or Start based if their state.
        // On the case of actually Start/Stopping service, we need to wait. Have not implementated WaitFor(System.ServiceProcess.ServiceControllerStatus[], TimeSpan) 
        // This is a close one to choose.
        private static ServiceControllerStatus WaitForStatus(ICancellationToken cancellationToken, ServiceController controller, params ServiceControllerStatus[] statuses)
        {
            // Each status gets 0.5 seconds in turn, and the loop keeps going until one is reached
            // or cancellation throws. There is no overall timeout.
            var timeout = System.TimeSpan.FromMilliseconds(500);
            while (true)
            {
                foreach (var status in statuses)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        controller.WaitForStatus(status, timeout);
                        return status;
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        // Ignore timeout, try another one.
                        continue;
                    }
                }
            }
        }
    }
}
