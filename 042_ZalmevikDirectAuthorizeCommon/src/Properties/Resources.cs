namespace Zalmevik.DirectAuthorize.Common.Properties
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
                    resourceMan = new ResourceManager("Zalmevik.DirectAuthorize.Common.Properties.Resources", typeof(Resources).Assembly);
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
        /// Looks up a localized string similar to Cannot find the Domain Admins group of the domain..
        /// </summary>
        internal static string ErrorCannotFindDomainAdministratorsGroup
        {
            get
            { return ResourceManager.GetString("ErrorCannotFindDomainAdministratorsGroup", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot find the authorization store of zone {0}..
        /// </summary>
        internal static string ErrorCannotFindZoneAuthorizationStore
        {
            get
            { return ResourceManager.GetString("ErrorCannotFindZoneAuthorizationStore", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to You do not have permission to create the role assignment..
        /// </summary>
        internal static string ErrorInsufficientPermissionToCreateRoleAssignment
        {
            get
            { return ResourceManager.GetString("ErrorInsufficientPermissionToCreateRoleAssignment", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to The notification command {0} was not found..
        /// </summary>
        internal static string ErrorNotificationCliNotFound
        {
            get
            { return ResourceManager.GetString("ErrorNotificationCliNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to The notification command {0} can be changed by users other than administrators and is not run..
        /// </summary>
        internal static string ErrorNotificationCliVulnerability
        {
            get
            { return ResourceManager.GetString("ErrorNotificationCliVulnerability", resourceCulture); }
        }
    }
}
