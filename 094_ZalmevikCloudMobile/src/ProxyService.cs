using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Garratia;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// The local connector service ("adproxy"): start, stop, register with the tenant, and wait
    /// until its local RPC answers. checkCancel runs between polls and throws to stop waiting.
    /// </summary>
    static class ProxyService
    {
        const string SERVICE_NAME = "adproxy";
        static readonly TimeSpan SERVICE_TIMEOUT = TimeSpan.FromMinutes(2);
        static readonly TimeSpan POLL_INTERVAL = TimeSpan.FromSeconds(1);

        public static void Start(Action checkCancel)
        {
            using (var controller = GetController())
            {
                if (controller.Status != ServiceControllerStatus.Running && controller.Status != ServiceControllerStatus.StartPending)
                {
                    controller.Start();
                }
                WaitForStatus(controller, ServiceControllerStatus.Running, checkCancel);
            }
        }

        public static void Stop(Action checkCancel)
        {
            using (var controller = GetController())
            {
                if (controller.Status == ServiceControllerStatus.Stopped)
                {
                    return;
                }
                if (controller.Status != ServiceControllerStatus.StopPending)
                {
                    controller.Stop();
                }
                WaitForStatus(controller, ServiceControllerStatus.Stopped, checkCancel);
            }
        }

        /// <summary>
        /// Registers this connector with the tenant at the registration URL (the one given for
        /// an on-premises service, else the cloud's); fill adds the account and forest.
        /// </summary>
        public static void Register(Action<RegistrationRequestv4> fill)
        {
            var url = string.IsNullOrEmpty(Settings.RegistrationUrl) ? Settings.CoreUrl : Settings.RegistrationUrl;
            if (string.IsNullOrEmpty(url))
            {
                throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_TEXT_NULL_CLOUD_URL));
            }

            var request = new RegistrationRequestv4();
            fill(request);
            var result = Registration.RegisterProxy(url, request);
            Log.Information("Registration at {0}: {1}", url, result);
            switch (result)
            {
                case RegistrationResultv4.ResultCode.Success:
                    return;
                case RegistrationResultv4.ResultCode.UnAuthorized:
                    throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_REGISTRATION_ACCESS_DENIED_ACCOUNT));
                case RegistrationResultv4.ResultCode.VersionMismatch:
                    throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_REGISTRATION_VERSION_MISMATCH));
                default:
                    throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_REGISTRATION_UNKNOWN_ERROR));
            }
        }

        /// <summary>
        /// True once the started service's local RPC answers a ping, false where it does not
        /// within the service timeout.
        /// </summary>
        public static bool WaitForLocalProxy(Action checkCancel)
        {
            var deadline = DateTime.UtcNow + SERVICE_TIMEOUT;
            while (DateTime.UtcNow < deadline)
            {
                checkCancel?.Invoke();
                try
                {
                    bool answered = false;
                    InternalProxyClient.ExecuteCall<IInternalProxy>(Settings.ProxyId, channel =>
                    {
                        answered = channel.Ping();
                        return null;
                    }, true);
                    if (answered)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose("Local connector not answering yet: {0}", ex.Message);
                }
                Thread.Sleep(POLL_INTERVAL);
            }
            return false;
        }

        static ServiceController GetController()
        {
            if (!ServiceController.GetServices().Any(s => s.ServiceName == SERVICE_NAME))
            {
                throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_SERVICE_NOT_INSTALLED));
            }
            return new ServiceController(SERVICE_NAME);
        }

        static void WaitForStatus(ServiceController controller, ServiceControllerStatus status, Action checkCancel)
        {
            var deadline = DateTime.UtcNow + SERVICE_TIMEOUT;
            controller.Refresh();
            while (controller.Status != status)
            {
                checkCancel?.Invoke();
                if (DateTime.UtcNow >= deadline)
                {
                    throw new System.ServiceProcess.TimeoutException(status.ToString());
                }
                Thread.Sleep(POLL_INTERVAL);
                controller.Refresh();
            }
        }
    }
}
