namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {
        
        internal static string POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_LIST_HEADER {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_LIST_HEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_FORWARDING_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_FORWARDING_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_HOST_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_HOST_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_IN_LOGIN_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_IN_LOGIN_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_IN_LOGIN_NAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_IN_LOGIN_NAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_IN_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_IN_PORT_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_OUT_LOGIN_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_OUT_LOGIN_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_OUT_LOGIN_NAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_OUT_LOGIN_NAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_OUT_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_OUT_PORT_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_IMAP_POP_SENDER_NAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_IMAP_POP_SENDER_NAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_LIST_HEADER {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_LIST_HEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_EMAIL_USE_HTML_FORMAT_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_CC_MODE_ENFORCED_DESCRIPTION {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_CC_MODE_ENFORCED_DESCRIPTION", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_CC_MODE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_CC_MODE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_CC_MODE_IGNORED_DESCRIPTION {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_CC_MODE_IGNORED_DESCRIPTION", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_CC_MODE_MAX_FAILED_ATTEMPT {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_CC_MODE_MAX_FAILED_ATTEMPT", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_CC_MODE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_CC_MODE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_CC_MODE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_CC_MODE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_ACCESS_POINT {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_ACCESS_POINT", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_MCC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_MCC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_MNC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_MNC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_PROFILE_NAME {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_EMPTY_PROFILE_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_INVALID_MCC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_INVALID_MCC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_INVALID_MNC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_ERROR_INVALID_MNC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_ACCESS_POINT {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_ACCESS_POINT", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_MCC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_MCC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_MNC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_MNC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_PROFILE_NAME {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_SETTING_PROFILE_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABEL_ENTERPRISE_BILLING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABLE_TIMA_KEY_STORE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABLE_TIMA_KEY_STORE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABLE_TIMA_KEY_STORE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABLE_TIMA_KEY_STORE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABLE_TIMA_KEY_STORE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABLE_TIMA_KEY_STORE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ENABLE_TIMA_KEY_STORE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ENABLE_TIMA_KEY_STORE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWAL_IP_TABLES_ALLOW_RULES_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWAL_IP_TABLES_ALLOW_RULES_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWAL_IP_TABLES_ALLOW_RULES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWAL_IP_TABLES_ALLOW_RULES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWAL_URL_FILTER_REPORT_ENABLED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWAL_URL_FILTER_REPORT_ENABLED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_ALLOW_RULES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_ALLOW_RULES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_ALLOW_RULES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_ALLOW_RULES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_ALLOW_RULES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_ALLOW_RULES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_DENY_RULES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REDIRECT_EXCEPTIONS_RULES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_LIST_HEADER {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_LIST_HEADER", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_LIST_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_LIST_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_REPORT_ENABLED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_REPORT_ENABLED_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_REPORT_ENABLED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_REPORT_ENABLED_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_FIREWALL_URL_FILTER_REPORT_ENABLED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_FIREWALL_URL_FILTER_REPORT_ENABLED_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_ODE_TRUEST_BOOT_VERIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_AUTO_LOCK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_AUTO_LOCK_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_AUTO_LOCK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_AUTO_LOCK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_AUTO_LOCK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_AUTO_LOCK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_AUTO_LOCK_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_AUTO_LOCK_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_FORBIDDEN_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_HISTORY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_HISTORY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_HISTORY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_HISTORY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_HISTORY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_HISTORY_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_HISTORY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_HISTORY_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_AGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_AGE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_AGE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_AGE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_AGE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_AGE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_AGE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_AGE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_TITLE", resourceCulture);
            }
        }
    }
}
