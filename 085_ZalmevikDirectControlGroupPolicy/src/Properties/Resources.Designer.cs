namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }
        ///<summary>
        ///  Returns the cached ResourceManager instance used by this class.
        ///</summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        ///<summary>
        ///  Overrides the current thread's CurrentUICulture property for all
        ///  resource lookups using this strongly typed resource class.
        ///</summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ERROR_EMPTY_CONTEXT {
            get {
                return ResourceManager.GetString("ERROR_EMPTY_CONTEXT", resourceCulture);
            }
        }
        
        internal static string FILE_FILTER_ALL {
            get {
                return ResourceManager.GetString("FILE_FILTER_ALL", resourceCulture);
            }
        }

        internal static string FILE_FILTER_CERTIFICATE {
            get {
                return ResourceManager.GetString("FILE_FILTER_CERTIFICATE", resourceCulture);
            }
        }

        internal static string FILE_FILTER_PLIST {
            get {
                return ResourceManager.GetString("FILE_FILTER_PLIST", resourceCulture);
            }
        }

        internal static string INVALID_TEMPLATE_MSG_FORMAT {
            get {
                return ResourceManager.GetString("INVALID_TEMPLATE_MSG_FORMAT", resourceCulture);
            }
        }
        
        internal static string LIST_COLUMN_VALUE {
            get {
                return ResourceManager.GetString("LIST_COLUMN_VALUE", resourceCulture);
            }
        }
        
        internal static string OPTION_AMS_FLAG_ALL {
            get {
                return ResourceManager.GetString("OPTION_AMS_FLAG_ALL", resourceCulture);
            }
        }
        
        internal static string OPTION_AMS_FLAG_DENIAL_ONLY {
            get {
                return ResourceManager.GetString("OPTION_AMS_FLAG_DENIAL_ONLY", resourceCulture);
            }
        }
        
        internal static string OPTION_AMS_FLAG_NONE {
            get {
                return ResourceManager.GetString("OPTION_AMS_FLAG_NONE", resourceCulture);
            }
        }
        
        internal static string OPTION_TIME_1_HOUR {
            get {
                return ResourceManager.GetString("OPTION_TIME_1_HOUR", resourceCulture);
            }
        }
        
        internal static string OPTION_TIME_1_MINUTE {
            get {
                return ResourceManager.GetString("OPTION_TIME_1_MINUTE", resourceCulture);
            }
        }
        
        internal static string OPTION_TIME_15_MINUTES {
            get {
                return ResourceManager.GetString("OPTION_TIME_15_MINUTES", resourceCulture);
            }
        }
        
        internal static string OPTION_TIME_4_HOURS {
            get {
                return ResourceManager.GetString("OPTION_TIME_4_HOURS", resourceCulture);
            }
        }
        
        internal static string OPTION_TIME_5_MINUTES {
            get {
                return ResourceManager.GetString("OPTION_TIME_5_MINUTES", resourceCulture);
            }
        }
        
        internal static string OPTION_TIME_IMMEDIATELY {
            get {
                return ResourceManager.GetString("OPTION_TIME_IMMEDIATELY", resourceCulture);
            }
        }
        
        internal static string OPTION_VPN_MODE_FIPS_MODE {
            get {
                return ResourceManager.GetString("OPTION_VPN_MODE_FIPS_MODE", resourceCulture);
            }
        }
        
        internal static string OPTION_VPN_MODE_NONFIPS_MODE {
            get {
                return ResourceManager.GetString("OPTION_VPN_MODE_NONFIPS_MODE", resourceCulture);
            }
        }

        internal static string PLUGIN_NUMERIC_PANEL_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("PLUGIN_NUMERIC_PANEL_ERROR_MESSAGE", resourceCulture);
            }
        }

        internal static string POLICY_ACCOUNT_COLUMN_HOST {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_COLUMN_HOST", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_COLUMN_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_HOST_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_HOST_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_DISPLAYNAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_DISPLAYNAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_EMAIL_INVALID {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_EMAIL_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_EMPTY_PRINCIPLE_URL {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_EMPTY_PRINCIPLE_URL", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_NAME_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_NAME_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_NAME_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_ACCOUNT_VALIDATE_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_PORT_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_ACCOUNT_VALIDATE_PRINCIPAL_INVALID {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_PRINCIPAL_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_ACCOUNT_VALIDATE_PRINCIPAL_INVALID_PROTOCOL {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_PRINCIPAL_INVALID_PROTOCOL", resourceCulture);
            }
        }
        
        internal static string POLICY_ACCOUNT_VALIDATE_USERNAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_USERNAME_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_ACCOUNT_VALIDATE_USERNAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_VALIDATE_USERNAME_INVALID", resourceCulture);
            }
        }

        internal static string POLICY_ACCOUNT_WITH_WILD_CHAR_VALID_FAILED_MSG {
            get {
                return ResourceManager.GetString("POLICY_ACCOUNT_WITH_WILD_CHAR_VALID_FAILED_MSG", resourceCulture);
            }
        }

        internal static string POLICY_APN_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APN_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_COLNM_APN {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_COLNM_APN", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_COLNM_PROFILE {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_COLNM_PROFILE", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_APN_DUPLICATED {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_APN_DUPLICATED", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_APN_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_APN_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_MCC_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_MCC_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_MCC_INVALID {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_MCC_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_MNC_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_MNC_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_MNC_INVALID {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_MNC_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_PROFILE_DUPLICATED {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_PROFILE_DUPLICATED", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_DIALOG_VALIDATE_PROFILE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APN_DIALOG_VALIDATE_PROFILE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APN_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APN_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_PROPERTIE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APN_PROPERTIE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APN_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_ALLOW {
            get {
                return ResourceManager.GetString("POLICY_APP_ALLOW", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_DISABLE {
            get {
                return ResourceManager.GetString("POLICY_APP_DISABLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_DISALLOW {
            get {
                return ResourceManager.GetString("POLICY_APP_DISALLOW", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_ENABLE {
            get {
                return ResourceManager.GetString("POLICY_APP_ENABLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_COLUMN_CHECK_STATUS {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_COLUMN_CHECK_STATUS", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_COLUMN_PACKAGE_NAME {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_COLUMN_PACKAGE_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_REVOCATION_CHECK_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APP_REVOCATION_CHECK_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_VALIDATE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APP_VALIDATE_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APP_VALIDATE_SIGNATURE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APP_VALIDATE_SIGNATURE_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_APPICATION_SAFE_PermissionBlackList_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_APPICATION_SAFE_PermissionBlackList_VALUE_FIELD", resourceCulture);
            }
        }

        internal static string POLICY_APPICATION_SAFE_PermissionWhiteList_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_APPICATION_SAFE_PermissionWhiteList_VALUE_FIELD", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_COLUMN_ALLOW {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_COLUMN_ALLOW", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_COLUMN_NAME_OR_SIG {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_COLUMN_NAME_OR_SIG", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_COLUMN_PACKAGE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_COLUMN_PACKAGE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_COLUMN_PERMISSION {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_COLUMN_PERMISSION", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_KNOX_AddHomeShortcut_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_KNOX_AddHomeShortcut_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_KNOX_AddHomeShortcut_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_KNOX_AddHomeShortcut_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_KNOX_AddHomeShortcut_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_KNOX_AddHomeShortcut_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_KNOX_AddHomeShortcut_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_KNOX_AddHomeShortcut_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_KNOX_AddHomeShortcut_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_KNOX_AddHomeShortcut_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_KNOX_AddHomeShortcut_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_KNOX_AddHomeShortcut_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AddHomeShortcut_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AddHomeShortcut_CHECK_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AddHomeShortcut_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AddHomeShortcut_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AddHomeShortcut_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AddHomeShortcut_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AddHomeShortcut_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AddHomeShortcut_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AddHomeShortcut_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AddHomeShortcut_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AddHomeShortcut_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AddHomeShortcut_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ApplicationIcon_COLUMN_LAUNCHER {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ApplicationIcon_COLUMN_LAUNCHER", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ApplicationIcon_COLUMN_PACKAGE_NAME {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ApplicationIcon_COLUMN_PACKAGE_NAME", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_CHECK_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_COLUMN_PACKAGE_NAME {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_COLUMN_PACKAGE_NAME", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_FIELD", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_AppPermissionBlackList_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ChangeApplicationIcon_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ChangeApplicationIcon_CHECK_EMTPY", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ChangeApplicationIcon_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ChangeApplicationIcon_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ChangeApplicationIcon_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ChangeApplicationIcon_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ChangeApplicationIcon_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ChangeApplicationIcon_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ChangeApplicationIcon_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ChangeApplicationIcon_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_ChangeApplicationIcon_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_ChangeApplicationIcon_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_DeleteHomeShortcut_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_DeleteHomeShortcut_CHECK_EMTPY", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_DeleteHomeShortcut_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_DeleteHomeShortcut_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_DeleteHomeShortcut_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_DeleteHomeShortcut_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_DeleteHomeShortcut_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_DeleteHomeShortcut_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_DeleteHomeShortcut_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_DeleteHomeShortcut_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_DeleteHomeShortcut_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_DeleteHomeShortcut_VALUE_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_HomeShortcut_COLUMN_LAUNCHER {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_HomeShortcut_COLUMN_LAUNCHER", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_HomeShortcut_COLUMN_PACKAGE_NAME {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_HomeShortcut_COLUMN_PACKAGE_NAME", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_VALIDATE_FILE_SIZE_TOO_LARGE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_VALIDATE_FILE_SIZE_TOO_LARGE", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_VALIDATE_ICON_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_VALIDATE_ICON_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_SAFE_VALIDATE_PACKAGE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_SAFE_VALIDATE_PACKAGE_NAME_EMPTY", resourceCulture);
            }
        }

        internal static string POLICY_APPLICATION_VALIDATE_APPLICATION_SIGNATURE_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_APPLICATION_SIGNATURE_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_LAUNCHER_INVALID {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_LAUNCHER_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGE_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGE_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGE_LAUNCHER_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGE_LAUNCHER_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGE_NO_ALL_APP {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGE_NO_ALL_APP", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGES_CONTRADICTED {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGES_CONTRADICTED", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PACKAGES_INVALID {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PACKAGES_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PERMISSION_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PERMISSION_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PERMISSION_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PERMISSION_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_APPLICATION_VALIDATE_PERMISSION_STATE_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_APPLICATION_VALIDATE_PERMISSION_STATE_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_ALLOW {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_ALLOW", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_COLUMN_ALLOW {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_COLUMN_ALLOW", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_COLUMN_DEVICE {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_COLUMN_DEVICE", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_COLUMN_ENABLE {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_COLUMN_ENABLE", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_COLUMN_PROFILE {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_COLUMN_PROFILE", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_COLUMN_UUID {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_COLUMN_UUID", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_DENY {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_DENY", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_DISABLE {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_DISABLE", resourceCulture);
            }
        }
        
        internal static string POLICY_BLUETOOTH_ENABLE {
            get {
                return ResourceManager.GetString("POLICY_BLUETOOTH_ENABLE", resourceCulture);
            }
        }
    }
}
