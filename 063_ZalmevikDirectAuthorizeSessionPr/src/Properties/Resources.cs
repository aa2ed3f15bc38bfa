namespace Zalmevik.DirectAuthorize.Session.Process.Properties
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
                    resourceMan = new ResourceManager("Zalmevik.DirectAuthorize.Session.Process.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The maximum number of desktops has been reached..
        /// </summary>
        internal static string ErrorMaxDesktopsReached
        {
            get { return ResourceManager.GetString("ErrorMaxDesktopsReached", resourceCulture); }
        }
    }
}
