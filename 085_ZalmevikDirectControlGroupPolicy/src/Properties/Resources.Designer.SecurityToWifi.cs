namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {
        
        internal static string POLICY_SECURITY_AND_PRIVACY_OSX_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_OSX_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_SECURITY_AND_PRIVACY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_AND_PRIVACY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_AND_PRIVACY_WAKEUP {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_AND_PRIVACY_WAKEUP", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_RebootBannerEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_RebootBannerEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_RebootBannerEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_RebootBannerEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_RebootBannerEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_RebootBannerEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_RebootBannerEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_RebootBannerEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT_INVALID_MSG {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT_INVALID_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW_INVALID_MSG {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW_INVALID_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SECURITY_SAFE_SIM_LOCK_PIN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_SECURITY_SAFE_SIM_LOCK_PIN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_SETTING_DISABLED {
            get {
                return ResourceManager.GetString("POLICY_SETTING_DISABLED", resourceCulture);
            }
        }
        
        internal static string POLICY_SETTING_ENABLED {
            get {
                return ResourceManager.GetString("POLICY_SETTING_ENABLED", resourceCulture);
            }
        }
        
        internal static string POLICY_SETTING_NOT_CONFIGURED {
            get {
                return ResourceManager.GetString("POLICY_SETTING_NOT_CONFIGURED", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_EMPTY_AUTHORITY_ERROR {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_EMPTY_AUTHORITY_ERROR", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITY_COLUMN_AUTHORITY {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITY_COLUMN_AUTHORITY", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_AUTHORITY_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_AUTHORITY_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_AUTHORITY_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_AUTHORITY_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_CERTIFICATE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_CERTIFICATE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_CERTIFICATE_INVALID {
            get {
                return ResourceManager.GetString("POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_CERTIFICATE_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_VALIDATE_REGEX {
            get {
                return ResourceManager.GetString("POLICY_VALIDATE_REGEX", resourceCulture);
            }
        }
        
        internal static string POLICY_VALUE_LIST_ITEM {
            get {
                return ResourceManager.GetString("POLICY_VALUE_LIST_ITEM", resourceCulture);
            }
        }
        
        internal static string POLICY_VALUE_LIST_ITEMS {
            get {
                return ResourceManager.GetString("POLICY_VALUE_LIST_ITEMS", resourceCulture);
            }
        }

        internal static string POLICY_VPN_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_COLUMN_HOST {
            get {
                return ResourceManager.GetString("POLICY_VPN_COLUMN_HOST", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_VPN_COLUMN_NAME", resourceCulture);
            }
        }

        internal static string POLICY_VPN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_VPN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_EXPLAIN_KNOX {
            get {
                return ResourceManager.GetString("POLICY_VPN_EXPLAIN_KNOX", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_EXPLAIN_SAFE {
            get {
                return ResourceManager.GetString("POLICY_VPN_EXPLAIN_SAFE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_PER_APP_VPN_DOMAIN_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_PER_APP_VPN_DOMAIN_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_PER_APP_VPN_DOMAIN_INVALID {
            get {
                return ResourceManager.GetString("POLICY_VPN_PER_APP_VPN_DOMAIN_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_VPN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_SAFE_AllowOnlySecureConnections_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_AllowOnlySecureConnections_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_SAFE_AllowOnlySecureConnections_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_AllowOnlySecureConnections_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_SAFE_AllowOnlySecureConnections_TITLE {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_AllowOnlySecureConnections_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_SAFE_AllowOnlySecureConnections_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_AllowOnlySecureConnections_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_VPN_SAFE_INVALID_DOMAIN_NAME_MSG {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_INVALID_DOMAIN_NAME_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_SAFE_INVALID_FORWARD_ROUTE_MSG {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_INVALID_FORWARD_ROUTE_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_SAFE_INVALID_SERVER_NAME_MSG {
            get {
                return ResourceManager.GetString("POLICY_VPN_SAFE_INVALID_SERVER_NAME_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_VPN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_TITLE_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_TITLE_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_CANNOT_CONTAIN_WHITESPACE {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_CANNOT_CONTAIN_WHITESPACE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_HOST_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_HOST_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_IKE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_IKE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_IPSEC_PRESHARED_KEY_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_IPSEC_PRESHARED_KEY_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_IPSEC_SHARED_SECRET {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_IPSEC_SHARED_SECRET", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_NAME_INVALID_VALUE {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_NAME_INVALID_VALUE", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_NAME_LENGTH {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_NAME_LENGTH", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PROXY_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PROXY_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PROXY_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PROXY_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PROXY_PASSWORD_EMPTY_USER {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PROXY_PASSWORD_EMPTY_USER", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PROXY_PASSWORD_SPECIAL_CHARACTER {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PROXY_PASSWORD_SPECIAL_CHARACTER", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PROXY_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PROXY_PORT_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PROXY_URL_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PROXY_URL_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALIDATE_PSK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALIDATE_PSK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_VPN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_VPN_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_AcceptedServerNameSetting_COLUMNHEADER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_AcceptedServerNameSetting_COLUMNHEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_AcceptedServerNameSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_AcceptedServerNameSetting_TITLE", resourceCulture);
            }
        }
    
        internal static string POLICY_WIFI_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_COLUMN_SECURITY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_COLUMN_SECURITY", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_COLUMN_SSID {
            get {
                return ResourceManager.GetString("POLICY_WIFI_COLUMN_SSID", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_EXPLAIN_QUAVILOR {
            get {
                return ResourceManager.GetString("POLICY_WIFI_EXPLAIN_QUAVILOR", resourceCulture);
            }
        }

        internal static string POLICY_WIFI_MCCMNCPairSetting_COLUMNHEADER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_MCCMNCPairSetting_COLUMNHEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_MCCMNCPairSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_MCCMNCPairSetting_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_MCCMNCPairStringSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_MCCMNCPairStringSetting_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_MCCMNCPairStringSetting_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_MCCMNCPairStringSetting_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_NAIRealmNameSetting_COLUMNHEADER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_NAIRealmNameSetting_COLUMNHEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_NAIRealmNameSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_NAIRealmNameSetting_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_NAIRealmNameStringSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_NAIRealmNameStringSetting_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_NAIRealmNameStringSetting_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_NAIRealmNameStringSetting_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_RoamingConsortiumOISetting_COLUMNHEADER {
            get {
                return ResourceManager.GetString("POLICY_WIFI_RoamingConsortiumOISetting_COLUMNHEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_RoamingConsortiumOISetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_RoamingConsortiumOISetting_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_RoamingStringSetting_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_RoamingStringSetting_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_RoamingStringSetting_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_RoamingStringSetting_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowAutomaticConnectionToWifi_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowOpenWifiAp_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowOpenWifiAp_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowOpenWifiAp_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowOpenWifiAp_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowOpenWifiAp_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowOpenWifiAp_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowOpenWifiAp_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowOpenWifiAp_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserPolicyChanges_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserPolicyChanges_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserPolicyChanges_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserPolicyChanges_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserPolicyChanges_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserPolicyChanges_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserPolicyChanges_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserPolicyChanges_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserProfiles_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserProfiles_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserProfiles_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserProfiles_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserProfiles_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserProfiles_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowUserProfiles_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowUserProfiles_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiApSettingUserModification_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiStateChange_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiStateChange_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiStateChange_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiStateChange_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiStateChange_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiStateChange_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_AllowWifiStateChange_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_AllowWifiStateChange_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_CallingCaptureEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_CallingCaptureEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_CallingCaptureEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_CallingCaptureEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_CallingCaptureEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_CallingCaptureEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_CallingCaptureEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_CallingCaptureEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_DataCallLoggingEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallLoggingEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_DataCallLoggingEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallLoggingEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_DataCallLoggingEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallLoggingEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_WIFI_SAFE_DataCallLoggingEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_WIFI_SAFE_DataCallLoggingEnabled_VALUE_LABEL", resourceCulture);
            }
        }
    }
}
