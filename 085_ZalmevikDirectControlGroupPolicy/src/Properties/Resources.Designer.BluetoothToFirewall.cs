namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {

        internal static string POLICY_BLUETOOTH_VALIDATE_PERMISSION_STATE_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_VALIDATE_PERMISSION_STATE_DUPLICATE", resourceCulture);
            }
        }

        internal static string POLICY_BLUETOOTHUUID_ALLOW {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTHUUID_ALLOW", resourceCulture);
            }
        }

        internal static string POLICY_BLUETOOTHUUID_DENY {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTHUUID_DENY", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_DEFAULT_NAME {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_DEFAULT_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_DIALOG_BUTTON_ADVANCED {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_DIALOG_BUTTON_ADVANCED", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_DIALOG_BUTTON_BASIC {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_DIALOG_BUTTON_BASIC", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_DIALOG_PRINCIPAL_URL_LOST_WARNING {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_DIALOG_PRINCIPAL_URL_LOST_WARNING", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CALENDAR_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_CALENDAR_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_ADVANCED_PASSCODE {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_ADVANCED_PASSCODE", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_APPLICATION {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_APPLICATION", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_BLUETOOTH {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_BLUETOOTH", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_BROWSER {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_BROWSER", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_CONTAINER_ACCOUNT {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_CONTAINER_ACCOUNT", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_DEVICE_INVENTORY {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_DEVICE_INVENTORY", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_DEVICEINVENTORY {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_DEVICEINVENTORY", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_EMAIL {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_EMAIL", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_FIREWALL {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_FIREWALL", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_IOS {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_IOS", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_IOS_KIOSK {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_IOS_KIOSK", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_KNOX_APPMGMT {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_KNOX_APPMGMT", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_KNOX_SDK_DEMO {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_KNOX_SDK_DEMO", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_KNOX_VAULT {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_KNOX_VAULT", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_OSX {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_OSX", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_OSX_AND_IOS {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_OSX_AND_IOS", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_PASSCODE {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_PASSCODE", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_RESTRICTION {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_RESTRICTION", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_RESTRICTIONS {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_RESTRICTIONS", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_RESTRICTIONS_APPLICATIONS {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_RESTRICTIONS_APPLICATIONS", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_RESTRICTIONS_MEDIA {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_RESTRICTIONS_MEDIA", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_RESTRICTIONS_PREFERENCES {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_RESTRICTIONS_PREFERENCES", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_ROAMING {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_ROAMING", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_ROOT {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_ROOT", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_QUAVILOR_KNOX {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_QUAVILOR_KNOX", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_QUAVILOR_SAFE {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_QUAVILOR_SAFE", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_QUAVILOR_SAFE_KIOSK_MODE {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_QUAVILOR_SAFE_KIOSK_MODE", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_SECURITY {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_SECURITY", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_TOUCHDOWN {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_TOUCHDOWN", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_VPN {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_VPN", resourceCulture);
            }
        }
        
        internal static string POLICY_CATEGORY_WIFI {
            get {
                return ResourceManager.GetString("POLICY_CATEGORY_WIFI", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_DEFAULT_NAME {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_DEFAULT_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CONTACTS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_CONTACTS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_COLUMN_PREF_DOMAIN {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_COLUMN_PREF_DOMAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_VALIDATE_PLIST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_VALIDATE_PLIST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_VALIDATE_PLIST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_VALIDATE_PLIST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_VALIDATE_PREF_DOMAIN_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_VALIDATE_PREF_DOMAIN_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_VALIDATE_PREF_DOMAIN_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_VALIDATE_PREF_DOMAIN_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_CUSTOM_SETTINGS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_CUSTOM_SETTINGS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_EMAIL_IMAP_POP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_EMAIL_IMAP_POP_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_EMAIL_IMAP_POP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_EMAIL_IMAP_POP_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_EMAIL_IMAP_POP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_EMAIL_IMAP_POP_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_EMAIL_VALIDATE_EMAIL_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_EMAIL_VALIDATE_EMAIL_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_EMAIL_VALIDATE_EMAIL_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_EMAIL_VALIDATE_EMAIL_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_EMAIL_VALIDATE_EMAIL_INVALID {
            get {
                return ResourceManager.GetString("POLICY_EMAIL_VALIDATE_EMAIL_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEBUG_LOGGING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEBUG_LOGGING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEBUG_LOGGING_LABEL {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEBUG_LOGGING_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEBUG_LOGGING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEBUG_LOGGING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEBUG_LOGGING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEBUG_LOGGING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEVICE {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEVICE", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEVICE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEVICE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEVICE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEVICE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_ENCRYPT_DEVICE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_ENCRYPT_DEVICE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_COLUMN_HOST {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_COLUMN_HOST", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_COLUMN_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_EXPLAIN_QUAVILOR_KNOX {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_EXPLAIN_QUAVILOR_KNOX", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_EXPLAIN_QUAVILOR_SAFE {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_EXPLAIN_QUAVILOR_SAFE", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_EXPLAIN_TOUCHDOWN {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_EXPLAIN_TOUCHDOWN", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_HOST_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_HOST_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_NAME_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_NAME_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_SIGNATURE_INVALID {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_SIGNATURE_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALIDATE_USERNAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALIDATE_USERNAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_EXCHANGE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_EXCHANGE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_HOSTNAME {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_HOSTNAME", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_NETWORKINTERFACE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_NETWORKINTERFACE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_PORT {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_PORT", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_PORTLOCATION {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_PORTLOCATION", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_DENY_COLUMN_HOSTNAME {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_DENY_COLUMN_HOSTNAME", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_DENY_COLUMN_NETWORKINTERFACE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_DENY_COLUMN_NETWORKINTERFACE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_DENY_COLUMN_PORT {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_DENY_COLUMN_PORT", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_DENY_COLUMN_PORTLOCATION {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_DENY_COLUMN_PORTLOCATION", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_Redirect_COLUMN_IP_ADDRESS {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_Redirect_COLUMN_IP_ADDRESS", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_Redirect_COLUMN_PORT {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_Redirect_COLUMN_PORT", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_HOSTNAME {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_HOSTNAME", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PORT {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PORT", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PROXY_IP {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PROXY_IP", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PROXY_PORT {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PROXY_PORT", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_HOST_PORT_INVALID {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_HOST_PORT_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_PORT_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_PORT_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_IP_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_IP_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_IPADDRESS_INVALID {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_IPADDRESS_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_PACKAGE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_PACKAGE_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_IPTABLES_VALIDATE_REDIRECT_IPADDRESS_INVALID {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_IPTABLES_VALIDATE_REDIRECT_IPADDRESS_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesAllowRules_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesAllowRules_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesAllowRules_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesAllowRules_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesAllowRules_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesAllowRules_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesAllowRules_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesAllowRules_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesAllowRules_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesAllowRules_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesDenyRules_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesDenyRules_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesDenyRules_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesDenyRules_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesDenyRules_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesDenyRules_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesDenyRules_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesDenyRules_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesDenyRules_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesDenyRules_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesProxyRules_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesProxyRules_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesProxyRules_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesProxyRules_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesProxyRules_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesProxyRules_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesProxyRules_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesProxyRules_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_EXPLAIN", resourceCulture);
            }
        }
    }
}
