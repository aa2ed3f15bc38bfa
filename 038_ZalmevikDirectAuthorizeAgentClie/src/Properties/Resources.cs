namespace Zalmevik.DirectAuthorize.Agent.Client.Properties
{
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings of Resources.resx
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Zalmevik.DirectAuthorize.Agent.Client.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up a localized string similar to Unable to display the authorization information..
        /// </summary>
        internal static string ErrorDisplayAuthorizationInformation
        {
            get
            { return ResourceManager.GetString("ErrorDisplayAuthorizationInformation", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Unable to retrieve the authorization information from the agent..
        /// </summary>
        internal static string ErrorRetrieveAuthorizationInformation
        {
            get
            { return ResourceManager.GetString("ErrorRetrieveAuthorizationInformation", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to The authorization information is not available: {0}.
        /// </summary>
        internal static string ErrorRetrieveAuthorizationInformationNotAvailable
        {
            get
            { return ResourceManager.GetString("ErrorRetrieveAuthorizationInformationNotAvailable", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Unable to retrieve the authorization information: {0}.
        /// </summary>
        internal static string ErrorRetrieveAuthorizationInformationWithReason
        {
            get
            { return ResourceManager.GetString("ErrorRetrieveAuthorizationInformationWithReason", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Only an administrator can display the authorization information of another user..
        /// </summary>
        internal static string OnlyAdminDisplayOthersDzInfo
        {
            get
            { return ResourceManager.GetString("OnlyAdminDisplayOthersDzInfo", resourceCulture); }
        }
    }
}
