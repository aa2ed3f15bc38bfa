/*
 * Exposes localized user-interface text for policy restriction settings as get-only static
 * properties on the internal partial Resources class. Each property passes its own name, as a
 * string literal, with the shared resourceCulture member to ResourceManager.GetString and returns
 * whatever that call gives back, so no property stores text of its own. ResourceManager and
 * resourceCulture are the only state these getters share, and a change to resourceCulture changes
 * what every later read returns. The keys fall into families: settings texts ending in TITLE,
 * EXPLAIN, PROPERTIES_TITLE or VALUE_LABEL, whitelist texts, and rating labels keyed by kind,
 * region code and number. No call order is required; each read is independent of the others.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class Resources {
        
        /// <summary>
        /// The lookup key is the string literal in the getter, not the property name, so renaming
        /// the property alone leaves the lookup unchanged, while editing the literal needs a
        /// matching entry in the resource data.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_TITLE {
            get {
                // resourceCulture is read on each call rather than captured once, so if the class
                // culture is changed at run time the next read of this property already returns
                // text for the new culture.
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing in code ties this label to the TITLE property above except the shared key
        /// prefix; a caller that shows both must pick the pair itself.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VIDEO_RECORD_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Four keys share the VPN prefix here, EXPLAIN, PROPERTIES_TITLE, TITLE and VALUE_LABEL,
        /// in that character order, which is the order every settings family in this class follows.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_EXPLAIN {
            get {
                // The returned string is exactly what GetString yields; nothing is trimmed,
                // formatted or combined in the getter, so any formatting of the text is up to the
                // caller.
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, this one is a plain static read with no backing field, so
        /// calling it repeatedly repeats the lookup each time.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same pattern as its siblings: the key literal equals the property name character for
        /// character, so searching the resource data for the property name finds its entry.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The VALUE_LABEL key of the VPN family; it is a separate entry from TITLE, so editing one
        /// text in the resource data does not change the other.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_VPN_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Starts the wallpaper-change family, again with the EXPLAIN, PROPERTIES_TITLE, TITLE and
        /// VALUE_LABEL suffixes in character order.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up the PROPERTIES_TITLE entry for wallpaper change through the shared
        /// ResourceManager with resourceCulture as the culture argument.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns the TITLE text of the wallpaper-change family; adding a new suffix to this
        /// family means adding both a getter like this one and an entry with the same key in the
        /// resource data.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// VALUE_LABEL entry for wallpaper change; the getter does not depend on any other
        /// property, so it can be read before or after the rest.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WALLPAPER_CHANGE_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Starts the Wi-Fi family with the same four suffixes; the four getters differ only in the
        /// key literal they pass.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// Fetches the PROPERTIES_TITLE text for the Wi-Fi family with the current resourceCulture.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// TITLE entry of the Wi-Fi family; as with the others, the property is internal, so only
        /// code in the same assembly can read it.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last key of the SAFE_ALLOW families shown here; after it the keys switch to the
        /// SYSTEM_PREFERENCES whitelist texts.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SAFE_ALLOW_WIFI_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key ends in CHECK_EMPTY instead of one of the label suffixes; the getter only
        /// fetches text, so whatever decides when this text is shown sits with the caller.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_CHECK_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        /// EXPLAIN text for the other-whitelist setting; the key literal includes OTHER_WHITELIST,
        /// which separates it from the plain WHITELIST keys further down.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// PROPERTIES_TITLE for the other-whitelist setting, read through the same ResourceManager
        /// and resourceCulture as every property in the class.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// TITLE entry of the other-whitelist family; it sorts before VALUE_FIELD and VALUE_LABEL
        /// because T comes before V.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// VALUE_FIELD and the VALUE_LABEL key below are distinct entries; swapping one getter for
        /// the other still compiles and runs but returns a different text.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_FIELD", resourceCulture);
            }
        }
        
        /// <summary>
        /// VALUE_LABEL entry for the other-whitelist setting, looked up with its own name as the
        /// key.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Starts the plain whitelist family, whose keys shown here are EXPLAIN, ITEMS,
        /// PROPERTIES_TITLE and TITLE.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ITEMS key is looked up like the label keys; the getter returns one string, so any
        /// list content is whatever that single stored string holds.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_ITEMS {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_ITEMS", resourceCulture);
            }
        }
        
        /// <summary>
        /// PROPERTIES_TITLE text of the whitelist family, fetched fresh on every read.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// TITLE of the whitelist family; the following keys use the POLICY_RESTRUCTIONS prefix
        /// exactly as written, and the literals must keep that spelling to match their entries.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_WHITELIST_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing number is only part of the key text; the getter does no arithmetic with it,
        /// so there is no range check and a number between two shown suffixes has no property.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_APP_RATING_0 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_APP_RATING_0", resourceCulture);
            }
        }
        
        /// <summary>
        /// Character order places 100 right after 0 and before 1000, since keys are compared
        /// text-wise.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_APP_RATING_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_APP_RATING_100", resourceCulture);
            }
        }
        
        /// <summary>
        /// Worked order: comparing 1000 with 200, the first differing characters are 1 and 2, so
        /// APP_RATING_1000 sorts before APP_RATING_200 even though 1000 is the larger number.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_APP_RATING_1000 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_APP_RATING_1000", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_APP_RATING_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_APP_RATING_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_APP_RATING_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_APP_RATING_300", resourceCulture);
            }
        }
        
        /// <summary>
        /// Highest-numbered APP_RATING key with a getter here besides 1000; the six app-rating keys
        /// carry no region code, unlike the movie and TV keys that follow.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_APP_RATING_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_APP_RATING_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// MV_RATING_0 and MV_RATING_1000 have no region segment, so one pair of keys serves every
        /// region; the region keys below put a code such as AU between RATING and the number.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_0 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_0", resourceCulture);
            }
        }
        
        /// <summary>
        /// The region-less 1000 key sorts before MV_RATING_AU_100 because the character 1 comes
        /// before A.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_1000 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_1000", resourceCulture);
            }
        }
        
        /// <summary>
        /// AU movie keys shown here end in 100, 200, 350, 375 and 400; each is an independent
        /// entry, so the set of numbers comes only from which getters exist.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_AU_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_AU_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_AU_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_AU_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_AU_350 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_AU_350", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_AU_375 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_AU_375", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last AU movie key; the next getters use the CA code and follow the same key shape.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_AU_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_AU_400", resourceCulture);
            }
        }
        
        /// <summary>
        /// CA movie keys here end in 100, 200, 325, 400 and 500; their numbers differ from the AU
        /// set, so code matching numbers across regions cannot assume the same suffixes exist
        /// everywhere.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_CA_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_CA_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_CA_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_CA_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_CA_325 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_CA_325", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_CA_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_CA_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_CA_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_CA_500", resourceCulture);
            }
        }
        
        /// <summary>
        /// DE movie keys end in 100, 200, 500, 600 and 75, listed in that character order.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_DE_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_DE_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_DE_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_DE_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_DE_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_DE_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_DE_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_DE_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// Worked order: DE_75 comes after DE_600 because 7 is compared against 6 as characters,
        /// not 75 against 600 as numbers.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_DE_75 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_DE_75", resourceCulture);
            }
        }
        
        /// <summary>
        /// FR movie keys end in 100, 200, 500 and 600, the same numbers as DE apart from 75.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_FR_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_FR_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_FR_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_FR_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_FR_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_FR_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_FR_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_FR_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// GB movie keys shown here are the most numerous after NG, with seven suffixes: 100, 150,
        /// 200, 300, 325, 350 and 400.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_150 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_150", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_325 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_325", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_350 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_350", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_GB_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_GB_400", resourceCulture);
            }
        }
        
        /// <summary>
        /// IE movie keys end in 100, 200, 300, 350, 375 and 400.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_IE_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_IE_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_IE_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_IE_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_IE_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_IE_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_IE_350 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_IE_350", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_IE_375 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_IE_375", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_IE_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_IE_400", resourceCulture);
            }
        }
        
        /// <summary>
        /// JP movie keys end in 100, 200, 300 and 400.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_JP_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_JP_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_JP_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_JP_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_JP_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_JP_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_JP_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_JP_400", resourceCulture);
            }
        }
        
        /// <summary>
        /// NG has nine movie keys here, from 100 through 600, the largest set of any region code in
        /// this class.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_325 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_325", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_350 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_350", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_375 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_375", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_NG_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_NG_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// US movie keys end in 100, 200, 300, 400 and 500; US_500 is the last MV_RATING key.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_MV_RATING_US_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_US_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_US_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_US_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_US_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_US_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_US_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_US_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_MV_RATING_US_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_MV_RATING_US_500", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal keeps the mixed-case Apps ending as written, so the resource entry has
        /// to carry the same spelling and casing.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_RATING_ALLOWD_Apps {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_ALLOWD_Apps", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same ALLOWD spelling as the Apps key above; the three ALLOWD keys differ only in their
        /// last segment.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_RATING_ALLOWD_MOVIES {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_ALLOWD_MOVIES", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_ALLOWD_TV_SHOWS {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_ALLOWD_TV_SHOWS", resourceCulture);
            }
        }
        
        /// <summary>
        /// The RATING_ region keys carry only a code and no number; there is one here for each
        /// region code used by the MV keys, plus RATING_REGION.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_RATING_AU {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_AU", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_CA {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_CA", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_DE {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_DE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_FR {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_FR", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_GB {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_GB", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_IE {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_IE", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_JP {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_JP", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_NG {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_NG", resourceCulture);
            }
        }
        
        /// <summary>
        /// RATING_REGION sits between RATING_NG and RATING_US because R falls between N and U in
        /// character order.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_RATING_REGION {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_REGION", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_RATING_US {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_RATING_US", resourceCulture);
            }
        }
        
        /// <summary>
        /// As with the movie keys, TV_RATING_0 and TV_RATING_1000 carry no region code and come
        /// before the AU keys.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_0 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_0", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_1000 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_1000", resourceCulture);
            }
        }
        
        /// <summary>
        /// AU TV keys end in 100, 200, 300, 400, 500, 550 and 575, a different set from the AU
        /// movie keys, so movie and TV numbers cannot be mapped onto each other by region alone.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_550 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_550", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_AU_575 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_AU_575", resourceCulture);
            }
        }
        
        /// <summary>
        /// CA TV keys end in 100 through 600 in steps of 100.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_CA_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_CA_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_CA_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_CA_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_CA_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_CA_300", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_CA_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_CA_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_CA_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_CA_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_CA_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_CA_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// DE TV keys repeat the DE movie numbers 100, 200, 500, 600 and 75, again with 75 last by
        /// character order.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_DE_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_DE_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_DE_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_DE_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_DE_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_DE_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_DE_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_DE_600", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_DE_75 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_DE_75", resourceCulture);
            }
        }
        
        /// <summary>
        /// FR TV keys end in 100, 200, 500 and 600, matching the FR movie keys.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_FR_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_FR_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_FR_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_FR_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_FR_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_FR_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_FR_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_FR_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// GB_500 is the single GB TV key among these getters, while GB has seven movie keys.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_GB_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_GB_500", resourceCulture);
            }
        }
        
        /// <summary>
        /// IE TV keys end in 100, 200, 400, 500 and 600.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_IE_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_IE_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_IE_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_IE_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_IE_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_IE_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_IE_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_IE_500", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_IE_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_IE_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// JP_500 is the single JP TV key here.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_JP_500 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_JP_500", resourceCulture);
            }
        }
        
        /// <summary>
        /// NG TV keys shown end in 200, 400 and 600.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_NG_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_NG_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_NG_400 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_NG_400", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_NG_600 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_NG_600", resourceCulture);
            }
        }
        
        /// <summary>
        /// US TV keys end in 100, 200 and 300; like every getter in the class, each returns the
        /// text for its key in the culture set by resourceCulture.
        /// </summary>
        internal static string POLICY_RESTRUCTIONS_TV_RATING_US_100 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_US_100", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_US_200 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_US_200", resourceCulture);
            }
        }
        
        internal static string POLICY_RESTRUCTIONS_TV_RATING_US_300 {
            get {
                return ResourceManager.GetString("POLICY_RESTRUCTIONS_TV_RATING_US_300", resourceCulture);
            }
        }
    }
}
