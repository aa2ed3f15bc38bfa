namespace Zalmevik.DirectControl.GroupPolicy.UI.Properties {
    internal partial class Resources {

        /// <summary>
        ///   Looks up a localized string similar to Mail Properties.
        /// </summary>
        internal static string POLICY_MAIL_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_MAIL_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchange ActiveSync accounts.
        /// </summary>
        internal static string POLICY_MAIL_TITLE {
            get {
                return ResourceManager.GetString("POLICY_MAIL_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user name is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_DISPLAY_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_DISPLAY_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The email address is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_EMAIL_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_EMAIL_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server name is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_HOST_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_HOST_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server name that is entered is not valid..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_HOST_INVALID {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_HOST_INVALID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The incoming mail server name is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_IN_SERVER_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_IN_SERVER_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An account with this name already exists..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_NAME_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_NAME_DUPLICATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The account name is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_NAME_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_NAME_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The outgoing mail server name is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_OUT_SERVER_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_OUT_SERVER_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The port number is blank..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_PORT_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_PORT_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user name that is entered is not valid..
        /// </summary>
        internal static string POLICY_MAIL_VALIDATE_USERNAME_INVALID {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALIDATE_USERNAME_INVALID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Accounts.
        /// </summary>
        internal static string POLICY_MAIL_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_MAIL_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Users can set a passcode that is blank or contains repeating or sequential characters, such as 5555 or ABCD.
        /// </summary>
        internal static string POLICY_PASSCODE_ALLOW_SIMPLE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_ALLOW_SIMPLE_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow Simple Passcodes Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_ALLOW_SIMPLE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_ALLOW_SIMPLE_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow Simple Passcodes (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_ALLOW_SIMPLE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_ALLOW_SIMPLE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow simple values.
        /// </summary>
        internal static string POLICY_PASSCODE_ALLOW_SIMPLE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_ALLOW_SIMPLE_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_PASSCODE_AUTO_LOCK_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_AUTO_LOCK_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auto Lock Timeout (minutes) (iOS 8.1.3 or greater).
        /// </summary>
        internal static string POLICY_PASSCODE_AUTO_LOCK_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_AUTO_LOCK_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeout value.
        /// </summary>
        internal static string POLICY_PASSCODE_AUTO_LOCK_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_AUTO_LOCK_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users cannot reuse the specified number of the most recently used passcodes (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_HISTORY_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_HISTORY_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode History Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_HISTORY_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_HISTORY_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode History (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_HISTORY_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_HISTORY_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode history value.
        /// </summary>
        internal static string POLICY_PASSCODE_HISTORY_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_HISTORY_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Amount of time in minutes for which the device can be idle without asking for the passcode when it locks.
        /// </summary>
        internal static string POLICY_PASSCODE_LOCK_GRACE_PERIOD_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_LOCK_GRACE_PERIOD_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Grace Period Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_LOCK_GRACE_PERIOD_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_LOCK_GRACE_PERIOD_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock Grace Period (minutes) (iOS 8.1.3 or greater).
        /// </summary>
        internal static string POLICY_PASSCODE_LOCK_GRACE_PERIOD_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_LOCK_GRACE_PERIOD_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock grace period value.
        /// </summary>
        internal static string POLICY_PASSCODE_LOCK_GRACE_PERIOD_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_LOCK_GRACE_PERIOD_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode expires after the specified number of days (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_MAX_AGE_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_AGE_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Passcode Age Duration Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_MAX_AGE_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_AGE_PROPERTIES_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Passcode Age Duration (days) (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_MAX_AGE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_AGE_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Passcode age duration value.
        /// </summary>
        internal static string POLICY_PASSCODE_MAX_AGE_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_AGE_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Specifies the number of failed passcode attempts allowed before the device is wiped. Must be between 4 and 11. To disable device wipe, specify zero (0) (iOS 8.3 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_MAX_FAIL_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_FAIL_EXPLAIN", resourceCulture);
            }
        }

        internal static string POLICY_PASSCODE_MAX_FAIL_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_FAIL_PROPERTIES_TITLE", resourceCulture);
            }
        }

        internal static string POLICY_PASSCODE_MAX_FAIL_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_FAIL_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Maximum number of failed passcode attempts value.
        /// </summary>
        internal static string POLICY_PASSCODE_MAX_FAIL_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MAX_FAIL_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passwords must have at least the specified number of complex characters. A complex character is a character other than a number or letter, such as &amp;, %, $, and #. If the "Require Alphanumeric Value" policy is enabled, this number must be less than or equal to the value specified there (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_COMPLEX_CHAR_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_COMPLEX_CHAR_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Number of Complex Characters Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_COMPLEX_CHAR_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_COMPLEX_CHAR_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Number of Complex Characters (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_COMPLEX_CHAR_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_COMPLEX_CHAR_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minimum number of complex characters value.
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_COMPLEX_CHAR_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_COMPLEX_CHAR_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcodes must contain at least the specified number of characters.
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_LENGTH_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_LENGTH_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Passcode Length Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_LENGTH_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_LENGTH_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Passcode Length (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_LENGTH_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_LENGTH_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum number of length value.
        /// </summary>
        internal static string POLICY_PASSCODE_MIN_LENGTH_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_MIN_LENGTH_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcodes must contain at least one letter and one number (iOS 7 or later)..
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Require Alphanumeric Value Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Require Alphanumeric Value (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcodes must contain at least one letter and one number (iOS 7 or later)..
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRE_ALPHANUMERIC_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Users must set a passcode to protect their email and other data (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRED_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRED_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Require Passcode Properties.
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRED_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRED_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Require Passcode on Device (iOS 7 or later).
        /// </summary>
        internal static string POLICY_PASSCODE_REQUIRED_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSCODE_REQUIRED_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to If enabled, removable SIM cards are not wiped when device wipe is triggered by exceeding max passcode attempts (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude removable SIM cards Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exclude Removable SIM Cards from Wipe (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exclude removable SIM cards.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to forbidden strings.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_CHECK_EMTPY {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_CHECK_EMTPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A list of passcode strings that are not allowed. The items in the list are concatenated as the passcode is being input or changed. The combined result is then searched in a case-insensitive way for each of the forbidden strings as passcodes are compared. If a forbidden string is found, the passcode is rejected (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode Forbidden Strings Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode Forbidden Strings (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbidden strings.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_FIELD {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_FIELD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbidden strings.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forbidden strings value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Maximum number of occurrences of a character that can appear in a passcode. For example, if this parameter is specified as 2, a passcode 5555 would fail (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Character Occurrences Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Character Occurrences (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum character occurrences value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum length of character sequence that can appear in the passcode. For example, if this parameter is specified as 3, a passcode of [Aa-Zz]3 would fail (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Character Sequence Length Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Character Sequence Length (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum character sequence length value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumCharacterSequenceLength_VALUE_LABEL", resourceCulture);
            }
        }

        internal static string POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Infected Devices Maximum Passcode Attempts Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_PROPERTIES_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Infected Devices Maximum Passcode Attempts (iOS 8.3 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Maximum number of failed passcode attempts.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumFailedPasswordsForDeviceDisable_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Maximum length of numeric sequence that can appear in the passcode. For example, if this parameter is specified as 3, a passcode such as 1234 or 4321 would fail (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Numeric Sequence Length Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Numeric Sequence Length (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Numeric sequence length value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MaximumNumericSequenceLength_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum number of characters a new passcode must differ from the previous passcode (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Change Length Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Change Length (iOS 8.1 or later).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Character Change Length.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_MinimumCharacterChangeLength_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The passcode pattern is blank..
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PASSWORD_PATTERN_VALIDATE_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PASSWORD_PATTERN_VALIDATE_EMPTY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The amount of time in minutes a user can spend making a change to a passcode. After the timeout period, if no change has been made, the application changes to the Quarantined state.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordChangeTimeout_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordChangeTimeout_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PasscodeChangeTimeout Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordChangeTimeout_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordChangeTimeout_PROPERTIES_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Passcode Change Grace Period (minutes).
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordChangeTimeout_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordChangeTimeout_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Password Change Grace Period value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordChangeTimeout_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordChangeTimeout_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The password pattern is a regular expression. For example, .\d\d\d\d.* matches any passcode with four consecutive numbers..
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordPattern_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordPattern_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode Pattern Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordPattern_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordPattern_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode Pattern.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordPattern_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordPattern_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passcode pattern value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordPattern_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordPattern_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to NA.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PasswordVisibilityEnabled Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device Registry Password Visible.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device registry password visible value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to NA.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_EXPLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ScreenLockPatternVisibilityEnabled Properties.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_PROPERTIES_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device Registry Screen Lock Pattern Visible.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_TITLE {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_TITLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device registry screen lock pattern visible value.
        /// </summary>
        internal static string POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_VALUE_LABEL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bundle ID.
        /// </summary>
        internal static string POLICY_PER_APP_VPN_COLUMN_LABEL_BUNDLE_ID {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_COLUMN_LABEL_BUNDLE_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Package Name.
        /// </summary>
        internal static string POLICY_PER_APP_VPN_COLUMN_LABEL_PACKAGE_NAME {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_COLUMN_LABEL_PACKAGE_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VPN.
        /// </summary>
        internal static string POLICY_PER_APP_VPN_COLUMN_LABEL_VPN {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_COLUMN_LABEL_VPN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bundle ID.
        /// </summary>
        internal static string POLICY_PER_APP_VPN_LABEL_BUNDLE_ID {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_LABEL_BUNDLE_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The application that is entered already exists..
        /// </summary>
        internal static string POLICY_PER_APP_VPN_VALIDATE_APP_DUPLICATE {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_VALIDATE_APP_DUPLICATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The application that is entered is blank..
        /// </summary>
        internal static string POLICY_PER_APP_VPN_VALIDATE_APP_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_VALIDATE_APP_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The VPN is blank..
        /// </summary>
        internal static string POLICY_PER_APP_VPN_VALIDATE_VPN_EMPTY {
            get {
                return ResourceManager.GetString("POLICY_PER_APP_VPN_VALIDATE_VPN_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCESS {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read Only.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCESS_READ_ONLY {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCESS_READ_ONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request Authentication.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Specifies whether users can modify accounts when the device is supervised. This is defined by the iOS profile document (iOS 7 or later).
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow Account Modification Properties.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow Account Modification (Supervised Only) (iOS 7 or later).
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow account modification.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ACCOUNT_MODIFICATION_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specifies whether users can add friends to their Game Center friends list. This is defined by the iOS profile document (iOS 7 or later).
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow Add Game Center Friend Properties.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow Add Game Center Friend (iOS 7 or later).
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow add Game Center friend.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_VALUE_LABEL {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_ADD_GAME_CENTER_FRIEND_VALUE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specifies whether users can use AirDrop for sending and receiving content (iOS 7 or later).
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_AIR_DROP_EXPLAIN {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIR_DROP_EXPLAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow AirDrop Properties.
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_AIR_DROP_PROPERTIES_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIR_DROP_PROPERTIES_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow AirDrop (iOS 7 or later).
        /// </summary>
        internal static string POLICY_RESTRICTIONS_ALLOW_AIR_DROP_TITLE {
            get {
                return ResourceManager.GetString("POLICY_RESTRICTIONS_ALLOW_AIR_DROP_TITLE", resourceCulture);
            }
        }
    }
}
