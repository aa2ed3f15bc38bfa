/*
 * Declares a computer-scope passcode policy whose value, "maxInactivity" under KEY_NAME_PASSCODE,
 * is picked from a fixed list. SelectionPolicyBase receives two tables through overrides:
 * AllowedValues holds the current choices, and AllowedValuesForBackwardCompatibility holds a
 * larger set. Both tables are private static fields shared by every instance, and nothing in the
 * class changes them after initialization.
 */
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AutoLock : SelectionPolicyBase
    {
        /// <summary>
        /// Eight entries: the six current choices, plus "-1" paired with the text "--", plus "15".
        /// A key that appears only here, such as "15", is absent from ALLOWED_VALUES.
        /// </summary>
        private static Dictionary<string, string> BACKWARD_COMPATIBLE_ALLOWED_VALUES = new Dictionary<string, string>()
        {
            {"-1", "--"},
            {"1", "1"},
            {"2", "2"},
            {"3", "3"},
            {"4", "4"},
            {"5", "5"},
            {"10", "10"},
            {"15", "15"},
        };

        /// <summary>
        /// Each key is paired with identical text, so every choice from "1" up to "10" shows as its
        /// own number.
        /// </summary>
        private static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>()
        {
            {"1", "1"},
            {"2", "2"},
            {"3", "3"},
            {"4", "4"},
            {"5", "5"},
            {"10", "10"},
        };

        public override string Id
        {
            get { return "{387C16C7-DA3C-417C-804A-DC0182EE374E}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_PASSCODE }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_PASSCODE_AUTO_LOCK_TITLE; }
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
            get { return KEY_NAME_PASSCODE; }
        }
        protected override string ValueName
        {
            get { return "maxInactivity"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_PASSCODE_AUTO_LOCK_EXPLAIN; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSCODE_AUTO_LOCK_VALUE_LABEL; }
        }
        protected override Dictionary<string, string> AllowedValues
        {
            get { return ALLOWED_VALUES; }
        }
        protected override Dictionary<string, string> AllowedValuesForBackwardCompatibility
        {
            get { return BACKWARD_COMPATIBLE_ALLOWED_VALUES; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_AUTO_LOCK; }
        }
    }
}
