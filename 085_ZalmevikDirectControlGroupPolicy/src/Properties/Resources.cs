/*
 * Exposes a fixed set of localized strings for policy settings. The keys are grouped by prefix
 * into vault password rules, numbered vault settings, VPN mode, LDAP entries, login items and
 * mail. Every property is a read-only static getter that passes its own key literal, with the
 * class-level resourceCulture, to the class-level ResourceManager and returns whatever string that
 * lookup yields. No other state is shared, and no call order is needed between getters. Each read
 * is an independent lookup, so two reads of one property can differ if resourceCulture changes in
 * between.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {
        
        /// <summary>
        /// Every getter here follows this pattern. The lookup runs on each read and nothing is
        /// cached. The key is the literal in the call, not the property name, so renaming the
        /// property leaves lookups intact while editing the literal changes which entry is found.
        /// Under the default ResourceManager rules the match is case-sensitive, and a null
        /// resourceCulture means the current UI culture is used. For an fr-CA UI, the search tries
        /// fr-CA, then fr, then the neutral resources.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// If no culture in that fallback chain holds an entry with this key, GetString returns
        /// null rather than throwing, so callers that concatenate or format the result must handle
        /// null. It throws only when no resource set can be loaded at all, or when the entry exists
        /// but is not a string.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_FAILED_ATTEMPT_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Vault password rules mostly pair each rule with four keys ending in _EXPLAIN, _LABEL,
        /// _PROPERTIES_TITLE and _TITLE. MAXIMUM_FAILED_ATTEMPT above has only the last two, so not
        /// every rule has all four getters.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MAXIMUM_PASSCODE_AGE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each minimum-count rule (digits, lower case, password length, special characters, upper
        /// case) repeats the same four suffixes. Adding a rule means adding four getters and four
        /// matching resource entries, because no getter composes a key at runtime.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_MINIMUM_DIGITS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_DIGITS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_DIGITS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_DIGITS_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// _PROPERTIES_TITLE and _TITLE are independent keys. A change to one entry in the
        /// resources never affects the other, and a missing one is not filled from its sibling.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_MINIMUM_DIGITS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_DIGITS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_DIGITS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_DIGITS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_LOWER_CASE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_PASSWORD_LENGTH_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_SPECIAL_CHARACTERS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_MINIMUM_UPPER_CASE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// PASSWORD_HISTORY also uses the four-suffix layout. These getters differ from the other
        /// rules' getters only in the literal key, so a copied getter that keeps the old literal
        /// quietly returns the other rule's text.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_PASSWORD_HISTORY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_PASSWORD_HISTORY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_PASSWORD_HISTORY_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_PASSWORD_HISTORY_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_PASSWORD_HISTORY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_PASSWORD_HISTORY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_PASSWORD_HISTORY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_PASSWORD_HISTORY_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// SETTING1, SETTING2 and SETTING3 each add a fifth key ending in _EMPTY_MSG to the four
        /// usual suffixes. That gives five getters per numbered setting and fifteen in all.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_SETTING1_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING1_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING1_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING1_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING1_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING1_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING1_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING1_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING1_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING1_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING2_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING2_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING2_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING2_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING2_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING2_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING2_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING2_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING2_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING2_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING3_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING3_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING3_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING3_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING3_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING3_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING3_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING3_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_SETTING3_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_SETTING3_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// TIME_BOMB_PERIOD goes back to the four-suffix layout and has no _EMPTY_MSG key.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_TIME_BOMB_PERIOD_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// UNLOCK_SCREEN_MSG carries an _EMPTY_MSG key like the numbered settings, so its group has
        /// five getters.
        /// </summary>
        internal static string POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_EMPTY_MSG {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_EMPTY_MSG", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_UNLOCK_SCREEN_MSG_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VAULT_WARNING_PASSWORD_EXPRIY_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The VPN group uses its own suffix set. It has a _CHECK_EMPTY key and a group-level
        /// _TITLE, and its MODE keys put their value text under _VALUE_LABEL rather than _LABEL.
        /// </summary>
        internal static string POLICY_KNOX_VPN_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VPN_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VPN_MODE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VPN_MODE_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// MODE_PROPERTIES_TITLE and the group-level VPN_TITLE are distinct keys. A missing entry
        /// for one never falls back to the other, because ResourceManager fallback moves across
        /// cultures, not across keys.
        /// </summary>
        internal static string POLICY_KNOX_VPN_MODE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VPN_MODE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VPN_MODE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VPN_MODE_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VPN_MODE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VPN_MODE_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_KNOX_VPN_TITLE {
            get {
                return ResourceManager.GetString("POLICY_KNOX_VPN_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The LDAP group holds twenty getters. These are _CHECK_EMPTY, five _COLUMN_ keys,
        /// _EXPLAIN, HOST_DUPLICATE, _PROPERTIES_TITLE, _TITLE, nine _VALIDATE_ keys and
        /// _VALUE_LABEL.
        /// </summary>
        internal static string POLICY_LDAP_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_CHECK_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        /// The five _COLUMN_ keys (description, host, name, scope, search base) are separate
        /// getters. The SEARCH_BASE column key and the SEARCHBASE validation key differ by an
        /// underscore, so neither can be built from the other by string concatenation.
        /// </summary>
        internal static string POLICY_LDAP_COLUMN_DESCRIPTION {
            get {
                return ResourceManager.GetString("POLICY_LDAP_COLUMN_DESCRIPTION", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_COLUMN_HOST {
            get {
                return ResourceManager.GetString("POLICY_LDAP_COLUMN_HOST", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_LDAP_COLUMN_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_COLUMN_SCOPE {
            get {
                return ResourceManager.GetString("POLICY_LDAP_COLUMN_SCOPE", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_COLUMN_SEARCH_BASE {
            get {
                return ResourceManager.GetString("POLICY_LDAP_COLUMN_SEARCH_BASE", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_LDAP_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// HOST_DUPLICATE sits outside the _VALIDATE_ segment that NAME_DUPLICATE uses, so a search
        /// for validation texts by that segment would not find it.
        /// </summary>
        internal static string POLICY_LDAP_HOST_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_LDAP_HOST_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LDAP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LDAP_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The nine _VALIDATE_ keys cover six empty checks (description, host, name, scope, search
        /// base, user name), two invalid checks (host, user name) and one duplicate check (name).
        /// Each is a separate literal looked up exactly as written.
        /// </summary>
        internal static string POLICY_LDAP_VALIDATE_DESCRICPTION_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_DESCRICPTION_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_HOST_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_HOST_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_NAME_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_NAME_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_NAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_SCOPE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_SCOPE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_SEARCHBASE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_SEARCHBASE_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_USERNAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_USERNAME_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALIDATE_USERNAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALIDATE_USERNAME_INVALID", resourceCulture);
            }
        }
        
        internal static string POLICY_LDAP_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_LDAP_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The login-items keys split into subgroups by the segment after POLICY_LOGIN_ITEMS_:
        /// ALLOW_SKIP_BY_SHIFT_KEY, APPLICATIONS, AUTHENTICATED_NETWORK_MOUNT(S), ITEMS and
        /// NETWORK_MOUNTS. These are followed by shared _VALIDATE_ keys.
        /// </summary>
        internal static string POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// This subgroup ends at its _VALUE_LABEL and has four getters. It has no _CHECK_EMPTY or
        /// _COLUMN_ keys, unlike the list subgroups that follow.
        /// </summary>
        internal static string POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// APPLICATIONS, ITEMS and NETWORK_MOUNTS each have seven getters: _CHECK_EMPTY, two
        /// _COLUMN_ keys, _EXPLAIN, _PROPERTIES_TITLE, _TITLE and _VALUE_LABEL. NETWORK_MOUNTS
        /// names its second column URL, where the other two use NAME.
        /// </summary>
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_COLUMN_HIDE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_COLUMN_HIDE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_COLUMN_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_APPLICATIONS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_APPLICATIONS_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// This subgroup's _EXPLAIN key uses the singular MOUNT, while its other four keys use
        /// MOUNTS, and it has no _COLUMN_ keys. Each getter passes its literal as written, so both
        /// spellings must exist as resource entries for every getter to return text.
        /// </summary>
        internal static string POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNT_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNT_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_COLUMN_HIDE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_COLUMN_HIDE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_COLUMN_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_ITEMS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_ITEMS_VALUE_LABEL", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_COLUMN_HIDE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_COLUMN_HIDE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_COLUMN_URL {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_COLUMN_URL", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_EXPLAIN", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_TITLE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_TITLE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Validation keys come in _DUPLICATE and _EMPTY pairs for APPLICATION, ITEM and URL. Their
        /// singular segments do not match the plural subgroup names above, so they cannot be
        /// derived from those names.
        /// </summary>
        internal static string POLICY_LOGIN_ITEMS_VALIDATE_APPLICATION_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_VALIDATE_APPLICATION_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_VALIDATE_APPLICATION_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_VALIDATE_APPLICATION_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_VALIDATE_ITEM_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_VALIDATE_ITEM_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_VALIDATE_ITEM_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_VALIDATE_ITEM_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_VALIDATE_URL_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_VALIDATE_URL_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string POLICY_LOGIN_ITEMS_VALIDATE_URL_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_LOGIN_ITEMS_VALIDATE_URL_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter above, these return null for an absent key rather than an empty
        /// string. If an empty-check text is itself missing from the resources, the caller receives
        /// null.
        /// </summary>
        internal static string POLICY_MAIL_CHECK_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_CHECK_EMPTY", resourceCulture);
            }
        }
        
        internal static string POLICY_MAIL_COLUMN_NAME {
            get {
                return ResourceManager.GetString("POLICY_MAIL_COLUMN_NAME", resourceCulture);
            }
        }
        
        internal static string POLICY_MAIL_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_MAIL_EXPLAIN", resourceCulture);
            }
        }
    }
}
