namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    internal partial class Resources {
        
        /// <summary>
        ///   查找类似 允许拨号 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_TITLE {
            // The key string has to match the name in the .resx file exactly, including the
            // spelling DAILING. Renaming the property does not rename the key, and a key that no
            // longer matches makes GetString return null rather than throw. This file is
            // regenerated from the .resx, so hand edits here are overwritten on the next build of
            // the resources.
            get {
                // The lookup is done on every read and nothing is cached in this property. When
                // resourceCulture is null, ResourceManager uses the current UI culture of the
                // calling thread, so the same property can return different text on different
                // threads. If no satellite assembly holds the key, the lookup falls back to the
                // neutral resources.
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 允许拨打电话 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_VALUE_LABEL {
            // The TITLE and VALUE_LABEL keys of the same policy are separate entries. Changing one
            // text in the .resx leaves the other unchanged, so both have to be edited if they are
            // meant to read the same.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 员工未在应用列表中添加任何应用。若要添加应用，请双击应用显示名称字段，然后单击“添加”按钮。 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_CHECK_EMPTY {
            // This text is shown when the list has no entries at all. It is a separate key from
            // the messages for an empty entry and for a duplicate entry, so each of the three
            // cases has its own text.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_CHECK_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 检测到重复的列表项。请编辑列表项并将其更改为列表中唯一的值。 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_DUPLICATE {
            // This message is meant for a list in which the same value occurs twice. The
            // comparison that finds the duplicate is not done here; this property only supplies
            // the text.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_DUPLICATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 检测到备选应用列表中存在空项。请编辑列表项并输入唯一的应用标识符。 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_EMPTY {
            // This message covers an entry that is present but holds no identifier. That differs
            // from CHECK_EMPTY, which covers a list with no entries at all.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 A list of application bundle identifiers that are temporarily exempt from single app mode. This list is &quot;empty&quot; when the &quot;Disable App Overrides&quot; policy is enabled. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_EXPLAIN {
            // The explanation text says the list counts as empty while another policy is enabled.
            // Any code that shows or validates this list has to keep that rule, because this
            // property only returns the text.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 应用程序 id 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_LIST_HEADER {
            // This header and POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_VALUE_LABEL carry the same
            // text under different keys. Translators may change either one alone.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_LIST_HEADER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Autonomous Single App Mode App Overrides 属性 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_PROPERTIES_TITLE {
            // PROPERTIES_TITLE, TITLE, VALUE_TITLE, VALUE_FIELD and VALUE_LABEL are five separate
            // keys for one policy. Each screen element reads its own key, so a missing translation
            // shows up on one element only.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Autonomous Single App Mode App Overrides 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 应用程序列表 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_FIELD {
            // VALUE_FIELD and VALUE_LABEL currently hold the same text but remain separate keys.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_FIELD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 应用程序列表 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 单一应用模式 备选应用 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the system will continuously perform jailbreak detection and deny access to corporate resources if it detects a jailbroken device. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_CONTINUOUS_JB_DETECTION_EXPLAIN {
            // Each policy normally has an EXPLAIN, a TITLE and a VALUE_LABEL key. This policy has
            // no PROPERTIES_TITLE key here, so code that builds a key name from a prefix and a
            // suffix would get null for that suffix.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_CONTINUOUS_JB_DETECTION_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Continuous Jailbreak Detection 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_CONTINUOUS_JB_DETECTION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_CONTINUOUS_JB_DETECTION_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 持续检测越狱 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_CONTINUOUS_JB_DETECTION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_CONTINUOUS_JB_DETECTION_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 The administrator has not configured any applications folders that are to be hidden. To add folder bundle identifiers to this list, click Add. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_CHECK_EMPTY {
            // This is the message for an empty folder list. Like the other CHECK_EMPTY keys, it is
            // only the text, and the check that triggers it lives in the caller.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 这是应当隐藏的文件夹。 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 隐藏文件夹属性 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 要隐藏的文件夹 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 隐藏文件夹 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_VALUE_FIELD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 隐藏文件夹 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_DISALLOW_APPLICATIONS_FOLDERS_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Specifies that user should be logged out automatically if any user policy conflict with a command. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_EXPLAIN {
            // The EXPLAIN, PROPERTIES_TITLE, TITLE and VALUE_LABEL keys of this policy are looked
            // up independently. The PROPERTIES_TITLE entry holds a long paragraph, so any control
            // that shows it has to allow for text of that length.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 当移动设备处于被管理状态时，如果设备拥有者表现出恶意企图，或者不遵守安全策略，我们将锁定设备所访问的云和移动应用。对于下列移动操作系统，“强制用户在退回时退出注册” 策略将会触发设备注 退 策略： 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_PROPERTIES_TITLE {
            // This value is longer than a usual title and ends with a colon. Whatever shows it
            // presumably follows it with further content.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 强制用户在退回时退注 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 强制用户在退回时退注 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether a device is forced to cease PliantClient execution after a device logout. If this is enabled and a logout occurs, the device will be deregistered. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_EXPLAIN {
            // Several EXPLAIN keys in this file currently hold identical text. Each is still its
            // own resource entry, so changing one does not change the others.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force Assistant Profanity Filter 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 强制施加语音通话礼仪检测 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force Assistant 语音通话文明检测 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether a device is forced to cease PliantClient execution after a device logout. If this is enabled and a logout occurs, the device will be deregistered. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_EXPLAIN {
            // The key name and the text it returns are tied only through the .resx. Callers pick
            // the key by property name, so whatever the .resx holds for this key is what appears
            // on screen.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force Limit Ad Tracking 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_PROPERTIES_TITLE {
            // The PROPERTIES_TITLE, TITLE and VALUE_LABEL keys for this policy share one text
            // value at present.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force Limit Ad Tracking 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force Limit Ad Tracking 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Determines if the 15 minute grace period for a password is required. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_EXPLAIN {
            // The number in this text is part of the display string only. No code in this class
            // reads or enforces it.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force ITunes Password 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force ITunes Password 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force ITunes Password 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether a device is forced to cease PliantClient execution after a device logout. If this is enabled and a logout occurs, the device will be deregistered. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_EXPLAIN {
            // Each of these accessors returns exactly what the .resx holds under its own key,
            // whatever the key name suggests.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force ITunes Password 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force ITunes Password 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force ITunes Password 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the system will permanently deny access to corporate resources if it detects a jailbroken device. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_UNENROLL_JB_EXPLAIN {
            // This policy has only EXPLAIN and TITLE keys in this class. Asking ResourceManager
            // for a VALUE_LABEL or PROPERTIES_TITLE key under this prefix returns null.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_UNENROLL_JB_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Force Unenroll on Jailbroken Device 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_FORCE_UNENROLL_JB_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_FORCE_UNENROLL_JB_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the Bluetooth is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_EXPLAIN {
            // The KNOX_ALLOW_BLUETOOTH and SAFE_ALLOW_BLUETOOTH keys hold the same texts but are
            // separate entries, so each platform's text can be localized on its own.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Bluetooth 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Bluetooth 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Bluetooth 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_BLUETOOTH_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the NFC is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_EXPLAIN {
            // The four NFC keys follow the same EXPLAIN, PROPERTIES_TITLE, TITLE and VALUE_LABEL
            // pattern as the other policies.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow NFC 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow NFC 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow NFC 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_KNOX_ALLOW_NFC_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Specifies whether or not location tracking should be allowed for enrolled iOS devices. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_EXPLAIN {
            // The platform named in this text is part of the display string only. Nothing in this
            // class restricts where the text is used.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Location Tracking 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Location Tracking 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Location Tracking 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Specifies the predicate to say the maximum watershed of movie contents allowed on this device. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RATING_EXPLAIN {
            // The RATING policy has only EXPLAIN and TITLE keys here. Code that expects the full
            // set of suffixes gets null for the others.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RATING_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Rating 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RATING_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RATING_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 A list of application bundle identifiers that are exempt from single app mode. Exempt applications will be available for use in addition to the single app defined by the single app mode policies. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_EXPLAIN {
            // The RESTRICT_APPLICATIONS keys have no VALUE_FIELD entry, unlike the autonomous
            // single app mode keys. Code that reuses one list editor for both has to handle the
            // missing key.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 应用程序限制属性 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 限制应用 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 应用程序 id 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_APPLICATIONS_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Specifies whether or not modification of system preferences is allowed. Disabling this can cause the device to become unusable until a complete restore. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_EXPLAIN {
            // The warning inside this text is shown to the person editing the policy. It is not a
            // check; this property only supplies the text.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Restrict System Preferences 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Restrict System Preferences 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Restrict System Preferences 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the Android Beam using NFC to push the public browser URL of an object currently shown on the screen to another device is allowed on this device. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_EXPLAIN {
            // Keys with the SAFE_ prefix form their own group, separate from the KNOX_ keys, even
            // where the texts match.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Android Beam 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Android Beam 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Android Beam 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the audio record is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Audio Record 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Audio Record 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Audio Record 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the enterprise applications can use background data. Applicable only to Android 7.0 and above. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_EXPLAIN {
            // The version limit stated in this text is not enforced anywhere in this class.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Background Data 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Background Data 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Background Data 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 应用可导致软件在后台运行。 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_EXPLAIN {
            // The EXPLAIN and TITLE entries of this policy are in one language and the
            // PROPERTIES_TITLE entry in another, because each key is translated separately.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Background Process Limit 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 允许后台进程限制 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 允许后台进程限制 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the backup service is active. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Backup 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Backup 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Backup 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the Bluetooth is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Bluetooth 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Bluetooth 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Bluetooth 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether the use of cellular data for downloading apps and synchronizing data is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Cellular Data 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Cellular Data 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Cellular Data 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CELLULAR_DATA_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether use of the clipboard for copying and pasting is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_EXPLAIN {
            // The clipboard keys are ordered by key name, so the CLIPBOARD_SHARE entries sit
            // between the CLIPBOARD_PROPERTIES_TITLE entry and the CLIPBOARD_TITLE entry. Property
            // order here has no effect on lookup.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Clipboard 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether share clipboard support for KNOX. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Clipboard Share 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Clipboard Share 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Clipboard Share 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_SHARE_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Clipboard 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Clipboard 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_CLIPBOARD_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Indicates whether firmware recovery is allowed. 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_FIRMWARE_RECOVERY_PROPERTIES_TITLE {
            // This policy has no EXPLAIN key. The PROPERTIES_TITLE key holds a sentence, so a
            // caller that shows it as a title shows that sentence.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_FIRMWARE_RECOVERY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Allow Firmware Recovery 的本地化字符串。
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_FIRMWARE_RECOVERY_TITLE {
            // This is the last accessor in this part of the class. ResourceManager and
            // resourceCulture, used by every property here, are declared elsewhere in the same
            // partial class.
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_FIRMWARE_RECOVERY_TITLE", resourceCulture);
            }
        }
    }
}
