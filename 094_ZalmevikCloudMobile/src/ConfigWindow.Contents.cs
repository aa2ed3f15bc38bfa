using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile
{
    internal partial class ConfigGeneralModel : INotifyPropertyChanged
    {
        readonly Model.LogSettings m_logSettings;           // Settings of log folder path
        readonly Model.ProxySettings m_settings;            // Connection settings

        /// <summary>
        ///     The model of general page of the Proxy UI configuration.
        /// </summary>
        public ConfigGeneralModel(Model.ProxySettings settings, Model.LogSettings logSettings)
        {
            // Listen to the setting properties' change event
            m_settings = settings;
            // A null settings or logSettings throws here when subscribing. Each settings object
            // keeps this model reachable through its handler for as long as the settings object
            // lives.
            m_settings.PropertyChanged += SettingsPropertyChanged;

            m_logSettings = logSettings;
            m_logSettings.PropertyChanged += LogSettingsPropertyChanged;
        }

        #region Properties

        /// <summary>
        ///     Gets or sets if log is enabled.
        /// </summary>
        public bool IsLogEnabled
        {
            get
            {
                // Reads straight from the log settings, with no copy kept here.
                return m_logSettings.IsLogEnabled;
            }

            set
            {
                // This setter raises no notice itself. The page hears of the change only when
                // LogSettings raises PropertyChanged, which is relayed in
                // LogSettingsPropertyChanged.
                m_logSettings.IsLogEnabled = value;
            }
        }

        /// <summary>
        ///     Gets or sets the log folder.
        /// </summary>
        public string LogFolderPath
        {
            get
            {
                return m_logSettings.LogFolderPath;
            }

            set
            {
                m_logSettings.LogFolderPath = value;
            }
        }
        #endregion
    }
}
