using System;
using System.Threading.Tasks;
using log4net;

using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Dravonex.Rpc;

using Zalmevik.Cloud.Core.ProxyLib;

using Zalmevik.Server.Common;
using Zalmevik.Server.RDP;
using Zalmevik.Server.SSH;

namespace Zalmevik.Server
{
    /// <summary>
    /// This is the service class that the service framework will instantiate to obtain/publish interfaces, get events,
    /// etc.  The constructor will be called by the framework and when complete we will receive notification of that
    /// completion if we implemented the IStartCompletion interface. The Start method will then be invoked at the appropriate
    /// time.
    /// </summary>
    public class ServerProxy : ICfw2Service
    {

        #region members

        static ILog m_logger = LogManager.GetLogger("ServerProxy");

        static string IISManagement = "IISManagement";

        bool m_hasStarted = false;

        #endregion

        #region construction

		static ServerProxy()
        {
            // CoInitializeSecurity succeeds only once per process and must run before any COM
            // activation. A static constructor gives that single early call. The HRESULT is only
            // logged and never acted on.
            if (Settings.GetBool(IISManagement, true))
            {
                // must be called before any COM objects are activated (any calls to InProcMgmt.ExecuteQuery)
                int hr = Unmanaged.CoInitializeSecurity(
                    IntPtr.Zero,
                    -1,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    Unmanaged.RpcAuthnLevel.Default,
                    Unmanaged.RpcImpLevel.Impersonate,
                    IntPtr.Zero,
                    Unmanaged.EoAuthnCap.DynamicCloaking,
                    IntPtr.Zero);

                m_logger.DebugFormat("CoInitializeSecurity returns {0:X}", hr);
            }
        }

        public ServerProxy()
        {
            // store this instance as the service host for the service manager
            ServiceManager.Instance().Add(this);
        }

        #endregion

        #region DebugSettings

        public static bool NotYet
        {
            get
            {
                return false;
            }
        }

        public static bool DebugBuild
        {

            get
            {
                return false;
            }
        }

        #endregion

        #region interface ICfw2Service

        /// <summary>
        /// A repeated Start is ignored. If the service manager is disabled, nothing starts and
        /// m_hasStarted stays false, so a later Start can try again.
        /// </summary>
        public void Start(string[] args)
        {
            if (m_hasStarted) {
                m_logger.Debug("ServerProxy Start skipped. Service already started");
                return;
            }

            if (ServiceManager.Instance().IsEnabled)
            {
                m_logger.Debug("ServerProxy Start.");
                m_hasStarted = true;

                AuditorManager.Start();
            }
        }

        void InternalStop()
        {
            m_hasStarted = false;
            m_logger.Debug("ServerProxy Stop");

            // run the RPC thread first in order to let RPC terminate quickly
            var rdp_task = ProxyOperationContext.StartTask(() =>
            {
                m_logger.DebugFormat("Stop RDP sessions");
                RdpRpcService.Shutdown();
                Server.Audit.DARdpAuditSession.Stop();
                m_logger.DebugFormat("Stop RDP server");
                RdpJumper.StopConnections();
                RdpJumper.StopListener();
                m_logger.DebugFormat("RDP stopped");
            }, System.Threading.CancellationToken.None);

            var ssh_task = ProxyOperationContext.StartTask(() =>
            {
                m_logger.DebugFormat("Stop SSH sessions");
                SshRpcService.Shutdown();
                Server.Audit.DASshAuditSession.Stop();
                // A test switch. When it is false, the SSH task blocks forever to exercise the
                // shutdown timeout path.
                if (Settings.GetBool("Debug.PAS.SSH.Server.Shutdown.Stop", true))
                {
                    m_logger.DebugFormat("Stop SSH server");
                    SshJumper.Stop();
                }
                else
                {
                    m_logger.Debug("Not closing SSH server for testing, sleep for a very long time instead to simulate the SshServer cannot be terminated");
                    System.Threading.Thread.Sleep(-1);
                }
                m_logger.DebugFormat("Ssh stopped");
            }, System.Threading.CancellationToken.None);

            // PAS.ProxyPlug.Service.Shutdown.Timeout
            TimeSpan timeout = CommonHelper.ParseTime(Settings.GetString("PAS.ProxyPlug.Service.Shutdown.Timeout", ""), TimeSpan.FromSeconds(40));
            /// Make sure all task finished or time out. 
            if (Task.WaitAll(new Task[] { rdp_task, ssh_task }, timeout))
            {
                m_logger.Debug(string.Format("Server services stopped timely in {0}", timeout));
            }
            else
            {
                m_logger.Debug(string.Format("Server services does not stopped timely within {0}. Stop waiting.", timeout));
            }

            m_logger.DebugFormat("Stop AuditorManager");
            AuditorManager.Stop();
        }
        
        public void Stop()
        {
            // Runs on a task so the wait below can cap shutdown time. The default is 1 minute,
            // which should exceed the 40-second inner service timeout plus any test sleep.
            Task task = ProxyOperationContext.StartTask(() => {
                
                InternalStop();

                TimeSpan sleepTime = CommonHelper.ParseTime(Settings.GetString("Debug.PAS.Shutdown.Sleep", ""), TimeSpan.Zero);
                if (sleepTime > TimeSpan.Zero)
                {
                    m_logger.Debug("Sleeping before proxyplug stop for testing");
                    System.Threading.Thread.Sleep(sleepTime);
                    m_logger.Debug("Finished sleeping");
                }

            }, System.Threading.CancellationToken.None);

            // PAS.ProxyPlug.Shutdown.Timeout
            TimeSpan timeout = CommonHelper.ParseTime(Settings.GetString("PAS.ProxyPlug.Shutdown.Timeout", ""), TimeSpan.FromMinutes(1));
            /// Make sure the proxyplug service stop in a time frame so the OS will not wait for a very long time. 
            if (task.Wait(timeout))
            {
                m_logger.Debug(string.Format("ServerProxy stopped timely in {0}", timeout));
            }
            else
            {
                m_logger.Debug(string.Format("ServerProxy does not stopped timely within {0}. Stop waiting.", timeout));
            }
        }

        public void Continue()
        {
        }

        public void Pause()
        {
        }

        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            return true;
        }

        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        public void Shutdown()
        {
        }

        public void WebEvent(WebEvent eventType, Object sender, EventArgs args)
        {
        }

        #endregion
    }
}
