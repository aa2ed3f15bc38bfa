namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    // The strings the policies and pages read that no other part of this class declares. Their
    // .resx values are the ones QuavilorResources holds for the same key, else the key itself.
    internal partial class Resources {

        internal static string POLICY_ALLOW_SDCARD {
            get {
                return ResourceManager.GetString("POLICY_ALLOW_SDCARD", resourceCulture);
            }
        }

        internal static string POLICY_ALLOW_SDCARD_WRITE {
            get {
                return ResourceManager.GetString("POLICY_ALLOW_SDCARD_WRITE", resourceCulture);
            }
        }

        internal static string POLICY_ALLOW_TETHERING {
            get {
                return ResourceManager.GetString("POLICY_ALLOW_TETHERING", resourceCulture);
            }
        }

        internal static string POLICY_ALLOW_TETHERING_BT {
            get {
                return ResourceManager.GetString("POLICY_ALLOW_TETHERING_BT", resourceCulture);
            }
        }

        internal static string POLICY_ALLOW_TETHERING_USB {
            get {
                return ResourceManager.GetString("POLICY_ALLOW_TETHERING_USB", resourceCulture);
            }
        }

        internal static string POLICY_ALLOW_TETHERING_WIFI {
            get {
                return ResourceManager.GetString("POLICY_ALLOW_TETHERING_WIFI", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_KNOX_VPN_WARNING {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_KNOX_VPN_WARNING", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PACKAGE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PACKAGE_NAME_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PACKAGE_NAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PACKAGE_NAME_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_PACKAGE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_PACKAGE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE1 {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE1", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE2 {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE2", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE3 {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TEMPLATE_TYPE3", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_ENABLE_KIOSK_MODE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_MULTI_WINDOW_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_MULTI_WINDOW_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_MULTI_WINDOW_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_MULTI_WINDOW_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_MULTI_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_MULTI_WINDOW_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_MULTI_WINDOW_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_MULTI_WINDOW_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_NAVIGATION_BAR_VISIBILITY_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_STATUS_BAR_VISIBILITY_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_QUAVILOR_SAFE_TASK_MANAGER_ACCESS_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_RESTUCTIONS_RATING_ALLOWD_Apps {
            get {
                return ResourceManager.GetString("POLICY_RESTUCTIONS_RATING_ALLOWD_Apps", resourceCulture);
            }
        }

        internal static string POLICY_RESTUCTIONS_RATING_ALLOWD_MOVIES {
            get {
                return ResourceManager.GetString("POLICY_RESTUCTIONS_RATING_ALLOWD_MOVIES", resourceCulture);
            }
        }

        internal static string POLICY_RESTUCTIONS_RATING_ALLOWD_TV_SHOWS {
            get {
                return ResourceManager.GetString("POLICY_RESTUCTIONS_RATING_ALLOWD_TV_SHOWS", resourceCulture);
            }
        }

        internal static string POLICY_RESTUCTIONS_RATING_REGION {
            get {
                return ResourceManager.GetString("POLICY_RESTUCTIONS_RATING_REGION", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_SAP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_SAP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_SPP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_SPP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DESKTOP_CONNECTIVITY_STATE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DEVICE_DIALOG_LABEL1 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DEVICE_DIALOG_LABEL1", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DEVICE_DIALOG_LABEL2 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DEVICE_DIALOG_LABEL2", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_DISCOVERABLE_STATE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_LIMITED_DISCOVERABLE_STATE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PAIRING_STATE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PAIRING_STATE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PAIRING_STATE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PAIRING_STATE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PAIRING_STATE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PAIRING_STATE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PAIRING_STATE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PAIRING_STATE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_CHECK_EMTPY", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_LABEL1 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_LABEL1", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_LABEL2 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_LABEL2", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_A2DP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_A2DP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_AVRCP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_AVRCP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_BPP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_BPP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_DUN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_DUN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_FTP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_FTP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_HFP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_HFP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_HSP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_HSP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_PBAP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_PBAP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_SAP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_SAP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_SPP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_SPP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_UUID_DIALOG_LABEL1 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_UUID_DIALOG_LABEL1", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_UUID_DIALOG_LABEL2 {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_UUID_DIALOG_LABEL2", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_DUPLICATE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_INVALID {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_BLUETOOTH_VALIDATE_UUID_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_BLUETOOTH_VALIDATE_UUID_DUPLICATE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_EMAIL_IMAP_POP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_EMAIL_IMAP_POP_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_EMAIL_IMAP_POP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_EMAIL_IMAP_POP_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_EMAIL_IMAP_POP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_EMAIL_IMAP_POP_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_FIREWALL_NETWORK_FOR_MARKET_VALUES_ANY_CONNECTION {
            get {
                return ResourceManager.GetString("POLICY_SAFE_FIREWALL_NETWORK_FOR_MARKET_VALUES_ANY_CONNECTION", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_FIREWALL_NETWORK_FOR_MARKET_VALUES_WIFI_ONLY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_FIREWALL_NETWORK_FOR_MARKET_VALUES_WIFI_ONLY", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIDGET_ALLOWED_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIDGET_ALLOWED_DIALOG_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIDGET_ALLOWED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIDGET_ALLOWED_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIDGET_ALLOWED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIDGET_ALLOWED_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIDGET_ALLOWED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIDGET_ALLOWED_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIDGET_ALLOWED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIDGET_ALLOWED_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIDGET_ALLOWE_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIDGET_ALLOWE_CHECK_EMTPY", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_BLOCKED_NETWORK_SSID_LIST_HEADER {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_BLOCKED_NETWORK_SSID_LIST_HEADER", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_FAST {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_FAST", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_LEAP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_LEAP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_PEAP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_PEAP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_TLS {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_TLS", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_TTLS {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_TTLS", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_OPEN {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_OPEN", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_WEP {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_WEP", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_WPA {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_WPA", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_TLS_CERT_SECURITY_LEVEL_VALUES_HIGH {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_TLS_CERT_SECURITY_LEVEL_VALUES_HIGH", resourceCulture);
            }
        }

        internal static string POLICY_SAFE_WIFI_TLS_CERT_SECURITY_LEVEL_VALUES_LOW {
            get {
                return ResourceManager.GetString("POLICY_SAFE_WIFI_TLS_CERT_SECURITY_LEVEL_VALUES_LOW", resourceCulture);
            }
        }

        internal static string POLICY_SECURITY_AND_PRIVACY_CHANGE_PWD {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_CHANGE_PWD", resourceCulture);
            }
        }

        internal static string POLICY_SECURITY_AND_PRIVACY_GATEKEEPER {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_GATEKEEPER", resourceCulture);
            }
        }

        internal static string POLICY_SECURITY_AND_PRIVACY_LOCK_MESSAGE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_LOCK_MESSAGE", resourceCulture);
            }
        }

        internal static string POLICY_SECURITY_AND_PRIVACY_OSX_AND_IOS_SendDataToApple_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_OSX_AND_IOS_SendDataToApple_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SECURITY_AND_PRIVACY_OSX_AND_IOS_SendDataToApple_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_OSX_AND_IOS_SendDataToApple_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataCallStatisticsEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallStatisticsEnabled_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataCallStatisticsEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallStatisticsEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataCallStatisticsEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallStatisticsEnabled_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataCallStatisticsEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallStatisticsEnabled_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataUsageTimer_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataUsageTimer_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataUsageTimer_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataUsageTimer_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataUsageTimer_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataUsageTimer_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_DataUsageTimer_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataUsageTimer_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_MinimumRequiredSecurity_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_MinimumRequiredSecurity_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_MinimumRequiredSecurity_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_MinimumRequiredSecurity_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_MinimumRequiredSecurity_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_MinimumRequiredSecurity_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_MinimumRequiredSecurity_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_MinimumRequiredSecurity_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PasswordHidden_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PasswordHidden_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PasswordHidden_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PasswordHidden_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PasswordHidden_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PasswordHidden_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PasswordHidden_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PasswordHidden_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PromptCredentialsEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PromptCredentialsEnabled_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PromptCredentialsEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PromptCredentialsEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PromptCredentialsEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PromptCredentialsEnabled_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_PromptCredentialsEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_PromptCredentialsEnabled_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WiFiApSetting_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WiFiApSetting_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WiFiApSetting_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WiFiApSetting_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WiFiApSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WiFiApSetting_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_CHECK_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_FIELD", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_CHECK_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_NotAllowWildcard {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_NotAllowWildcard", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_FIELD", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiStatisticEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiStatisticEnabled_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiStatisticEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiStatisticEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiStatisticEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiStatisticEnabled_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_SAFE_WifiStatisticEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_WifiStatisticEnabled_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_ServerNameStringSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_ServerNameStringSetting_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_ServerNameStringSetting_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_ServerNameStringSetting_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_ANY_PASSWORD_LENGTH {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_ANY_PASSWORD_LENGTH", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_ConsortiumOIStringSetting_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_ConsortiumOIStringSetting_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_ConsortiumOIStringSetting_ERROR {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_ConsortiumOIStringSetting_ERROR", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_DHCP_DEFAULT_GATEWAY_INVALID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_DHCP_DEFAULT_GATEWAY_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_DHCP_IP {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_DHCP_IP", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_DHCP_IP_INVALID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_DHCP_IP_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_DHCP_PRIMARY_DNS_INVALID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_DHCP_PRIMARY_DNS_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_DHCP_SENCODARY_DNS_INVALID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_DHCP_SENCODARY_DNS_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_DHCP_SUBNET_MASK_INVALID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_DHCP_SUBNET_MASK_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_EAP_TYPE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_EAP_TYPE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_MCCMNCPairStringSetting_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_MCCMNCPairStringSetting_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_MCCMNCPairStringSetting_ERROR {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_MCCMNCPairStringSetting_ERROR", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PASSWORD_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PASSWORD_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PROXY_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PROXY_HOST_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PROXY_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PROXY_HOST_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PROXY_PASSWORD_EMPTY_USER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PROXY_PASSWORD_EMPTY_USER", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PROXY_PASSWORD_SPECIAL_CHARACTER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PROXY_PASSWORD_SPECIAL_CHARACTER", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PROXY_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PROXY_PORT_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_PROXY_URL_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_PROXY_URL_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_RealmNameStringSetting_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_RealmNameStringSetting_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_RealmNameStringSetting_ERROR {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_RealmNameStringSetting_ERROR", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_SPECIAL_CHARACTER", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_SSID_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_SSID_DUPLICATE", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_SSID_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_SSID_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_SUBNET_MASK {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_SUBNET_MASK", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_ServerNameStringSetting_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_ServerNameStringSetting_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_ServerNameStringSetting_ERROR {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_ServerNameStringSetting_ERROR", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_WEP_PASSWORD_LENGTH_SHORT", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALIDATE_WPA_WPA2_PASSWORD_LENGTH", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string TEXT_NO_FILE {
            get {
                return ResourceManager.GetString("TEXT_NO_FILE", resourceCulture);
            }
        }

        internal static string TEXT_UNKNOWN {
            get {
                return ResourceManager.GetString("TEXT_UNKNOWN", resourceCulture);
            }
        }

        internal static string WARNING_UPGRADE_EXCHANGE {
            get {
                return ResourceManager.GetString("WARNING_UPGRADE_EXCHANGE", resourceCulture);
            }
        }

        internal static string WARNING_UPGRADE_VPN {
            get {
                return ResourceManager.GetString("WARNING_UPGRADE_VPN", resourceCulture);
            }
        }
    }
}
