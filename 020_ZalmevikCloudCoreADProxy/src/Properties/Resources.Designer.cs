namespace Zalmevik.Cloud.Core.ADProxy.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The connector service's strings (Resources.resx), looked up for the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceManager == null)
                    s_resourceManager = new ResourceManager("Zalmevik.Cloud.Core.ADProxy.Properties.Resources", typeof(Resources).Assembly);
                return s_resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Looks up a localized string similar to The cloud service could not reach this connector.
        /// </summary>
        internal static string FAILED_CONNECTING_FROM_SERVER
        {
            get { return ResourceManager.GetString("FAILED_CONNECTING_FROM_SERVER", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed connecting to the cloud service: the connector's certificate was not accepted.
        /// </summary>
        internal static string FAILED_CONNECTING_TO_CLOUD_FOR_CERT_VALIDATION_EXCEPTION
        {
            get { return ResourceManager.GetString("FAILED_CONNECTING_TO_CLOUD_FOR_CERT_VALIDATION_EXCEPTION", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed connecting to the cloud service: this connector's version is not supported by the cloud service.
        /// </summary>
        internal static string FAILED_CONNECTING_TO_CLOUD_FOR_VERSION_MISMATCH_EXCEPTION
        {
            get { return ResourceManager.GetString("FAILED_CONNECTING_TO_CLOUD_FOR_VERSION_MISMATCH_EXCEPTION", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed connecting to the cloud service.
        /// </summary>
        internal static string FAILED_CONNECTING_TO_SERVER
        {
            get { return ResourceManager.GetString("FAILED_CONNECTING_TO_SERVER", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Allows the cloud connector to receive connections from domain machines.
        /// </summary>
        internal static string FIREWALL_DESCRIPTION
        {
            get { return ResourceManager.GetString("FIREWALL_DESCRIPTION", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Zalmevik Cloud Connector
        /// </summary>
        internal static string FIREWALL_GROUP_NAME
        {
            get { return ResourceManager.GetString("FIREWALL_GROUP_NAME", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Zalmevik Cloud Connector
        /// </summary>
        internal static string RULE_NAME
        {
            get { return ResourceManager.GetString("RULE_NAME", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Zalmevik Cloud Connector (HTTP)
        /// </summary>
        internal static string RULE_NAME_HTTP
        {
            get { return ResourceManager.GetString("RULE_NAME_HTTP", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Establishing the connection with the cloud service.
        /// </summary>
        internal static string SERVICE_BUS_HOST_ESTABLISHING
        {
            get { return ResourceManager.GetString("SERVICE_BUS_HOST_ESTABLISHING", Culture); }
        }

    }
}
