/*
 * Service manager named "RDPService" that publishes the two RDP RPC interface names and adds debug
 * logging around the base class's start and stop.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using System.Collections.Generic;

using log4net;

namespace Zalmevik.Server
{
    /// <summary>
    /// RDP service manager is failry standard ServiceManagerBase derived class. It does nothing more
    /// than spinning up RdpServices.
    /// </summary>
    public class RDPServiceManager : ServiceManagerBase
    {
        public const string RDPSERVICE_INTERFACE_NAME = @"Zalmevik.Server.Interface.IRdpCloudToProxy";
        public const string RDPSERVICE_REMOTEAPP_INTERFACE_NAME = @"Zalmevik.Server.Interface.IRdpRemoteAppCloudToProxy";
        private static ILog m_logger = LogManager.GetLogger("Zalmevik.Server.RDP");
        /// <summary>
        /// Builds a new manager on each call; no instance is cached.
        /// </summary>
        public static RDPServiceManager Instance()
        {
            return new RDPServiceManager();
        }

        public override string Name
        {
            get { return "RDPService"; }
        }

        public override System.Collections.Generic.ICollection<string> RpcInterfaces
        {
            // A new list with both interface names is built on every read.
            get { return new List<string> { RDPSERVICE_INTERFACE_NAME, RDPSERVICE_REMOTEAPP_INTERFACE_NAME}; }
        }

        public override void Start()
        {
            base.Start();            
            m_logger.Debug("RDPServiceManager Started");
        }

        public override void Stop()
        {
            base.Stop();
            m_logger.Debug("RDPServiceManager Stopped");
        }
    }
}
