using System.ComponentModel;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile
{
    internal partial class ConfigGeneralModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Listens to the log setting changes
        void LogSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no subscribers there is nothing to relay.
            if (PropertyChanged == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // Enable checkbox selection change
                case nameof(Model.LogSettings.IsLogEnabled):
                    // The sender passed on is the settings object, not this model.
                    PropertyChanged(sender, new PropertyChangedEventArgs(nameof(IsLogEnabled)));
                    // CanViewLog is announced again on either log change, so anything bound to it
                    // is re-read.
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanViewLog"));
                    break;

                // The choice of log folder change
                case nameof(Model.LogSettings.LogFolderPath):
                    PropertyChanged(sender, new PropertyChangedEventArgs(nameof(LogFolderPath)));
                    PropertyChanged(sender, new PropertyChangedEventArgs("CanViewLog"));
                    break;
            }
        }

        // Listens to the setting changes
        void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            // Only ProxyId is relayed. All other setting names are dropped.
            switch (e.PropertyName)
            {
                // Used to update the Connector Id label in General panel
                case "ProxyId":
                    PropertyChanged(sender, new PropertyChangedEventArgs("ProxyId"));
                    break;
            }
        }
    }
}
