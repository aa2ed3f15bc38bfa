using System.Collections.Generic;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// This class is the ServiceManager for service registration in the Trust Proxy.
    /// </summary>
    public class ServiceManager : ServiceManagerBase<DsService>
    {
        #region Declarations
        private static ILog m_logger = LogManager.GetLogger("ServiceManager");
        #endregion

        #region Public Methods
        /// <summary>
        /// Create an instance of ServiceManager object.
        /// </summary>
        /// <returns>An instance of ServiceManager.</returns>
        public new static ServiceManager Instance()
        {
            // Every call returns a new manager rather than a shared instance; new hides the base
            // Instance method.
            return new ServiceManager();
        }
        #endregion

        #region OverRides
        /// <summary>
        /// Gets the name of this service.
        /// </summary>
        public override string Name
        {
            // Registration uses this fixed name.
            get { return "Zalmevik.Cloud.Core.DsService"; }
        }

        /// <summary>
        /// Determine if the service is enabled or not. Injected methods override this to implement 
        /// custom behavior. The default implementation takes response of whether or not the proxy is enabled
        /// and requires the proxy service to be AD Enabled.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                if (!base.IsEnabled)
                {
                    m_logger.Debug("DsService is disabled");
                    return false;
                }

                // DsService is disabled if we're not joined to AD. Currently, non-AD mode means pure mode.
                if (!ADHelper.IsADIntegrated)
                {
                    m_logger.Debug("DsService is disabled in non-AD environment");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a string list of service features.
        /// </summary>
        public override ICollection<string> GetFeatures()
        {
            var features = new List<string>();
            // The adwatcher feature is advertised only for a positive check interval; zero or
            // negative leaves the feature list empty.
            if (Settings.UserChangeCheckInterval > 0)
            {
                features.Add("adwatcher");
            }
            return features;
        }
        #endregion
    }

}
