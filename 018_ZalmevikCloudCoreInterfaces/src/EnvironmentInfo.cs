using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Contains the results of a successful domain discovery.
    /// </summary>
    [Serializable]
    public class EnvironmentInfo
    {
        /// <summary>
        /// Time in UTC that the discovery as completed
        /// </summary>
        public DateTime CurrentDtUtc;

        /// <summary>
        /// Time spent in ms
        /// </summary>
        public long MsSpentForDiscovery;

        /// <summary>
        /// Enclosing domain of current environment
        /// </summary>
        public string CurrentUserDomain;

        /// <summary>
        /// Forest of current user
        /// </summary>
        public string CurrentForest;

        /// <summary>
        /// From which domain information is retrieved 
        /// </summary>
        public string CurrentDomain;

        /// <summary>
        /// Current site that current connector is actually connected to  (raw name -- "default-first-site-name")
        /// </summary>
        public string CurrentSite;

        /// <summary>
        /// Machine Sid of current CloudProxy
        /// </summary>
        public string MachineSid;

        /// <summary>
        /// Whether or not current machine (hosting connector) is joined
        /// </summary>
        public bool Joined;

        /// <summary>
        /// Uuid of the directory service this environment belongs to
        /// </summary>
        public string DirectoryServiceUuid;

        /// <summary>
        /// it is part of the fix for CAM-14311 after we upgrade client installer 
        /// to support load balancing, both set by connector and server need to be
        /// settled on proxy id, the workflow is as followed:
        ///     a) if tunnel to the run apk top of proxy id, 
        ///        server will set proxy id before storing the env
        ///     b) if tunnel to run nop on a specific cloud proxy and 
        ///        the auto deploy workflow is kicked off on create connector
        ///        then connector shall set proxy id
        ///     c) if bootstart / more to run nop and not triggered by ui
        ///        if it is the first time, then server shall set lowest 
        ///        loaded proxy id
        ///     b) if it is not the first on boot,  server uses current stored proxy id,
        ///        if empty then set lowest loaded proxy id
        /// </summary>
        public string ProxyUuid;

        /// <summary>
        /// Cloud Receipt Servers getting updated after the deplea successfully done at server side
        /// used as a protection in case when the connector has not been able to completed previous
        /// environment discovering upload, 
        /// </summary>
        public DateTime CloudReceiptTimestampUtc;

        /// <summary>
        /// Information about a forest
        /// </summary>
        public List<ForestInfo> Forests;

        /// <summary>
        /// DeplSend task will use this to determine whether to trigger repaving 
        /// </summary>
        public bool HasOnlineWhitelistedController;

        /// <summary>
        /// An exception string that will be populated if this state failed to obtain
        /// correctly
        /// </summary>
        public string EnvironmentInfoException;
    }
}
