using log4net;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ADProxy;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.TcpRelay;
using Zalmevik.Dravonex.TcpRelay.Common;
using Zalmevik.Dravonex.TcpRelay.Host;
// using Zalmevik.Dravonex.TcpRelay.Host.Interfaces; (a namespace no part holds; nothing from it is used)

namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// Base class for CloudPipeHost supporting different forms of pipe mechanism, such as DirectTcp, DeadLetter and tcprelay.
    /// </summary>
    public abstract class CloudPipeHostBase
    {
        protected ILog m_logger = LogManager.GetLogger("CloudPipeBase");

        protected CloudPipeData m_settings;

        /// <summary>
        /// The logger is re-created here, after construction, because PipeName comes from the
        /// derived class.
        /// </summary>
        internal void Initialize(CloudPipeData settings)
        {
            m_logger = LogManager.GetLogger($"CloudPipe-{PipeName}");
            m_settings = settings;

            InternalInit();
        }

        protected abstract void InternalInit();

        internal abstract string PipeName { get; }

        internal bool IsTesting { get; set; } = false;

        /// <summary>
        /// Called by the health check with fresh cloud data. Returning true makes the manager
        /// disconnect and connect again.
        /// </summary>
        internal abstract bool NeedsReconnect(CloudPipeData settings);
        internal abstract void Connect();
        internal abstract void Disconnect();
        internal abstract bool IsOnline();
        internal abstract string Dump();
    }
}
