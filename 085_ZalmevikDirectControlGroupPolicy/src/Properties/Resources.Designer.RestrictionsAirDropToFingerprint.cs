namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    
    
    internal partial class Resources {
        
        internal static string POLICY_RESTRICTIONS_ALLOW_AIR_DROP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIR_DROP_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_AIRDROP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIRDROP_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_AIRDROP_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIRDROP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_AIRDROP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIRDROP_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_AIRDROP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIRDROP_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_CELLULAR_DATA_MODIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APP_REMOVAL_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_USER_GENERATED_CONTENT_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ASSISTANT_WHILE_LOCKED_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EROTICA_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_BOOK_STORE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CAMERA_CAMERA_USE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CAMERA_CAMERA_USE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CAMERA_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CAMERA_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CAMERA_FACETIME {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CAMERA_FACETIME", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CAMERA_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CAMERA_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CAMERA_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CAMERA_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CD_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CD_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CD_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CHAT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CHAT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CHAT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CHAT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CHAT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CHAT_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_RESTRICTIONS_ALLOW_CHAT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CHAT_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_DOCUMENT_SYNC_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CLOUD_KEYCHAIN_SYNC_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_CONFIGURATION_PROFILE_INSTALLATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DIAGNOSTIC_SUBMISSION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVD_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVD_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVD_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVDRAM_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVDRAM_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVDRAM_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVDRAM_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVDRAM_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVDRAM_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_DVDRAM_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_DVDRAM_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXPLICIT_CONTENT_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FIND_MY_FRIENDS_MODIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_FINGERPRINT_FOR_UNLOCK_EXPLAIN", resourceCulture);
            }
        }
    }
}
