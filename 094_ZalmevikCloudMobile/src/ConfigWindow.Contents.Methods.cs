using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile
{
    internal partial class ConfigGeneralModel
    {
        /// <summary>
        ///     Browses the log folder path.
        /// </summary>
        public void BrowseLogFolderPath(IWin32Window window)
        {
            m_logSettings.BrowseLogFolderPath(window);
        }

        /// <summary>
        ///     Retrieves data from storages into cache.
        /// </summary>
        public void RetrieveSettings()
        {
            // Only the connection settings are reloaded here. The log settings are not touched.
            m_settings.RetrieveData(false);
        }
    }
}
