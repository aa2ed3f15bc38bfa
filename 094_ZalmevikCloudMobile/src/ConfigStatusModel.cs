using System;
using System.ComponentModel;
using Zalmevik.Cloud.Mobile.Model;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Bindable source for the status display. It reads identity from the settings and connection
    /// state from the controller, and forwards their change events under its own property names.
    /// </summary>
    class ConfigStatusModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Create the model.
        /// </summary>
        /// <param name="controller">The object that controls the proxy service.</param>
        /// <param name="settings">The object that collects configuration info.</param>
        public ConfigStatusModel(ProxyController controller, ProxySettings settings)
        {
            m_controller = controller;
            m_controller.PropertyChanged += ControllerPropertyChanged;

            m_settings = settings;
            m_settings.PropertyChanged += SettingsPropertyChanged;
        }

        /// <summary>
        /// The model for the proxy controller.
        /// </summary>
        readonly ProxyController m_controller;

        /// <summary>
        /// The model for the configuration.
        /// </summary>
        readonly ProxySettings m_settings;

        /// <summary>
        /// Whether the status info should be displayed at all.
        /// </summary>
        public bool IsVisible => m_settings.IsProxyInstalled;

        /// <summary>
        /// The machine name is read once on first access and kept for the model's lifetime, so a
        /// rename while the tool is open is not shown.
        /// </summary>
        readonly Lazy<string> m_serverName = new Lazy<string>(() => Environment.MachineName);

        /// <summary>
        /// This computer's server name.
        /// </summary>
        public string ServerName => m_serverName.Value;

        /// <summary>
        /// This computer's proxy ID.
        /// </summary>
        public string ProxyId => m_settings.ProxyId;

        /// <summary>
        /// This computer's tenant alias.
        /// </summary>
        public string TenantAlias => m_settings.TenantAlias;

        /// <summary>
        /// The status message for the proxy.
        /// </summary>
        public string ProxyStatusMessage => m_controller.StatusMessage;

        /// <summary>
        /// Tri-state value passed straight through; bindings must handle null as well as true and
        /// false.
        /// </summary>
        public bool? ProxyCanBeFound => m_controller.ProxyCanBeFound;

        /// <summary>
        /// A string form of the time that the proxy last connected to the server.
        /// </summary>
        public string LastConnectionTime => m_controller.LastConnectionTime;

        /// <summary>
        /// True if the last connection attempt succeeded.
        /// </summary>
        public bool IsWorking => m_controller.IsWorking;

        /// <summary>
        /// The result of the last connection to the server (e.g., "Success").
        /// </summary>
        public string LastConnectionResult => m_controller.LastConnectionResult;

        /// <summary>
        /// If the last connection attempt failed, this shows the exception.
        /// </summary>
        public Exception LastConnectionException => m_controller.LastConnectionException;

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// See the "INotifyPropertyChanged" documentation ...
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// React to changes in the controller.
        /// </summary>
        void ControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no subscribers there is nothing to forward.
            if (PropertyChanged == null)
                return;

            switch (e.PropertyName)
            {
                // The controller's StatusMessage is exposed here as ProxyStatusMessage, so the
                // name changes on the way through.
                case "StatusMessage":
                    PropertyChanged(sender, new PropertyChangedEventArgs("ProxyStatusMessage"));
                    break;

                case "LastConnectionTime":
                    PropertyChanged(sender, new PropertyChangedEventArgs("LastConnectionTime"));
                    break;

                case "LastConnectionResult":
                    PropertyChanged(sender, new PropertyChangedEventArgs("LastConnectionResult"));
                    break;

                case "LastConnectionException":
                    PropertyChanged(sender, new PropertyChangedEventArgs("LastConnectionException"));
                    break;

                case "IsWorking":
                    PropertyChanged(sender, new PropertyChangedEventArgs("IsWorking"));
                    break;

               case "ProxyCanBeFound":
                    PropertyChanged(sender, new PropertyChangedEventArgs("ProxyCanBeFound"));
                    break;
            }
        }

        /// <summary>
        /// React to changes in settings.
        /// </summary>
        void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged == null)
                return;

            // Only ProxyId and TenantAlias are forwarded. IsProxyInstalled changes raise nothing
            // here, including IsVisible.
            switch (e.PropertyName)
            {
                case "ProxyId":
                    PropertyChanged(sender, new PropertyChangedEventArgs("ProxyId"));
                    break;

                case "TenantAlias":
                    PropertyChanged(sender, new PropertyChangedEventArgs("TenantAlias"));
                    break;
            }
        }

        #endregion
    }
}
