namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zalmevik Cloud Management extension for Active Directory Users and Computers.
        /// </summary>
        internal static string ABOUT_DESCRIPTION {
            get {
                return ResourceManager.GetString("ABOUT_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activated.
        /// </summary>
        internal static string ACTIVATED {
            get {
                return ResourceManager.GetString("ACTIVATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to disable single sign-on on the selected devices?.
        /// </summary>
        internal static string ASK_DISABLE_SSO_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_DISABLE_SSO_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to disable single sign-on on {0}?.
        /// </summary>
        internal static string ASK_DISABLE_SSO_ONE {
            get {
                return ResourceManager.GetString("ASK_DISABLE_SSO_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create a Knox container on the selected device(s)?.
        /// </summary>
        internal static string ASK_KNOX_CONTAINER_CREATE {
            get {
                return ResourceManager.GetString("ASK_KNOX_CONTAINER_CREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove the Knox container from the selected device(s)?.
        /// </summary>
        internal static string ASK_KNOX_CONTAINER_REMOVE {
            get {
                return ResourceManager.GetString("ASK_KNOX_CONTAINER_REMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ask the user of the selected device(s) to authenticate again?.
        /// </summary>
        internal static string ASK_KNOX_REAUTHENTICATION {
            get {
                return ResourceManager.GetString("ASK_KNOX_REAUTHENTICATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset the Knox container password of the selected device(s)?.
        /// </summary>
        internal static string ASK_KNOX_RESETCONTAINERPASSWORD {
            get {
                return ResourceManager.GetString("ASK_KNOX_RESETCONTAINERPASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to power off the selected devices?.
        /// </summary>
        internal static string ASK_POWER_OFF_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_POWER_OFF_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to power off {0}?.
        /// </summary>
        internal static string ASK_POWSER_OFF_ONE {
            get {
                return ResourceManager.GetString("ASK_POWSER_OFF_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reapply the policies on the selected devices?.
        /// </summary>
        internal static string ASK_REAPPLY_POLICIES_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_REAPPLY_POLICIES_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reapply the policies on {0}?.
        /// </summary>
        internal static string ASK_REAPPLY_POLICIES_ONE {
            get {
                return ResourceManager.GetString("ASK_REAPPLY_POLICIES_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to wipe the selected devices?.
        /// </summary>
        internal static string ASK_REMOTE_WIPE_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_REMOTE_WIPE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to wipe {0}?.
        /// </summary>
        internal static string ASK_REMOTE_WIPE_ONE {
            get {
                return ResourceManager.GetString("ASK_REMOTE_WIPE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to remove the profile from the selected devices?.
        /// </summary>
        internal static string ASK_REMOVE_PROFILE_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_REMOVE_PROFILE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to remove the profile from {0}?.
        /// </summary>
        internal static string ASK_REMOVE_PROFILE_ONE {
            get {
                return ResourceManager.GetString("ASK_REMOVE_PROFILE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reset the call counts of {0}?.
        /// </summary>
        internal static string ASK_RESET_CALL_COUNTS_ONE {
            get {
                return ResourceManager.GetString("ASK_RESET_CALL_COUNTS_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reset the call counts of the selected devices?.
        /// </summary>
        internal static string ASK_RESET_CALL_COUNT_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_RESET_CALL_COUNT_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reset the data usage of the selected devices?.
        /// </summary>
        internal static string ASK_RESET_DATA_USAGE_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_RESET_DATA_USAGE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reset the data usage of {0}?.
        /// </summary>
        internal static string ASK_RESET_DATA_USAGE_ONE {
            get {
                return ResourceManager.GetString("ASK_RESET_DATA_USAGE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to unenroll the selected devices?.
        /// </summary>
        internal static string ASK_UNENROLL_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_UNENROLL_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to unenroll {0}?.
        /// </summary>
        internal static string ASK_UNENROLL_ONE {
            get {
                return ResourceManager.GetString("ASK_UNENROLL_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to clear the passcode of the selected devices?.
        /// </summary>
        internal static string ASK_UNLOCK_MULTIPLE {
            get {
                return ResourceManager.GetString("ASK_UNLOCK_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to clear the passcode of {0}?.
        /// </summary>
        internal static string ASK_UNLOCK_ONE {
            get {
                return ResourceManager.GetString("ASK_UNLOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assigned Devices.
        /// </summary>
        internal static string ASSIGNED_DEVICES_PAGE_TITLE {
            get {
                return ResourceManager.GetString("ASSIGNED_DEVICES_PAGE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}%.
        /// </summary>
        internal static string BATTERY_LERVEL_FORMAT {
            get {
                return ResourceManager.GetString("BATTERY_LERVEL_FORMAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CDMA.
        /// </summary>
        internal static string CDMA {
            get {
                return ResourceManager.GetString("CDMA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personally owned.
        /// </summary>
        internal static string COMPANY_OWNED_FALSE {
            get {
                return ResourceManager.GetString("COMPANY_OWNED_FALSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Company owned.
        /// </summary>
        internal static string COMPANY_OWNED_TRUE {
            get {
                return ResourceManager.GetString("COMPANY_OWNED_TRUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enrolled.
        /// </summary>
        internal static string DEVICE_DISPLAY_STATE_ENROLLED {
            get {
                return ResourceManager.GetString("DEVICE_DISPLAY_STATE_ENROLLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enrolling.
        /// </summary>
        internal static string DEVICE_DISPLAY_STATE_ENROLLING {
            get {
                return ResourceManager.GetString("DEVICE_DISPLAY_STATE_ENROLLING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unenrolled.
        /// </summary>
        internal static string DEVICE_DISPLAY_STATE_UNENROLLED {
            get {
                return ResourceManager.GetString("DEVICE_DISPLAY_STATE_UNENROLLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string DEVICE_DISPLAY_STATE_UNKNOWN {
            get {
                return ResourceManager.GetString("DEVICE_DISPLAY_STATE_UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unreachable.
        /// </summary>
        internal static string DEVICE_DISPLAY_STATE_UNREACHABLE {
            get {
                return ResourceManager.GetString("DEVICE_DISPLAY_STATE_UNREACHABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed Applications.
        /// </summary>
        internal static string DEVICE_INSTALLED_APPS_PAGE_TITLE {
            get {
                return ResourceManager.GetString("DEVICE_INSTALLED_APPS_PAGE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device Properties.
        /// </summary>
        internal static string DEVICE_PROPERTY_PAGE_TITLE {
            get {
                return ResourceManager.GetString("DEVICE_PROPERTY_PAGE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group policy applied.
        /// </summary>
        internal static string DEVICE_STATE_GP_APPLIED {
            get {
                return ResourceManager.GetString("DEVICE_STATE_GP_APPLIED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Live.
        /// </summary>
        internal static string DEVICE_STATE_LIVE {
            get {
                return ResourceManager.GetString("DEVICE_STATE_LIVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Profiling.
        /// </summary>
        internal static string DEVICE_STATE_PROFILING {
            get {
                return ResourceManager.GetString("DEVICE_STATE_PROFILING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Terminated.
        /// </summary>
        internal static string DEVICE_STATE_TERMINATED {
            get {
                return ResourceManager.GetString("DEVICE_STATE_TERMINATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string DEVICE_STATE_UNKNOWN {
            get {
                return ResourceManager.GetString("DEVICE_STATE_UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send the device log to these e-mail addresses:.
        /// </summary>
        internal static string DIALOG_EMAIL_TITLE_FETCH_DEVICE_LOG {
            get {
                return ResourceManager.GetString("DIALOG_EMAIL_TITLE_FETCH_DEVICE_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send the audit log to these e-mail addresses:.
        /// </summary>
        internal static string DIALOG_EMAIL_TITLE_KNOX_FETCH_AUDIT_LOG {
            get {
                return ResourceManager.GetString("DIALOG_EMAIL_TITLE_KNOX_FETCH_AUDIT_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Device Log.
        /// </summary>
        internal static string DIALOG_TITLE_FETCH_DEVICE_LOG {
            get {
                return ResourceManager.GetString("DIALOG_TITLE_FETCH_DEVICE_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Knox Audit Log.
        /// </summary>
        internal static string DIALOG_TITLE_KNOX_FETCH_AUDIT_LOG {
            get {
                return ResourceManager.GetString("DIALOG_TITLE_KNOX_FETCH_AUDIT_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload over Wi-Fi only.
        /// </summary>
        internal static string DIALOG_WIFI_TITLE_FETCH_DEVICE_LOG {
            get {
                return ResourceManager.GetString("DIALOG_WIFI_TITLE_FETCH_DEVICE_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload over Wi-Fi only.
        /// </summary>
        internal static string DIALOG_WIFI_TITLE_KNOX_FETCH_AUDIT_LOG {
            get {
                return ResourceManager.GetString("DIALOG_WIFI_TITLE_KNOX_FETCH_AUDIT_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        internal static string DISABLED {
            get {
                return ResourceManager.GetString("DISABLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        internal static string ENABLED {
            get {
                return ResourceManager.GetString("ENABLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The computer {0} was not found..
        /// </summary>
        internal static string ERROR_COMPUTER_NOTFOUND {
            get {
                return ResourceManager.GetString("ERROR_COMPUTER_NOTFOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot get the device ID of {0}..
        /// </summary>
        internal static string ERROR_DEVICE_UUID_CANNOT_GET {
            get {
                return ResourceManager.GetString("ERROR_DEVICE_UUID_CANNOT_GET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot read the selected directory objects..
        /// </summary>
        internal static string ERROR_DSOBJECTNAMES_GETDATA {
            get {
                return ResourceManager.GetString("ERROR_DSOBJECTNAMES_GETDATA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter valid e-mail addresses, separated by commas or semicolons..
        /// </summary>
        internal static string ERROR_FETCH_DEVICE_LOG_INVALID_EMAIL {
            get {
                return ResourceManager.GetString("ERROR_FETCH_DEVICE_LOG_INVALID_EMAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch device log command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_FETCH_DEVICE_LOG_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_FETCH_DEVICE_LOG_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch device log command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_FETCH_DEVICE_LOG_ONE {
            get {
                return ResourceManager.GetString("ERROR_FETCH_DEVICE_LOG_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch device log command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_FETCH_DEVICE_LOG_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_FETCH_DEVICE_LOG_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot get the device information..
        /// </summary>
        internal static string ERROR_GET_DEVICE {
            get {
                return ResourceManager.GetString("ERROR_GET_DEVICE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot add the property pages: {0}.
        /// </summary>
        internal static string ERROR_ISHELLPROSHEETEXT_ADDPAGES {
            get {
                return ResourceManager.GetString("ERROR_ISHELLPROSHEETEXT_ADDPAGES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The create knox container command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_CREATE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_CREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The create knox container command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_CREATE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_CREATE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The create knox container command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_CREATE_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_CREATE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The create knox container command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_CREATE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_CREATE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lock knox container command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_LOCK {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lock knox container command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_LOCK_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_LOCK_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lock knox container command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_LOCK_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_LOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lock knox container command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_LOCK_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_LOCK_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove knox container command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_REMOVE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_REMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove knox container command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_REMOVE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_REMOVE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove knox container command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_REMOVE_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_REMOVE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove knox container command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_REMOVE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_REMOVE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unlock knox container command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_UNLOCK {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unlock knox container command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_UNLOCK_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_UNLOCK_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unlock knox container command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_UNLOCK_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_UNLOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unlock knox container command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_CONTAINER_UNLOCK_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_CONTAINER_UNLOCK_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter valid e-mail addresses, separated by commas or semicolons..
        /// </summary>
        internal static string ERROR_KNOX_FETCH_AUDIT_LOG_INVALID_EMAIL {
            get {
                return ResourceManager.GetString("ERROR_KNOX_FETCH_AUDIT_LOG_INVALID_EMAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch knox audit log command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_FETCH_AUDIT_LOG_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_FETCH_AUDIT_LOG_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch knox audit log command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_FETCH_AUDIT_LOG_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_FETCH_AUDIT_LOG_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch knox audit log command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_FETCH_AUDIT_LOG_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_FETCH_AUDIT_LOG_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The knox re-authentication command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_REAUTHENTICATION {
            get {
                return ResourceManager.GetString("ERROR_KNOX_REAUTHENTICATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The knox re-authentication command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_REAUTHENTICATION_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_REAUTHENTICATION_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The knox re-authentication command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_REAUTHENTICATION_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_REAUTHENTICATION_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The knox re-authentication command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_REAUTHENTICATION_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_REAUTHENTICATION_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset knox container password command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_RESETCONTAINERPASSWORD {
            get {
                return ResourceManager.GetString("ERROR_KNOX_RESETCONTAINERPASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset knox container password command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_KNOX_RESETCONTAINERPASSWORD_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_RESETCONTAINERPASSWORD_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset knox container password command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_KNOX_RESETCONTAINERPASSWORD_ONE {
            get {
                return ResourceManager.GetString("ERROR_KNOX_RESETCONTAINERPASSWORD_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset knox container password command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_KNOX_RESETCONTAINERPASSWORD_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_KNOX_RESETCONTAINERPASSWORD_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The passcode must be 6 digits..
        /// </summary>
        internal static string ERROR_OSX_REMOTE_PASSCODE_LENGTH {
            get {
                return ResourceManager.GetString("ERROR_OSX_REMOTE_PASSCODE_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The passcodes do not match..
        /// </summary>
        internal static string ERROR_OSX_REMOTE_PASSCODE_MATCH {
            get {
                return ResourceManager.GetString("ERROR_OSX_REMOTE_PASSCODE_MATCH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter a passcode..
        /// </summary>
        internal static string ERROR_OSX_REMOTE_PASSCODE_NULL {
            get {
                return ResourceManager.GetString("ERROR_OSX_REMOTE_PASSCODE_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reinstall profiles command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_REINSTALL_PROFILES {
            get {
                return ResourceManager.GetString("ERROR_REINSTALL_PROFILES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reinstall profiles command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_REINSTALL_PROFILES_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_REINSTALL_PROFILES_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reinstall profiles command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_REINSTALL_PROFILES_ONE {
            get {
                return ResourceManager.GetString("ERROR_REINSTALL_PROFILES_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reinstall profiles command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_REINSTALL_PROFILES_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_REINSTALL_PROFILES_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote lock command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_LOCK {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote lock command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_LOCK_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_LOCK_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote lock command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_REMOTE_LOCK_ONE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_LOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote lock command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_REMOTE_LOCK_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_LOCK_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ping command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_PING {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_PING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ping command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_PING_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_PING_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ping command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_REMOTE_PING_ONE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_PING_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ping command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_REMOTE_PING_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_PING_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote unlock command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_UNLOCK {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote unlock command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_UNLOCK_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_UNLOCK_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote unlock command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_REMOTE_UNLOCK_ONE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_UNLOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote unlock command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_REMOTE_UNLOCK_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_UNLOCK_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote wipe command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_WIPE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_WIPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote wipe command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_REMOTE_WIPE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_WIPE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote wipe command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_REMOTE_WIPE_ONE {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_WIPE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote wipe command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_REMOTE_WIPE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_REMOTE_WIPE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove profile command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_REMOVE_PROFILE {
            get {
                return ResourceManager.GetString("ERROR_REMOVE_PROFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove profile command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_REMOVE_PROFILE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_REMOVE_PROFILE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove profile command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_REMOVE_PROFILE_ONE {
            get {
                return ResourceManager.GetString("ERROR_REMOVE_PROFILE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove profile command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_REMOVE_PROFILE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_REMOVE_PROFILE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockout command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_LOCKOUT {
            get {
                return ResourceManager.GetString("ERROR_SAFE_LOCKOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockout command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_LOCKOUT_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_LOCKOUT_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockout command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SAFE_LOCKOUT_ONE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_LOCKOUT_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockout command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SAFE_LOCKOUT_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SAFE_LOCKOUT_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change password command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_PASSWORD_CHANGE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_PASSWORD_CHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change password command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_PASSWORD_CHANGE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_PASSWORD_CHANGE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change password command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SAFE_PASSWORD_CHANGE_ONE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_PASSWORD_CHANGE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change password command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SAFE_PASSWORD_CHANGE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SAFE_PASSWORD_CHANGE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The power off command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_POWER_OFF {
            get {
                return ResourceManager.GetString("ERROR_SAFE_POWER_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The power off command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_POWER_OFF_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_POWER_OFF_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The power off command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SAFE_POWER_OFF_ONE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_POWER_OFF_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The power off command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SAFE_POWER_OFF_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SAFE_POWER_OFF_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reboot command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_REBOOT {
            get {
                return ResourceManager.GetString("ERROR_SAFE_REBOOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reboot command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_REBOOT_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_REBOOT_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reboot command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SAFE_REBOOT_ONE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_REBOOT_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reboot command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SAFE_REBOOT_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SAFE_REBOOT_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset call counts command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_RESET_CALLS_COUNT {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_CALLS_COUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset call counts command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_RESET_CALLS_COUNT_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_CALLS_COUNT_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset call counts command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SAFE_RESET_CALLS_COUNT_ONE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_CALLS_COUNT_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset call counts command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SAFE_RESET_CALLS_COUNT_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_CALLS_COUNT_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset data usage command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_RESET_DATA_USAGE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_DATA_USAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset data usage command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SAFE_RESET_DATA_USAGE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_DATA_USAGE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset data usage command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SAFE_RESET_DATA_USAGE_ONE {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_DATA_USAGE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset data usage command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SAFE_RESET_DATA_USAGE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SAFE_RESET_DATA_USAGE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disable sso command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SSO_DISABLE {
            get {
                return ResourceManager.GetString("ERROR_SSO_DISABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disable sso command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SSO_DISABLE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SSO_DISABLE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disable sso command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SSO_DISABLE_ONE {
            get {
                return ResourceManager.GetString("ERROR_SSO_DISABLE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disable sso command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SSO_DISABLE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SSO_DISABLE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The enable sso command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_SSO_ENABLE {
            get {
                return ResourceManager.GetString("ERROR_SSO_ENABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The enable sso command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_SSO_ENABLE_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_SSO_ENABLE_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The enable sso command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_SSO_ENABLE_ONE {
            get {
                return ResourceManager.GetString("ERROR_SSO_ENABLE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The enable sso command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_SSO_ENABLE_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_SSO_ENABLE_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unenroll command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_UNENROLL {
            get {
                return ResourceManager.GetString("ERROR_UNENROLL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unenroll command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_UNENROLL_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_UNENROLL_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unenroll command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_UNENROLL_ONE {
            get {
                return ResourceManager.GetString("ERROR_UNENROLL_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unenroll command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_UNENROLL_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_UNENROLL_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update policy command could not be sent to the selected devices..
        /// </summary>
        internal static string ERROR_UPDATE_POLICY {
            get {
                return ResourceManager.GetString("ERROR_UPDATE_POLICY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update policy command could not be sent to some of the selected devices..
        /// </summary>
        internal static string ERROR_UPDATE_POLICY_MULTIPLE {
            get {
                return ResourceManager.GetString("ERROR_UPDATE_POLICY_MULTIPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update policy command could not be sent to {0}..
        /// </summary>
        internal static string ERROR_UPDATE_POLICY_ONE {
            get {
                return ResourceManager.GetString("ERROR_UPDATE_POLICY_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update policy command could not be sent to {0}: {1}.
        /// </summary>
        internal static string ERROR_UPDATE_POLICY_WITH_REASON {
            get {
                return ResourceManager.GetString("ERROR_UPDATE_POLICY_WITH_REASON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user {0} was not found..
        /// </summary>
        internal static string ERROR_USER_NOTFOUND {
            get {
                return ResourceManager.GetString("ERROR_USER_NOTFOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not available.
        /// </summary>
        internal static string FIELD_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("FIELD_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GSM.
        /// </summary>
        internal static string GSM {
            get {
                return ResourceManager.GetString("GSM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch device log command was sent to all selected devices..
        /// </summary>
        internal static string INFO_FETCH_DEVICE_LOG_ALL {
            get {
                return ResourceManager.GetString("INFO_FETCH_DEVICE_LOG_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch device log command was sent to {0}..
        /// </summary>
        internal static string INFO_FETCH_DEVICE_LOG_ONE {
            get {
                return ResourceManager.GetString("INFO_FETCH_DEVICE_LOG_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The create knox container command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_CREATE_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_CREATE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The create knox container command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_CREATE_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_CREATE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lock knox container command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_LOCK_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_LOCK_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lock knox container command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_LOCK_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_LOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove knox container command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_REMOVE_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_REMOVE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove knox container command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_REMOVE_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_REMOVE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unlock knox container command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_UNLOCK_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_UNLOCK_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unlock knox container command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_CONTAINER_UNLOCK_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_CONTAINER_UNLOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch knox audit log command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_FETCH_AUDIT_LOG_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_FETCH_AUDIT_LOG_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The fetch knox audit log command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_FETCH_AUDIT_LOG_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_FETCH_AUDIT_LOG_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The knox re-authentication command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_REAUTHENTICATION_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_REAUTHENTICATION_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The knox re-authentication command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_REAUTHENTICATION_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_REAUTHENTICATION_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset knox container password command was sent to all selected devices..
        /// </summary>
        internal static string INFO_KNOX_RESETCONTAINERPASSWORD_ALL {
            get {
                return ResourceManager.GetString("INFO_KNOX_RESETCONTAINERPASSWORD_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset knox container password command was sent to {0}..
        /// </summary>
        internal static string INFO_KNOX_RESETCONTAINERPASSWORD_ONE {
            get {
                return ResourceManager.GetString("INFO_KNOX_RESETCONTAINERPASSWORD_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reinstall profiles command was sent to all selected devices..
        /// </summary>
        internal static string INFO_REINSTALL_PROFILES_ALL {
            get {
                return ResourceManager.GetString("INFO_REINSTALL_PROFILES_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reinstall profiles command was sent to {0}..
        /// </summary>
        internal static string INFO_REINSTALL_PROFILES_ONE {
            get {
                return ResourceManager.GetString("INFO_REINSTALL_PROFILES_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote lock command was sent to all selected devices..
        /// </summary>
        internal static string INFO_REMOTE_LOCK_ALL {
            get {
                return ResourceManager.GetString("INFO_REMOTE_LOCK_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote lock command was sent to {0}..
        /// </summary>
        internal static string INFO_REMOTE_LOCK_ONE {
            get {
                return ResourceManager.GetString("INFO_REMOTE_LOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ping command was sent to all selected devices..
        /// </summary>
        internal static string INFO_REMOTE_PING_ALL {
            get {
                return ResourceManager.GetString("INFO_REMOTE_PING_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ping command was sent to {0}..
        /// </summary>
        internal static string INFO_REMOTE_PING_ONE {
            get {
                return ResourceManager.GetString("INFO_REMOTE_PING_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote unlock command was sent to all selected devices..
        /// </summary>
        internal static string INFO_REMOTE_UNLOCK_ALL {
            get {
                return ResourceManager.GetString("INFO_REMOTE_UNLOCK_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote unlock command was sent to {0}..
        /// </summary>
        internal static string INFO_REMOTE_UNLOCK_ONE {
            get {
                return ResourceManager.GetString("INFO_REMOTE_UNLOCK_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote wipe command was sent to all selected devices..
        /// </summary>
        internal static string INFO_REMOTE_WIPE_ALL {
            get {
                return ResourceManager.GetString("INFO_REMOTE_WIPE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remote wipe command was sent to {0}..
        /// </summary>
        internal static string INFO_REMOTE_WIPE_ONE {
            get {
                return ResourceManager.GetString("INFO_REMOTE_WIPE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove profile command was sent to all selected devices..
        /// </summary>
        internal static string INFO_REMOVE_PROFILE_ALL {
            get {
                return ResourceManager.GetString("INFO_REMOVE_PROFILE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The remove profile command was sent to {0}..
        /// </summary>
        internal static string INFO_REMOVE_PROFILE_ONE {
            get {
                return ResourceManager.GetString("INFO_REMOVE_PROFILE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockout command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SAFE_LOCKOUT_ALL {
            get {
                return ResourceManager.GetString("INFO_SAFE_LOCKOUT_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockout command was sent to {0}..
        /// </summary>
        internal static string INFO_SAFE_LOCKOUT_ONE {
            get {
                return ResourceManager.GetString("INFO_SAFE_LOCKOUT_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change password command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SAFE_PASSWORD_CHANGE_ALL {
            get {
                return ResourceManager.GetString("INFO_SAFE_PASSWORD_CHANGE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The change password command was sent to {0}..
        /// </summary>
        internal static string INFO_SAFE_PASSWORD_CHANGE_ONE {
            get {
                return ResourceManager.GetString("INFO_SAFE_PASSWORD_CHANGE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The power off command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SAFE_POWER_OFF_ALL {
            get {
                return ResourceManager.GetString("INFO_SAFE_POWER_OFF_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The power off command was sent to {0}..
        /// </summary>
        internal static string INFO_SAFE_POWER_OFF_ONE {
            get {
                return ResourceManager.GetString("INFO_SAFE_POWER_OFF_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reboot command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SAFE_REBOOT_ALL {
            get {
                return ResourceManager.GetString("INFO_SAFE_REBOOT_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reboot command was sent to {0}..
        /// </summary>
        internal static string INFO_SAFE_REBOOT_ONE {
            get {
                return ResourceManager.GetString("INFO_SAFE_REBOOT_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset call counts command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SAFE_RESET_CALLS_COUNT_ALL {
            get {
                return ResourceManager.GetString("INFO_SAFE_RESET_CALLS_COUNT_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset call counts command was sent to {0}..
        /// </summary>
        internal static string INFO_SAFE_RESET_CALLS_COUNT_ONE {
            get {
                return ResourceManager.GetString("INFO_SAFE_RESET_CALLS_COUNT_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset data usage command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SAFE_RESET_DATA_USAGE_ALL {
            get {
                return ResourceManager.GetString("INFO_SAFE_RESET_DATA_USAGE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reset data usage command was sent to {0}..
        /// </summary>
        internal static string INFO_SAFE_RESET_DATA_USAGE_ONE {
            get {
                return ResourceManager.GetString("INFO_SAFE_RESET_DATA_USAGE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disable sso command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SSO_DISABLE_ALL {
            get {
                return ResourceManager.GetString("INFO_SSO_DISABLE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The disable sso command was sent to {0}..
        /// </summary>
        internal static string INFO_SSO_DISABLE_ONE {
            get {
                return ResourceManager.GetString("INFO_SSO_DISABLE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The enable sso command was sent to all selected devices..
        /// </summary>
        internal static string INFO_SSO_ENABLE_ALL {
            get {
                return ResourceManager.GetString("INFO_SSO_ENABLE_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The enable sso command was sent to {0}..
        /// </summary>
        internal static string INFO_SSO_ENABLE_ONE {
            get {
                return ResourceManager.GetString("INFO_SSO_ENABLE_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unenroll command was sent to all selected devices..
        /// </summary>
        internal static string INFO_UNENROLL_ALL {
            get {
                return ResourceManager.GetString("INFO_UNENROLL_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unenroll command was sent to {0}..
        /// </summary>
        internal static string INFO_UNENROLL_ONE {
            get {
                return ResourceManager.GetString("INFO_UNENROLL_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update policy command was sent to all selected devices..
        /// </summary>
        internal static string INFO_UPDATE_POLICY_ALL {
            get {
                return ResourceManager.GetString("INFO_UPDATE_POLICY_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update policy command was sent to {0}..
        /// </summary>
        internal static string INFO_UPDATE_POLICY_ONE {
            get {
                return ResourceManager.GetString("INFO_UPDATE_POLICY_ONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading....
        /// </summary>
        internal static string LOADING {
            get {
                return ResourceManager.GetString("LOADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile Device commands.
        /// </summary>
        internal static string MENUDESC_DEVICE_MGMT_GROUP {
            get {
                return ResourceManager.GetString("MENUDESC_DEVICE_MGMT_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Device Log the selected device(s).
        /// </summary>
        internal static string MENUDESC_FETCH_DEVICE_LOG {
            get {
                return ResourceManager.GetString("MENUDESC_FETCH_DEVICE_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Knox Container the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_CONTAINER_CREATE {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_CONTAINER_CREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knox Container commands.
        /// </summary>
        internal static string MENUDESC_KNOX_CONTAINER_GROUP {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_CONTAINER_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Knox Container the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_CONTAINER_LOCK {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_CONTAINER_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Knox Container the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_CONTAINER_REMOVE {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_CONTAINER_REMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Knox Container the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_CONTAINER_UNLOCK {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_CONTAINER_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Knox Audit Log the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_FETCH_AUDIT_LOG {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_FETCH_AUDIT_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knox Re-authentication the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_REAUTHENTICATION {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_REAUTHENTICATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Knox Container Password the selected device(s).
        /// </summary>
        internal static string MENUDESC_KNOX_RESETCONTAINERPASSWORD {
            get {
                return ResourceManager.GetString("MENUDESC_KNOX_RESETCONTAINERPASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties the selected device(s).
        /// </summary>
        internal static string MENUDESC_PROPERTIES {
            get {
                return ResourceManager.GetString("MENUDESC_PROPERTIES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reinstall Profiles the selected device(s).
        /// </summary>
        internal static string MENUDESC_REINSTALL_PROFILES {
            get {
                return ResourceManager.GetString("MENUDESC_REINSTALL_PROFILES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Lock the selected device(s).
        /// </summary>
        internal static string MENUDESC_REMOTE_LOCK {
            get {
                return ResourceManager.GetString("MENUDESC_REMOTE_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ping the selected device(s).
        /// </summary>
        internal static string MENUDESC_REMOTE_PING {
            get {
                return ResourceManager.GetString("MENUDESC_REMOTE_PING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Unlock the selected device(s).
        /// </summary>
        internal static string MENUDESC_REMOTE_UNLOCK {
            get {
                return ResourceManager.GetString("MENUDESC_REMOTE_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Wipe the selected device(s).
        /// </summary>
        internal static string MENUDESC_REMOTE_WIPE {
            get {
                return ResourceManager.GetString("MENUDESC_REMOTE_WIPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Profile the selected device(s).
        /// </summary>
        internal static string MENUDESC_REMOVE_PROFILE {
            get {
                return ResourceManager.GetString("MENUDESC_REMOVE_PROFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inventory commands.
        /// </summary>
        internal static string MENUDESC_SAFE_INVENTORY_GROUP {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_INVENTORY_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockout the selected device(s).
        /// </summary>
        internal static string MENUDESC_SAFE_LOCKOUT {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_LOCKOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Password the selected device(s).
        /// </summary>
        internal static string MENUDESC_SAFE_PASSWORD_CHANGE {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_PASSWORD_CHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power Off the selected device(s).
        /// </summary>
        internal static string MENUDESC_SAFE_POWER_OFF {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_POWER_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reboot the selected device(s).
        /// </summary>
        internal static string MENUDESC_SAFE_REBOOT {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_REBOOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Call Counts the selected device(s).
        /// </summary>
        internal static string MENUDESC_SAFE_RESET_CALLS_COUNT {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_RESET_CALLS_COUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Data Usage the selected device(s).
        /// </summary>
        internal static string MENUDESC_SAFE_RESET_DATA_USAGE {
            get {
                return ResourceManager.GetString("MENUDESC_SAFE_RESET_DATA_USAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable SSO the selected device(s).
        /// </summary>
        internal static string MENUDESC_SSO_DISABLE {
            get {
                return ResourceManager.GetString("MENUDESC_SSO_DISABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable SSO the selected device(s).
        /// </summary>
        internal static string MENUDESC_SSO_ENABLE {
            get {
                return ResourceManager.GetString("MENUDESC_SSO_ENABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unenroll the selected device(s).
        /// </summary>
        internal static string MENUDESC_UNENROLL {
            get {
                return ResourceManager.GetString("MENUDESC_UNENROLL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Policy the selected device(s).
        /// </summary>
        internal static string MENUDESC_UPDATE_POLICY {
            get {
                return ResourceManager.GetString("MENUDESC_UPDATE_POLICY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single Sign-On commands.
        /// </summary>
        internal static string MENUDESC_ZALMEVIK_SSO_GROUP {
            get {
                return ResourceManager.GetString("MENUDESC_ZALMEVIK_SSO_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mobile Device.
        /// </summary>
        internal static string MENUITEM_DEVICE_MGMT_GROUP {
            get {
                return ResourceManager.GetString("MENUITEM_DEVICE_MGMT_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Device Log.
        /// </summary>
        internal static string MENUITEM_FETCH_DEVICE_LOG {
            get {
                return ResourceManager.GetString("MENUITEM_FETCH_DEVICE_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Knox Container.
        /// </summary>
        internal static string MENUITEM_KNOX_CONTAINER_CREATE {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_CONTAINER_CREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knox Container.
        /// </summary>
        internal static string MENUITEM_KNOX_CONTAINER_GROUP {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_CONTAINER_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Knox Container.
        /// </summary>
        internal static string MENUITEM_KNOX_CONTAINER_LOCK {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_CONTAINER_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Knox Container.
        /// </summary>
        internal static string MENUITEM_KNOX_CONTAINER_REMOVE {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_CONTAINER_REMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Knox Container.
        /// </summary>
        internal static string MENUITEM_KNOX_CONTAINER_UNLOCK {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_CONTAINER_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Knox Audit Log.
        /// </summary>
        internal static string MENUITEM_KNOX_FETCH_AUDIT_LOG {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_FETCH_AUDIT_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knox Re-authentication.
        /// </summary>
        internal static string MENUITEM_KNOX_REAUTHENTICATION {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_REAUTHENTICATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Knox Container Password.
        /// </summary>
        internal static string MENUITEM_KNOX_RESETCONTAINERPASSWORD {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_RESETCONTAINERPASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knox Single Sign-On.
        /// </summary>
        internal static string MENUITEM_KNOX_SSO_GROUP {
            get {
                return ResourceManager.GetString("MENUITEM_KNOX_SSO_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Lock.
        /// </summary>
        internal static string MENUITEM_OSX_REMOTE_LOCK {
            get {
                return ResourceManager.GetString("MENUITEM_OSX_REMOTE_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        internal static string MENUITEM_PROPERTIES {
            get {
                return ResourceManager.GetString("MENUITEM_PROPERTIES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reinstall Profiles.
        /// </summary>
        internal static string MENUITEM_REINSTALL_PROFILES {
            get {
                return ResourceManager.GetString("MENUITEM_REINSTALL_PROFILES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Lock.
        /// </summary>
        internal static string MENUITEM_REMOTE_LOCK {
            get {
                return ResourceManager.GetString("MENUITEM_REMOTE_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ping.
        /// </summary>
        internal static string MENUITEM_REMOTE_PING {
            get {
                return ResourceManager.GetString("MENUITEM_REMOTE_PING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Unlock.
        /// </summary>
        internal static string MENUITEM_REMOTE_UNLOCK {
            get {
                return ResourceManager.GetString("MENUITEM_REMOTE_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Wipe.
        /// </summary>
        internal static string MENUITEM_REMOTE_WIPE {
            get {
                return ResourceManager.GetString("MENUITEM_REMOTE_WIPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Profile.
        /// </summary>
        internal static string MENUITEM_REMOVE_PROFILE {
            get {
                return ResourceManager.GetString("MENUITEM_REMOVE_PROFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inventory.
        /// </summary>
        internal static string MENUITEM_SAFE_INVENTORY_GROUP {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_INVENTORY_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockout.
        /// </summary>
        internal static string MENUITEM_SAFE_LOCKOUT {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_LOCKOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Password.
        /// </summary>
        internal static string MENUITEM_SAFE_PASSWORD_CHANGE {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_PASSWORD_CHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power Off.
        /// </summary>
        internal static string MENUITEM_SAFE_POWER_OFF {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_POWER_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reboot.
        /// </summary>
        internal static string MENUITEM_SAFE_REBOOT {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_REBOOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Call Counts.
        /// </summary>
        internal static string MENUITEM_SAFE_RESET_CALLS_COUNT {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_RESET_CALLS_COUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Data Usage.
        /// </summary>
        internal static string MENUITEM_SAFE_RESET_DATA_USAGE {
            get {
                return ResourceManager.GetString("MENUITEM_SAFE_RESET_DATA_USAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable SSO.
        /// </summary>
        internal static string MENUITEM_SSO_DISABLE {
            get {
                return ResourceManager.GetString("MENUITEM_SSO_DISABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable SSO.
        /// </summary>
        internal static string MENUITEM_SSO_ENABLE {
            get {
                return ResourceManager.GetString("MENUITEM_SSO_ENABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unenroll.
        /// </summary>
        internal static string MENUITEM_UNENROLL {
            get {
                return ResourceManager.GetString("MENUITEM_UNENROLL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Policy.
        /// </summary>
        internal static string MENUITEM_UPDATE_POLICY {
            get {
                return ResourceManager.GetString("MENUITEM_UPDATE_POLICY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single Sign-On.
        /// </summary>
        internal static string MENUITEM_ZALMEVIK_SSO_GROUP {
            get {
                return ResourceManager.GetString("MENUITEM_ZALMEVIK_SSO_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        internal static string NO {
            get {
                return ResourceManager.GetString("NO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No installed applications.
        /// </summary>
        internal static string NO_INSTALLED_APPLICATIONS {
            get {
                return ResourceManager.GetString("NO_INSTALLED_APPLICATIONS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permission denied..
        /// </summary>
        internal static string PERMISSION_DENIED {
            get {
                return ResourceManager.GetString("PERMISSION_DENIED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device type.
        /// </summary>
        internal static string PROP_DEVICE_TYPE {
            get {
                return ResourceManager.GetString("PROP_DEVICE_TYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registered.
        /// </summary>
        internal static string PUSH_NOTIFICATION_EXISTS {
            get {
                return ResourceManager.GetString("PUSH_NOTIFICATION_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not registered.
        /// </summary>
        internal static string PUSH_NOTIFICATION_NOT_EXISTS {
            get {
                return ResourceManager.GetString("PUSH_NOTIFICATION_NOT_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connector does not support this operation; update the connector..
        /// </summary>
        internal static string REMOTE_PROCEDURE_NOT_FOUND {
            get {
                return ResourceManager.GetString("REMOTE_PROCEDURE_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Device Log.
        /// </summary>
        internal static string TITLE_FETCH_DEVICE_LOG {
            get {
                return ResourceManager.GetString("TITLE_FETCH_DEVICE_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Knox Container.
        /// </summary>
        internal static string TITLE_KNOX_CONTAINER_CREATE {
            get {
                return ResourceManager.GetString("TITLE_KNOX_CONTAINER_CREATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Knox Container.
        /// </summary>
        internal static string TITLE_KNOX_CONTAINER_LOCK {
            get {
                return ResourceManager.GetString("TITLE_KNOX_CONTAINER_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Knox Container.
        /// </summary>
        internal static string TITLE_KNOX_CONTAINER_REMOVE {
            get {
                return ResourceManager.GetString("TITLE_KNOX_CONTAINER_REMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Knox Container.
        /// </summary>
        internal static string TITLE_KNOX_CONTAINER_UNLOCK {
            get {
                return ResourceManager.GetString("TITLE_KNOX_CONTAINER_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Knox Audit Log.
        /// </summary>
        internal static string TITLE_KNOX_FETCH_AUDIT_LOG {
            get {
                return ResourceManager.GetString("TITLE_KNOX_FETCH_AUDIT_LOG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knox Re-authentication.
        /// </summary>
        internal static string TITLE_KNOX_REAUTHENTICATION {
            get {
                return ResourceManager.GetString("TITLE_KNOX_REAUTHENTICATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Knox Container Password.
        /// </summary>
        internal static string TITLE_KNOX_RESETCONTAINERPASSWORD {
            get {
                return ResourceManager.GetString("TITLE_KNOX_RESETCONTAINERPASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        internal static string TITLE_PROPERTIES {
            get {
                return ResourceManager.GetString("TITLE_PROPERTIES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reinstall Profiles.
        /// </summary>
        internal static string TITLE_REINSTALL_PROFILES {
            get {
                return ResourceManager.GetString("TITLE_REINSTALL_PROFILES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Lock.
        /// </summary>
        internal static string TITLE_REMOTE_LOCK {
            get {
                return ResourceManager.GetString("TITLE_REMOTE_LOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ping.
        /// </summary>
        internal static string TITLE_REMOTE_PING {
            get {
                return ResourceManager.GetString("TITLE_REMOTE_PING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Unlock.
        /// </summary>
        internal static string TITLE_REMOTE_UNLOCK {
            get {
                return ResourceManager.GetString("TITLE_REMOTE_UNLOCK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Wipe.
        /// </summary>
        internal static string TITLE_REMOTE_WIPE {
            get {
                return ResourceManager.GetString("TITLE_REMOTE_WIPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Profile.
        /// </summary>
        internal static string TITLE_REMOVE_PROFILE {
            get {
                return ResourceManager.GetString("TITLE_REMOVE_PROFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lockout.
        /// </summary>
        internal static string TITLE_SAFE_LOCKOUT {
            get {
                return ResourceManager.GetString("TITLE_SAFE_LOCKOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Password.
        /// </summary>
        internal static string TITLE_SAFE_PASSWORD_CHANGE {
            get {
                return ResourceManager.GetString("TITLE_SAFE_PASSWORD_CHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power Off.
        /// </summary>
        internal static string TITLE_SAFE_POWER_OFF {
            get {
                return ResourceManager.GetString("TITLE_SAFE_POWER_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reboot.
        /// </summary>
        internal static string TITLE_SAFE_REBOOT {
            get {
                return ResourceManager.GetString("TITLE_SAFE_REBOOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Call Counts.
        /// </summary>
        internal static string TITLE_SAFE_RESET_CALLS_COUNT {
            get {
                return ResourceManager.GetString("TITLE_SAFE_RESET_CALLS_COUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Data Usage.
        /// </summary>
        internal static string TITLE_SAFE_RESET_DATA_USAGE {
            get {
                return ResourceManager.GetString("TITLE_SAFE_RESET_DATA_USAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable SSO.
        /// </summary>
        internal static string TITLE_SSO_DISABLE {
            get {
                return ResourceManager.GetString("TITLE_SSO_DISABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable SSO.
        /// </summary>
        internal static string TITLE_SSO_ENABLE {
            get {
                return ResourceManager.GetString("TITLE_SSO_ENABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unenroll.
        /// </summary>
        internal static string TITLE_UNENROLL {
            get {
                return ResourceManager.GetString("TITLE_UNENROLL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Policy.
        /// </summary>
        internal static string TITLE_UPDATE_POLICY {
            get {
                return ResourceManager.GetString("TITLE_UPDATE_POLICY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not activated.
        /// </summary>
        internal static string UNACTIVATED {
            get {
                return ResourceManager.GetString("UNACTIVATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to B.
        /// </summary>
        internal static string UNIT_DATA_SIZE_BYTE {
            get {
                return ResourceManager.GetString("UNIT_DATA_SIZE_BYTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GB.
        /// </summary>
        internal static string UNIT_DATA_SIZE_GIGABYTE {
            get {
                return ResourceManager.GetString("UNIT_DATA_SIZE_GIGABYTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KB.
        /// </summary>
        internal static string UNIT_DATA_SIZE_KILOBYTE {
            get {
                return ResourceManager.GetString("UNIT_DATA_SIZE_KILOBYTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MB.
        /// </summary>
        internal static string UNIT_DATA_SIZE_MEGABYTE {
            get {
                return ResourceManager.GetString("UNIT_DATA_SIZE_MEGABYTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TB.
        /// </summary>
        internal static string UNIT_DATA_SIZE_TERABYTE {
            get {
                return ResourceManager.GetString("UNIT_DATA_SIZE_TERABYTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string UNKNOWN {
            get {
                return ResourceManager.GetString("UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string YES {
            get {
                return ResourceManager.GetString("YES", resourceCulture);
            }
        }
    }
}
