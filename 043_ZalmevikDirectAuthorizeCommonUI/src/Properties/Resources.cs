namespace Zalmevik.DirectAuthorize.Common.UI.Properties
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
                    resourceMan = new ResourceManager("Zalmevik.DirectAuthorize.Common.UI.Properties.Resources", typeof(Resources).Assembly);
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
        /// Looks up a localized string similar to Advanced &lt;&lt;.
        /// </summary>
        internal static string AdvancedView
        {
            get
            { return ResourceManager.GetString("AdvancedView", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Simple &gt;&gt;.
        /// </summary>
        internal static string SimpleView
        {
            get
            { return ResourceManager.GetString("SimpleView", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Select the role to run the application with, and the network roles to use with it..
        /// </summary>
        internal static string AdvancedViewApplicationDescription
        {
            get
            { return ResourceManager.GetString("AdvancedViewApplicationDescription", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Select the role to create the desktop with, and the network roles to use on it..
        /// </summary>
        internal static string AdvancedViewDesktopDescription
        {
            get
            { return ResourceManager.GetString("AdvancedViewDesktopDescription", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Select the role to run the application with..
        /// </summary>
        internal static string SimpleViewApplicationDescription
        {
            get
            { return ResourceManager.GetString("SimpleViewApplicationDescription", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Select the role to create the desktop with..
        /// </summary>
        internal static string SimpleViewDesktopDescription
        {
            get
            { return ResourceManager.GetString("SimpleViewDesktopDescription", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Multi-factor authentication is not supported for local users..
        /// </summary>
        internal static string DesktopMFANotSupportedLocalUser
        {
            get
            { return ResourceManager.GetString("DesktopMFANotSupportedLocalUser", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Self.
        /// </summary>
        internal static string SelfDesktop
        {
            get
            { return ResourceManager.GetString("SelfDesktop", resourceCulture); }
        }
    }
}
