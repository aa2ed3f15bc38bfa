namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    
    
    internal partial class Resources {
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_FAIL_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_FAIL_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_FAIL_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_FAIL_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_FAIL_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_FAIL_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_FAIL_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_FAIL_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_NUM_SEQ_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_NUM_SEQ_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_NUM_SEQ_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_NUM_SEQ_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_NUM_SEQ_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_NUM_SEQ_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MAX_NUM_SEQ_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MAX_NUM_SEQ_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_FINGERPRINT {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_FINGERPRINT", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_PATTERN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_PATTERN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_PIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_PIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_UNDEFINED {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_UNDEFINED", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_VALUES_ALPHANUMERIC {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_VALUES_ALPHANUMERIC", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_PIN_QUALITY_VALUES_COMPLEX {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_PIN_QUALITY_VALUES_COMPLEX", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_VISIBILITY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_VISIBILITY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_VISIBILITY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_VISIBILITY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_VISIBILITY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_VISIBILITY_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PASSWD_VISIBILITY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PASSWD_VISIBILITY_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_DIALOG_WARNING_SWITCH_TYPE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_DIALOG_WARNING_SWITCH_TYPE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_EMPTY_ITEM_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_EMPTY_ITEM_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_INVALID_ITEM_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_INVALID_ITEM_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_VPN_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_VPN_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_VPN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_VPN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_VPN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_VPN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_VPN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_VPN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_APP_VPN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_APP_VPN_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_DEVICE_APP_INVALID_ITEM_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_DEVICE_APP_INVALID_ITEM_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_DEVICE_APP_VPN_DIALOG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_DEVICE_APP_VPN_DIALOG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_DEVICE_APP_VPN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_DEVICE_APP_VPN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_DEVICE_APP_VPN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_DEVICE_APP_VPN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_DEVICE_APP_VPN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_DEVICE_APP_VPN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_PER_DEVICE_APP_VPN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_PER_DEVICE_APP_VPN_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_ENABLED {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_ENABLED", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_CHANGE_DATA_SYNC_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_CAPTURE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_CAPTURE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_ALLOW_SHARE_LIST_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_RESTRICTION_USE_SECURE_KEYPAD_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_SYNC_APP_DATA_ENABLED {
            get {
                return ResourceManager.GetString("POLICY_KNOX_SYNC_APP_DATA_ENABLED", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_SYNC_APP_DATA_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_SYNC_APP_DATA_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_SYNC_APP_DATA_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_SYNC_APP_DATA_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_SYNC_APP_DATA_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_SYNC_APP_DATA_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_AUTO_LOCK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_AUTO_LOCK_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_AUTO_LOCK_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_AUTO_LOCK_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_AUTO_LOCK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_AUTO_LOCK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_AUTO_LOCK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_AUTO_LOCK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_ENABLE_KNOX_VAULT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_HOST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_HOST_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_HOST_INVALID_HOST {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_HOST_INVALID_HOST", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_HOST_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_HOST_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_HOST_MSG_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_HOST_MSG_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_HOST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_HOST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_HOST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_HOST_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_PORT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_PORT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_PORT_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_PORT_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_PORT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_PORT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_EXCHANGE_PORT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_EXCHANGE_PORT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_FORGOTTEN_PASSWORD_RESET_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_LABEL", resourceCulture);
            }
        }
    }
}
