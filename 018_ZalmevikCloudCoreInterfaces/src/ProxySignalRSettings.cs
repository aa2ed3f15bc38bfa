using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Connection settings sent to the connector; the certificate is raw bytes.
    /// </summary>
    [Serializable]
    public class ProxySignalRSettings
    {
        /// <summary>
        /// Whether or not certificate-based connection should be enabled
        /// </summary>
        public bool SignalRClientEnabled { get; set; }

        /// <summary>
        /// A set of possible redirecting hub url's
        /// </summary>
        public List<string> SignalRClientHubList { get; set; }

        /// <summary>
        /// The client connection certificate
        /// </summary>
        public byte[] SignalRClientCertificate { get; set; }

        /// <summary>
        /// Whether or not signalR client connection should use dual hub
        /// </summary>
        public bool UseDualHubs { get; set; }
        
        /// <summary>
        /// The boolean flag to tell connector whether DemandSend will be sync or async
        /// </summary>
        public bool SyncSend { get; set; }
    }


}
