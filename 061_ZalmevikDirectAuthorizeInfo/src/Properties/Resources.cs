namespace Zalmevik.DirectAuthorize.Info.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings of Resources.resx
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Zalmevik.DirectAuthorize.Info.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to About Zalmevik….
        /// </summary>
        internal static string __SUITE_NAME_ABOUT
        {
            get { return ResourceManager.GetString("__SUITE_NAME_ABOUT", resourceCulture); }
        }
    }
}
