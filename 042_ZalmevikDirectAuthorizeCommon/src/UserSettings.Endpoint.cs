namespace Zalmevik.DirectAuthorize.Common
{
    public partial class UserSettings
    {
        private const string SKIP_ENDPOINT_NOTIFICATION = "SkipEndpointNotification";

        /// <summary>
        /// The user asked not to be reminded again to enroll this endpoint.
        /// </summary>
        public bool SkipEndpointNotification
        {
            get
            {
                return ReadUserValue(m_master, RegistrySchema.DIRECT_AUTHORIZE_KEY, RegistrySchema.AGENT_NAME, SKIP_ENDPOINT_NOTIFICATION, false, false);
            }
            set
            {
                WriteUserValue(m_master, RegistrySchema.DIRECT_AUTHORIZE_KEY, RegistrySchema.AGENT_NAME, SKIP_ENDPOINT_NOTIFICATION, value ? 1 : 0);
            }
        }
    }
}
