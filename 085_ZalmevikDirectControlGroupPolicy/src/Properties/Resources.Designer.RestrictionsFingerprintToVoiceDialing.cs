#pragma warning disable 1591

namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties
{
    internal partial class Resources {
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_GAME_CENTER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_HOST_PAIRING_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_IN_APP_PURCHASE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INSTALL_APPS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ITUNES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ITUNES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ITUNES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ITUNES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ITUNES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ITUNES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ITUNES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ITUNES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_CONTROL_CENTER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_NOTIFICATIONS_VIEW_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_TODAY_VIEW_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_LOCK_SCREEN_WIFI_MODIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_OTAPKI_UPDATES_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL_CD {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL_CD", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL_DVD {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL_DVD", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_1 {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_1", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_2 {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_2", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_3 {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_3", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_AUTOFILL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_AUTOFILL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_FRAUD_WARNINGL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_FRAUD_WARNINGL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_JAVASCRIPT {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_JAVASCRIPT", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_POPUPS {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_POPUPS", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_PROPERTIES_TITLE", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
