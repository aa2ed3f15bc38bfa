/*
 * Declares a computer-scope passcode policy whose value "maxFailedAttempts" is picked from a fixed
 * list, with a wider list kept for backward compatibility. Both lists are static and shared by all
 * instances. It writes under a literal path plus the subkey "iOSSettings\Passcode" rather than
 * KEY_NAME_PASSCODE. It also supplies the enforced-mode label text and an IsShowLabel check that
 * reads CCModeEnable from a QuavilorKnoxSettings subkey of the key it is given; DeviceEncryption
 * has the same check.
 */
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class MaxFailedAttempts : SelectionPolicyBase
    {        
        /// <summary>
        /// Fourteen entries: "-1" shown as "--", then every count from 4 to 16. Counts 11 to 16
        /// exist only here and not in ALLOWED_VALUES.
        /// </summary>
        private static Dictionary<string, string> BACKWARD_COMPATIBLE_ALLOWED_VALUES = new Dictionary<string, string>()
        {
            {"-1", "--"},
            {"4", "4"},
            {"5", "5"},
            {"6", "6"},
            {"7", "7"},
            {"8", "8"},
            {"9", "9"},
            {"10", "10"},
            {"11", "11"},
            {"12", "12"},
            {"13", "13"},
            {"14", "14"},
            {"15", "15"},
            {"16", "16"},
        };

        /// <summary>
        /// Seven current choices, 4 through 10, each shown as its own number.
        /// </summary>
        private static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>()
        {
            {"4", "4"},
            {"5", "5"},
            {"6", "6"},
            {"7", "7"},
            {"8", "8"},
            {"9", "9"},
            {"10", "10"},
        };

        public override string Id
        {
            get { return "{97C9389F-DCEF-43E6-B5B2-FCAA110F8446}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_PASSCODE }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_PASSCODE_MAX_FAIL_TITLE; }
        }

        protected override string LabelText
        {
            get { return Resources.POLICY_KNOX_ENABEL_CC_MODE_ENFORCED_DESCRIPTION; }
        }
        /// <summary>
        /// Shows the label only when QuavilorKnoxSettings holds CCModeEnable as the string "1"; any
        /// other type or value hides it.
        /// </summary>
        protected override bool IsShowLabel(RegistryKey reg)
        {
            // Dereferences reg, so a null key throws. A missing QuavilorKnoxSettings subkey gives
            // null, and the method returns false.
            RegistryKey knoxSettings = reg.OpenSubKey("QuavilorKnoxSettings");
            if (knoxSettings != null)
            {
                foreach (string name in knoxSettings.GetValueNames())
                {
                    // Scans the value names in turn. If CCModeEnable holds "1", the match returns
                    // true at once; if it holds "0", the loop runs to the end and falls through to
                    // false.
                    if ((name == "CCModeEnable") &&
                        (knoxSettings.GetValue(name) as string == "1"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSCODE_MAX_FAIL_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }
        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }
        public override string KeyName
        {
            // Full path written out here instead of KEY_NAME_PASSCODE, with the passcode part in
            // SubKeyName, so the check above can open QuavilorKnoxSettings from the key passed in.
            get { return "Software\\Policies\\Zalmevik"; }
        }
        protected override string SubKeyName
        {
            // One string with two levels; after the backslash escape, the relative path is
            // iOSSettings\Passcode below KeyName.
            get { return "iOSSettings\\Passcode"; }
        }
        protected override string ValueName
        {
            get { return "maxFailedAttempts"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_PASSCODE_MAX_FAIL_EXPLAIN; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSCODE_MAX_FAIL_VALUE_LABEL; }
        }
        protected override Dictionary<string, string> AllowedValuesForBackwardCompatibility
        {
            get { return BACKWARD_COMPATIBLE_ALLOWED_VALUES; }
        }
        protected override Dictionary<string, string> AllowedValues
        {
            get { return ALLOWED_VALUES; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_MAX_FAILED_ATTEMPTS; }
        }
    }
}
