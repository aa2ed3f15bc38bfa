namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {

        internal static string POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRedirectExceptionsRules_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRerouteRules_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRerouteRules_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRerouteRules_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRerouteRules_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRerouteRules_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRerouteRules_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRerouteRules_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRerouteRules_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_IptablesRerouteRules_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_IptablesRerouteRules_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_NetworkForMarket_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_NetworkForMarket_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_NetworkForMarket_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_NetworkForMarket_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_NetworkForMarket_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_NetworkForMarket_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_NetworkForMarket_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_NetworkForMarket_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_CHECK_EMTPY", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterList_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterList_VALUE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterReportEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterReportEnabled_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterReportEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterReportEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterReportEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterReportEnabled_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_SAFE_URLFilterReportEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_SAFE_URLFilterReportEnabled_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_VALIDATE_URL_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_VALIDATE_URL_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_FIREWALL_VALIDATE_URL_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_FIREWALL_VALIDATE_URL_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_EMPTY_SERVER_MSG {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_EMPTY_SERVER_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_INVALID_SERVER_MSG {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_INVALID_SERVER_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_INVALID_URL_MSG {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_INVALID_URL_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_BYPASS {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_BYPASS", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_CONNECTION {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_CONNECTION", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_PASSWORD {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_PASSWORD", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_PORT {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_PORT", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_SERVER {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_SERVER", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_TYPE {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_TYPE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_URL {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_URL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_VALUE_USER {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_VALUE_USER", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_HTTP_PROXY_WRONG_URL_MSG {
            get {
                return ResourceManager.GetString("POLICY_IOS_HTTP_PROXY_WRONG_URL_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ASSISTIVE_TOUCH_SETTINGS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_INVERT_COLOR_SETTINGS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ALLOW_ZOOM_SETTINGS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_AUTO_LOCK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_RINGER_SWITCH_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_ROTATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_SLEEP_WAKE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_DISABLE_VOLUME_BUTTON_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ASSISTIVE_TOUCH_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_INVERT_COLOR_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_MONO_AUDIO_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_SPEAK_SELECTION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_VOICE_OVER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_LABEL {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_ENABLE_ZOOM_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_PROPERTIES {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_PROPERTIES", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_TEMPLATE_PACKAGE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_TEMPLATE_PACKAGE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE1 {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE1", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE2 {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE2", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_KIOSK_MODE_VALIDATE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_IOS_KIOSK_MODE_VALIDATE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_IOS_PER_APP_DIALOG_WARNING_SWITCH_TYPE {
            get {
                return ResourceManager.GetString("POLICY_IOS_PER_APP_DIALOG_WARNING_SWITCH_TYPE", resourceCulture);
            }
        }
    }
}
