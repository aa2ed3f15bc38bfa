namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {
        internal static string POLICY_IOS_PER_APP_VPN_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_VPN_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_PER_APP_VPN_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_VPN_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_PER_APP_VPN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_VPN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_PER_APP_VPN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_VPN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_PER_APP_VPN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_VPN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_PER_APP_VPN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_VPN_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_VPN_DOMAIN_DUPLICATED_ACROSS_PROFILE_MSG {
            get {
                return ResourceManager.GetString("POLICY_IOS_VPN_DOMAIN_DUPLICATED_ACROSS_PROFILE_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_VPN_DOMAIN_DUPLICATED_MSG {
            get {
                return ResourceManager.GetString("POLICY_IOS_VPN_DOMAIN_DUPLICATED_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_ALLOW_MOVE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_ALLOW_MOVE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_ALLOW_MOVE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_ALLOW_MOVE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_ALLOW_MOVE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_ALLOW_MOVE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_ALLOW_MOVE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_ALLOW_MOVE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_CACHE_CLEAR_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_CACHE_CLEAR_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_CACHE_CLEAR_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_CACHE_CLEAR_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_CACHE_CLEAR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_CACHE_CLEAR_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_CACHE_CLEAR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_CACHE_CLEAR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_CACHE_CLEAR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_CACHE_CLEAR_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_CACHE_CLEAR_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_CACHE_CLEAR_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_DATA_CLEAR_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_DATA_CLEAR_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_DATA_CLEAR_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_DATA_CLEAR_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_DATA_CLEAR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_DATA_CLEAR_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_DATA_CLEAR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_DATA_CLEAR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_DATA_CLEAR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_DATA_CLEAR_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_DATA_CLEAR_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_DATA_CLEAR_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIS_COLUMN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIS_COLUMN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APP_WHITELIST_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APP_WHITELIST_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_LIST_HEADER {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_LIST_HEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_APPLICATION_INSTALL_CANTAINER_APP_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ATTESTATION_VERIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ATTESTATION_VERIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ATTESTATION_VERIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ATTESTATION_VERIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ATTESTATION_VERIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ATTESTATION_VERIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ATTESTATION_VERIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ATTESTATION_VERIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_AUDIT_LOG_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_AUDIT_LOG_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_AUDIT_LOG_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_AUDIT_LOG_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_AUDIT_LOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_AUDIT_LOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_AUDIT_LOG_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_AUDIT_LOG_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_AUTO_FILL_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_AUTO_FILL_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_AUTO_FILL_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_AUTO_FILL_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_AUTO_FILL_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_AUTO_FILL_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_AUTO_FILL_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_AUTO_FILL_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_COOKIES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_COOKIES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_COOKIES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_COOKIES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_COOKIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_COOKIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_COOKIES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_COOKIES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_JAVA_SCRIPT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_JAVA_SCRIPT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_JAVA_SCRIPT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_JAVA_SCRIPT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_JAVA_SCRIPT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_JAVA_SCRIPT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_JAVA_SCRIPT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_JAVA_SCRIPT_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_POPUPS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_POPUPS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_POPUPS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_POPUPS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_POPUPS_VALUE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_POPUPS_VALUE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_POPUPS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_POPUPS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_SMARTCARD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_SMARTCARD_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_SMARTCARD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_SMARTCARD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_SMARTCARD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_SMARTCARD_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_BROWSER_SMARTCARD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_BROWSER_SMARTCARD_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CERTIFICATE_VALIDATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CERTIFICATE_VALIDATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CERTIFICATE_VALIDATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CERTIFICATE_VALIDATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CERTIFICATE_VALIDATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CERTIFICATE_VALIDATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CERTIFICATE_VALIDATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CERTIFICATE_VALIDATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_CREATE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_CREATE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_CREATE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_CREATE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_CREATE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_CREATE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_CREATE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_CREATE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TWO_FACTOR_AUTHENTICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TYPE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TYPE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TYPE_FULL_FEATURE_CONTAINER {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TYPE_FULL_FEATURE_CONTAINER", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TYPE_LIGHTWEIGHT_CONTAINER {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TYPE_LIGHTWEIGHT_CONTAINER", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TYPE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TYPE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TYPE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TYPE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_CONTAINER_TYPE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_CONTAINER_TYPE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_EXPLAIN", resourceCulture);
            }
        }
    }
}
