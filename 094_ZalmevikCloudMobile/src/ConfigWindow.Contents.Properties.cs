using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile
{
    internal partial class ConfigGeneralModel
    {
        /// <summary>
        ///     Gets the title of the tab.
        /// </summary>
        public string Title
        {
            // Looked up on every read rather than stored.
            get { return Resx.GetString(() => Resources.TITLE_LOGGING); }
        }
    }
}
