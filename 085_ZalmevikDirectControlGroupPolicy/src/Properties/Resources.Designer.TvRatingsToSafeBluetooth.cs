namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_US_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_US_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_US_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_US_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_US_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_US_600", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingDataEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingDataEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingDataEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingDataEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingDataEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingDataEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingDataEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingDataEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingPushEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingPushEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingPushEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingPushEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingPushEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingPushEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingPushEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingPushEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingSyncEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingSyncEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingSyncEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingSyncEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingSyncEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingSyncEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingSyncEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingSyncEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_SELECTION_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_SELECTION_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_INSTALLABLE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_INSTALLABLE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_LAUNCHABLE_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_LAUNCHABLE_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_LAUNCHABLE_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_LAUNCHABLE_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_LAUNCHABLE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_LAUNCHABLE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_LAUNCHABLE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_LAUNCHABLE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_LAUNCHABLE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_LAUNCHABLE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_LAUNCHABLE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_LAUNCHABLE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_DIALOG_LABEL1 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_DIALOG_LABEL1", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_MODE_ALL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_MODE_ALL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_MODE_TEXT {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_MODE_TEXT", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_MODE_TEXTA_AND_SOUND {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_MODE_TEXTA_AND_SOUND", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_SELECTION_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_SELECTION_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_NOTIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_NOTIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_PERMISSIONS_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_PERMISSIONS_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_PERMISSIONS_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_PERMISSIONS_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_PERMISSIONS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_PERMISSIONS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_PERMISSIONS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_PERMISSIONS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_PERMISSIONS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_PERMISSIONS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_PERMISSIONS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_PERMISSIONS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_STOPPABLE_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_STOPPABLE_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_STOPPABLE_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_STOPPABLE_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_STOPPABLE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_STOPPABLE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_STOPPABLE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_STOPPABLE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_STOPPABLE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_STOPPABLE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_STOPPABLE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_STOPPABLE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_COLUMN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_COLUMN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_DIALOG_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_DIALOG_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APP_UNINSTALLABLE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APP_UNINSTALLABLE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_ALL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_ALL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_TEXT {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_TEXT", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_TEXT_AND_SOUND {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APPLICATION_APP_NOTIFICATION_VALUES_BLOCK_TEXT_AND_SOUND", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_APPLICATION_SET_AS_MANAGED_APP_LIST_HEADER {
            get {
                return ResourceManager.GetString("POLICY_SAFE_APPLICATION_SET_AS_MANAGED_APP_LIST_HEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_BLUETOOTH_DATA_TRANSFER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_LOG_ENABLED_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_RECIEVE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_RECIEVE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_RECIEVE_SOURCE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_RECIEVE_SOURCE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_SOURCE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_SOURCE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_AVRCP_RECEIVE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_AVRCP_RECEIVE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_AVRCP_SEND {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_AVRCP_SEND", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_BNEP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_BNEP", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_BPP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_BPP", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_DUN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_DUN", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_FTP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_FTP", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HFP_AUDIO {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HFP_AUDIO", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HFP_AUDIO_CONTROLLER {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HFP_AUDIO_CONTROLLER", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HID {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HID", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HSP_AUDIO {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HSP_AUDIO", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HSP_AUDIO_CONTROLLER {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HSP_AUDIO_CONTROLLER", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_NAP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_NAP", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_OPP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_OPP", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PANU {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PANU", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PBAP_SOURCE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PBAP_SOURCE", resourceCulture);
            }
        }
        
        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PBAP_SOURCE_RECEIVER {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PBAP_SOURCE_RECEIVER", resourceCulture);
            }
        }
    }
}
