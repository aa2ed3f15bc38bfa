using System;
using System.IO;
using System.Windows.Forms;
using Zalmevik.Cloud.iOS.Proxy;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;
using Zalmevik.Garratia;

namespace Zalmevik.Cloud.Mobile.Model
{
    /// <summary>
    /// The mobile connector's log settings (its log level and log folder in the connector's
    /// registry key), held for the General page until they are committed.
    /// </summary>
    class LogSettings : ViewModel
    {
        bool m_isLogEnabled;
        string m_logFolderPath;
        bool m_hasRegistrySettingsChanged;

        public LogSettings()
        {
            m_isLogEnabled = iOSSettings.LogLevel != (int)LoggingLevel.Off;
            m_logFolderPath = iOSSettings.LogFolderPath;
        }

        public bool IsLogEnabled
        {
            get { return m_isLogEnabled; }
            set
            {
                if (ChangeProperty(ref m_isLogEnabled, value, "IsLogEnabled"))
                {
                    HasRegistrySettingsChanged = true;
                }
            }
        }

        public string LogFolderPath
        {
            get { return m_logFolderPath; }
            set
            {
                if (ChangeProperty(ref m_logFolderPath, value, "LogFolderPath"))
                {
                    HasRegistrySettingsChanged = true;
                }
            }
        }

        public bool HasRegistrySettingsChanged
        {
            get { return m_hasRegistrySettingsChanged; }
            private set { ChangeProperty(ref m_hasRegistrySettingsChanged, value, "HasRegistrySettingsChanged"); }
        }

        public void BrowseLogFolderPath(IWin32Window owner)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = LogFolderPath ?? string.Empty, ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    LogFolderPath = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Logging needs a folder; a folder that is not there yet is made once the user agrees.
        /// </summary>
        public bool Validate()
        {
            if (!IsLogEnabled)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(LogFolderPath))
            {
                OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_LOG_FOLDER_PATH_EMPTY));
                return false;
            }

            if (!Directory.Exists(LogFolderPath))
            {
                if (!OnConfirm(ConfirmPromptEventArgs.ConfirmType.Question, Resx.GetString(() => Properties.Resources.CONFIRM_LOG_FOLDER_PATH_CREATE)))
                {
                    return false;
                }

                try
                {
                    Directory.CreateDirectory(LogFolderPath);
                }
                catch (Exception ex)
                {
                    OnErrorMessage(ex.Message);
                    return false;
                }
            }
            return true;
        }

        public bool Commit()
        {
            if (!HasRegistrySettingsChanged)
            {
                return true;
            }

            try
            {
                iOSSettings.LogLevel = IsLogEnabled ? (int)LoggingLevel.Verbose : (int)LoggingLevel.Off;
                iOSSettings.LogFolderPath = LogFolderPath ?? string.Empty;
                HasRegistrySettingsChanged = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save log settings: {0}", ex);
                OnErrorMessage(ex.Message);
                return false;
            }
        }
    }
}
