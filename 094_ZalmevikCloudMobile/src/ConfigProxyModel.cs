using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Zalmevik.Garratia;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// The model behind the "Proxy" tab of the configuration dialog.
    /// </summary>
    class ConfigProxyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Create the model.
        /// </summary>
        /// <param name="controller">The object that controls the proxy service.</param>
        /// <param name="settings">The object that collects configuration info.</param>
        public ConfigProxyModel(ProxyController controller, ProxySettings settings)
        {
            // Changes on the controller and settings are re-raised below under this model's
            // property names, so views bound here stay current.
            m_controller = controller;
            m_controller.PropertyChanged += ControllerPropertyChanged;

            m_settings = settings;
            m_settings.PropertyChanged += SettingsPropertyChanged;
        }

        /// <summary>
        /// Whether the proxy info should be displayed at all.
        /// </summary>
        public bool IsVisible => m_settings.IsProxyInstalled;

        /// <summary>
        /// Whether the proxy is associated with this server.
        /// </summary>
        public bool IsRegistered => m_settings.IsRegistered;

        /// <summary>
        /// The status message for the proxy.
        /// </summary>
        public string StatusMessage => m_controller.StatusMessage;

        /// <summary>
        /// Whether it is now possible to start the proxy.
        /// </summary>
        public bool CanStartService => m_controller.CanStartService;

        /// <summary>
        /// Whether it is now possible to stop the proxy.
        /// </summary>
        public bool CanStopService => m_controller.CanStopService;

        /// <summary>
        /// Whether it is possible to view the log file.
        /// </summary>
        public bool CanViewLog
        {
            get
            {
                // The log path is worked out again on every read, so this getter touches the disk
                // each time.
                var path = GetLogFilePath();
                // The directory is checked first because GetFiles throws on a missing directory
                // instead of returning nothing.
                var dir = new DirectoryInfo(Path.GetDirectoryName(path));
                return dir.Exists && dir.GetFiles(Path.GetFileName(path)).Any();
            }
        }

        /// <summary>
        /// Shows the message regarding whether the proxy is associated with this server,
        /// and if so with which proxy ID.
        /// </summary>
        public string RegistrationMessage =>
            Resx.FormatString(() => Resources.PROXY_REGISTERED_AS, ProxyId);

        /// <summary>
        /// Shows the ID to identify this proxy.
        /// </summary>
        public string ProxyId => m_settings.ProxyId;

        /// <summary>
        /// Comes from the controller, while IsVisible comes from the settings' IsProxyInstalled, so
        /// the two can differ.
        /// </summary>
        public bool IsInstalled => m_controller.IsInstalled;

        /// <summary>
        /// How often to refresh the workspace properties, in seconds.
        /// </summary>
        public int SettingsUpdateInterval
        {
            get => m_settings.SettingsUpdateInterval;
            set => m_settings.SettingsUpdateInterval = value;
        }

        /// <summary>
        /// How often to refresh the list of users with assigned applications, in seconds.
        /// </summary>
        public int CheckUserInterval
        {
            get => m_settings.CheckUserInterval;
            set => m_settings.CheckUserInterval = value;
        }

        /// <summary>
        /// Whether automatic updates are enabled.
        /// </summary>
        public bool IsAutoUpdateEnabled
        {
            get => m_settings.IsAutoUpdateEnabled;
            set => m_settings.IsAutoUpdateEnabled = value;
        }

        /// <summary>
        /// An RFC 5545 string (stored as a UTF-8 byte array) specifying the auto-update schedule.
        /// </summary>
        public byte[] AutoUpdateSchedule
        {
            get => m_settings.AutoUpdateSchedule;
            set => m_settings.AutoUpdateSchedule = value;
        }

        /// <summary>
        /// Whether to send the proxy log back to the cloud service with every poll.
        /// </summary>
        public bool AllowLogPollsToCloud
        {
            get => m_settings.AllowLogPollsToCloud;
            set => m_settings.AllowLogPollsToCloud = value;
        }

        public bool UseManualWebProxy
        {
            get => m_settings.UseManualWebProxy;
            set => m_settings.UseManualWebProxy = value;
        }

        public string WebProxyAddress
        {
            get => m_settings.WebProxyAddress;
            set => m_settings.WebProxyAddress = value;
        }

        public int WebProxyPort
        {
            get => m_settings.WebProxyPort;
            set => m_settings.WebProxyPort = value;
        }

        public string WebProxyUsername
        {
            get => m_settings.WebProxyUsername;
            set => m_settings.WebProxyUsername = value;
        }

        public string WebProxyPassword
        {
            get => m_settings.WebProxyPassword;
            set => m_settings.WebProxyPassword = value;
        }

        /// <summary>
        /// Refresh the system data in the model.
        /// </summary>
        public void RetrieveSettings() => m_settings.RetrieveData(false);

        /// <summary>
        /// Refresh the web proxy settings in the model.
        /// </summary>
        public void RetrieveWebProxySettings() => m_settings.RetrieveWebProxySettings();

        public void StartService() => m_controller.StartService();

        public void StopService() => m_controller.StopService();

        /// <summary>
        /// Reads the "file" value of the appender named "rollingfile" in log4net.config beside the
        /// executing assembly. A relative value is resolved against that directory, not the working
        /// directory. For example, dir C:\App with "logs\proxy.log" gives C:\App\logs\proxy.log.
        /// </summary>
        public string GetLogFilePath()
        {
            var path = string.Empty;
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                // Load throws if the file is missing. Single throws on zero or several
                // "rollingfile" appenders, First throws on no "file" element, and a missing
                // attribute makes .Value throw. All of these land in the catch below.
                var logFile = XDocument.Load(dir + @"\log4net.config").Descendants("appender")
                                       .Single(ele => ele.Attribute("name").Value == "rollingfile")
                                       .Descendants("file").First().Attribute("value").Value;
                if (Path.IsPathRooted(logFile))
                    path = Path.GetFullPath(logFile);
                else
                    path = Path.GetFullPath(Path.Combine(dir, logFile));
            }
            catch (Exception ex) {
                // Only logged, so callers such as CanViewLog always get a path back.
                Log.Warning("Failed to read log path from log4net.config: {0}", ex);
            }

            // GetFullPath never returns empty, so path is still empty only when reading the config
            // threw. The fallback is log.txt in the assembly directory.
            if (string.IsNullOrEmpty(path)) path = Path.GetFullPath(Path.Combine(dir, "log.txt"));

            return path;
        }

        /// <summary>
        /// The model for the proxy controller.
        /// </summary>
        readonly ProxyController m_controller;

        /// <summary>
        /// The model for the configuration.
        /// </summary>
        readonly ProxySettings m_settings;

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// See the "INotifyPropertyChanged" documentation ...
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// React to changes in settings.
        /// </summary>
        void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no subscribers there is nothing to forward.
            if (PropertyChanged == null)
                return;

            // Events go out with the settings object as sender, not this model. Settings not
            // listed here, such as the intervals and AllowLogPollsToCloud, raise nothing on this
            // model.
            switch (e.PropertyName)
            {
                // The settings name differs from the model name it drives.
                case "IsProxyInstalled":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsVisible"));
                    break;

                // RegistrationMessage is formatted from ProxyId, so both IsRegistered and ProxyId
                // changes must re-raise it.
                case "IsRegistered":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsRegistered"));
                    PropertyChanged(sender, new PropertyChangedEventArgs("RegistrationMessage"));
                    break;

                case "ProxyId":
                    PropertyChanged(sender, new PropertyChangedEventArgs("RegistrationMessage"));
                    break;

                case "UseManualWebProxy":
                    PropertyChanged(sender, new PropertyChangedEventArgs("UseManualWebProxy"));
                    break;

                case "WebProxyAddress":
                    PropertyChanged(sender, new PropertyChangedEventArgs("WebProxyAddress"));
                    break;

                case "WebProxyPort":
                    PropertyChanged(sender, new PropertyChangedEventArgs("WebProxyPort"));
                    break;

                case "WebProxyUsername":
                    PropertyChanged(sender, new PropertyChangedEventArgs("WebProxyUsername"));
                    break;

                case "WebProxyPassword":
                    PropertyChanged(sender, new PropertyChangedEventArgs("WebProxyPassword"));
                    break;

                case "AutoUpdateSchedule":
                    PropertyChanged(sender, new PropertyChangedEventArgs("AutoUpdateSchedule"));
                    break;

                case "IsAutoUpdateEnabled":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsAutoUpdateEnabled"));
                    break;
            }
        }

        /// <summary>
        /// React to changes in the service controller.
        /// </summary>
        void ControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged == null)
                return;

            // Controller names map one-to-one onto this model's names, with the controller as
            // sender.
            switch (e.PropertyName)
            {
                case "IsInstalled":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsInstalled"));
                    break;

                case "StatusMessage":
                    PropertyChanged(sender, new PropertyChangedEventArgs("StatusMessage"));
                    break;

                case "CanStartService":
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanStartService"));
                    break;

                case "CanStopService":
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanStopService"));
                    break;
            }
        }

        #endregion
    }
}
