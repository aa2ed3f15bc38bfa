/*
 * Serves the display text for a set of device-restriction policy settings as read-only static
 * string properties on the internal partial Resources class. Each getter passes one string key,
 * spelled exactly like the property's own name, together with resourceCulture to
 * ResourceManager.GetString, and returns whatever that call yields. No property stores its result,
 * so every read calls GetString again and uses whatever culture resourceCulture holds at that
 * moment. The keys cluster per device feature, usually as an EXPLAIN, a PROPERTIES_TITLE, a TITLE
 * and a VALUE_LABEL string, though a few features use other suffixes.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties
{
    internal partial class Resources
    {
        /// <summary>
        /// The key and the property name both use the spelling FIRWARE as it stands. Only the
        /// string literal drives the lookup, so it must keep matching the resource entry character
        /// for character. This feature is served by two keys, an EXPLAIN text and a VALUE_LABEL
        /// text.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_FIRWARE_RECOVERY_EXPLAIN
        {
            // GetString looks in the resources for resourceCulture and falls back through parent
            // cultures to the neutral resources. When resourceCulture is null, the current UI
            // culture is used. A key found in none of them returns null rather than throwing, so
            // callers must cope with a null string.
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_FIRWARE_RECOVERY_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_FIRWARE_RECOVERY_VALUE_LABEL
        {
            // Uses the same lookup pattern as the EXPLAIN getter above; only the key differs.
            // Changing either copy of the FIRWARE spelling without the resource entry would make
            // this read return null.
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_FIRWARE_RECOVERY_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// These four keys share the GOOGLE_CRASH_REPORT stem and differ only in suffix: EXPLAIN,
        /// PROPERTIES_TITLE, TITLE and VALUE_LABEL. Twenty of the feature groups here follow that
        /// four-part shape. A new feature built the same way needs four matching entries in the
        /// resource data, or the unmatched getters return null.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_EXPLAIN", resourceCulture); }
        }

        /// <summary>
        /// PROPERTIES_TITLE and TITLE are separate keys and can carry different text. Merging them
        /// into one property would change what each caller shows.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_TITLE
        {
            // A static property with only a getter, so callers cannot assign it. The text can
            // change only through the resource data or through the culture used for lookup.
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_GOOGLE_CRASH_REPORT_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The HOME_KEY group repeats the four-suffix layout. Each of its getters builds nothing
        /// itself and hands its literal key straight to GetString.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_TITLE
        {
            // ResourceManager compares keys case-sensitively unless its IgnoreCase flag is turned
            // on. The upper-case literal therefore has to match the resource entry's casing.
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_HOME_KEY_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The key stem KILLING_ACTIVITIES_ON_LEAVE is long, but it is still one opaque lookup
        /// string. GetString does not split it or interpret its parts.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_PROPERTIES_TITLE
        {
            // This properties-title key belongs to the same feature as the EXPLAIN key above. They
            // are fetched independently, so one can resolve while the other returns null.
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_KILLING_ACTIVITIES_ON_LEAVE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The MICROPHONE group follows the four-suffix pattern. Its getters differ from their
        /// neighbours only in the literal passed to GetString.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_TITLE", resourceCulture); }
        }

        /// <summary>
        /// A VALUE_LABEL entry is looked up with the same culture argument as its group's titles.
        /// Within one read of the group, all texts come from the same culture chain unless
        /// resourceCulture changes between reads.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MICROPHONE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The MOCK_LOCATION keys share one stem, so renaming the feature means changing four
        /// literals and four resource entries together.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_MOCK_LOCATION_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The NFC group uses the shortest stem here. Like every key, it must be unique among the
        /// resource names, because GetString returns the single entry stored under it.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NFC_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The NON_MARKET_APPS group follows the four-suffix layout. Its getters resolve their
        /// strings at call time, not when the class is loaded.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_NON_MARKET_APPS_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The OTA_UPGRADE keys are read with resourceCulture on every access. If that value is
        /// switched, the next read of any of these properties picks up the new culture's text.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_OTA_UPGRADE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The POWER_OFF group repeats the standard four keys. A null from any of them means the
        /// name was found in neither the requested culture nor the neutral resources.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_POWER_OFF_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// S_BEAM and S_VOICE are used exactly as spelled in the keys. Their underscores are part
        /// of the lookup name, so dropping one makes the lookup return null.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_BEAM_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The S_VOICE group mirrors S_BEAM, with the same four suffixes on a different stem.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_S_VOICE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The SAFE_MODE group starts with PROPERTIES_TITLE and uses VALUE_EXPLAIN where the other
        /// groups use EXPLAIN. Code that builds names from the usual suffix pattern would not find
        /// its explanation under SAFE_MODE_EXPLAIN.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_TITLE", resourceCulture); }
        }

        /// <summary>
        /// VALUE_EXPLAIN is the explanation key for the SAFE_MODE group. It is fetched like any
        /// other, with resourceCulture as the culture argument.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_VALUE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_VALUE_EXPLAIN", resourceCulture); }
        }

        /// <summary>
        /// SAFE_MODE does keep the usual VALUE_LABEL suffix, so its group holds four keys:
        /// PROPERTIES_TITLE, TITLE, VALUE_EXPLAIN and VALUE_LABEL.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_VALUE_LABEL", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SCREEN_CAPTURE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The SDCARD group has EXPLAIN, PROPERTIES_TITLE and TITLE, and in place of one
        /// VALUE_LABEL it has two value keys, USE and WRITE, making five keys in all.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_TITLE", resourceCulture); }
        }

        /// <summary>
        /// SDCARD_USE is one of the two value texts for this group. It is resolved separately from
        /// SDCARD_WRITE, so each can be localized or go missing on its own.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_USE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_USE", resourceCulture); }
        }

        /// <summary>
        /// SDCARD_WRITE is the second value text for the SDCARD group. It follows the same
        /// single-call lookup as every other getter.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_WRITE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_WRITE", resourceCulture); }
        }

        /// <summary>
        /// The SETTINGS_CHANGES group returns to the four-suffix layout used by most features.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_SETTINGS_CHANGES_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The STATUS_BAR_EXPANSION keys follow the standard four suffixes. Long stems like this
        /// one must be copied exactly into the resource data.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STATUS_BAR_EXPANSION_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The STOP_SYSTEM_APP group is the last of the four-suffix groups before the tethering
        /// keys, which break the pattern.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The tethering group has no VALUE_LABEL key. Instead it carries a general ALLOW key and
        /// three transport-specific ones, BLUETOOTH, USB and WIFI, plus ERROR_MSG, EXPLAIN,
        /// PROPERTIES_TITLE and TITLE, making eight keys in all.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW", resourceCulture); }
        }

        /// <summary>
        /// The three transport keys extend the ALLOW key's name with a suffix. To GetString they
        /// are unrelated names, so each needs its own resource entry.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_BLUETOOTH
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_BLUETOOTH", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_USB
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_USB", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_WIFI
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_WIFI", resourceCulture); }
        }

        /// <summary>
        /// ERROR_MSG is fetched the same way as the labels. A caller showing it gets null if no
        /// culture in the fallback chain defines the key.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ERROR_MSG
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ERROR_MSG", resourceCulture); }
        }

        /// <summary>
        /// The tethering explanation, properties title and title use the same suffixes as the other
        /// groups, even though the rest of this group's keys differ.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_TITLE", resourceCulture); }
        }

        /// <summary>
        /// Four USB-prefixed features follow: DEBUGGING, HOST_STORAGE, MASS_STORAGE and
        /// MEDIA_PLAYER. Each has its own stem, so they must not share entries despite the common
        /// prefix.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_DEBUGGING_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The HOST_STORAGE keys follow the four-suffix layout. They resolve independently of the
        /// MASS_STORAGE keys below, despite the similar names.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_HOST_STORAGE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The MASS_STORAGE group mirrors the other USB groups, with its own EXPLAIN,
        /// PROPERTIES_TITLE, TITLE and VALUE_LABEL entries.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MASS_STORAGE_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The MEDIA_PLAYER group is the last USB-prefixed feature and uses the same four suffixes.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USB_MEDIA_PLAYER_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// In USER_MOBILE_DATA_LIMIT, USER is part of the key stem. The key must appear with that
        /// word in the resource data for the lookup to succeed.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_EXPLAIN", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_PROPERTIES_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_PROPERTIES_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_TITLE
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_TITLE", resourceCulture); }
        }

        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_VALUE_LABEL
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_USER_MOBILE_DATA_LIMIT_VALUE_LABEL", resourceCulture); }
        }

        /// <summary>
        /// The VIDEO_RECORD feature is served by two keys, EXPLAIN and PROPERTIES_TITLE.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_EXPLAIN
        {
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_EXPLAIN", resourceCulture); }
        }

        /// <summary>
        /// Like every member above, this property has no setter and no stored value. Each read
        /// returns the result of one GetString call for its literal key.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_PROPERTIES_TITLE
        {
            // The last getter passes its key and resourceCulture the same way, so the
            // null-on-missing and culture-fallback behaviour described earlier applies here as
            // well.
            get { return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_PROPERTIES_TITLE", resourceCulture); }
        }
    }
}
