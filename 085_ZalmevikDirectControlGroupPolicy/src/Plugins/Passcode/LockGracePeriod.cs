/*
 * Declares a computer-scope passcode policy, "maxGracePeriod" under KEY_NAME_PASSCODE, whose value
 * comes from a fixed list of six choices in one static table. Unlike AutoLock and
 * MaxFailedAttempts, it overrides only AllowedValues and not
 * AllowedValuesForBackwardCompatibility.
 */
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class LockGracePeriod : SelectionPolicyBase
    {
        /// <summary>
        /// Keys are numeric strings and values are texts read from Resources, each paired with a
        /// resource named for a time span; for example, "240" pairs with OPTION_TIME_4_HOURS.
        /// Because the field is static, these texts are fetched once at type initialization, and
        /// the table keeps them even if the UI culture changes later.
        /// </summary>
        private static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>()
        {
            {"0", Resources.OPTION_TIME_IMMEDIATELY},
            {"1", Resources.OPTION_TIME_1_MINUTE},
            {"5", Resources.OPTION_TIME_5_MINUTES},
            {"15", Resources.OPTION_TIME_15_MINUTES},
            {"60", Resources.OPTION_TIME_1_HOUR},
            {"240", Resources.OPTION_TIME_4_HOURS}
        };

        public override string Id
        {
            get { return "{643F9457-F06C-4659-9763-81B539E7B45A}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_PASSCODE }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_PASSCODE_LOCK_GRACE_PERIOD_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSCODE_LOCK_GRACE_PERIOD_PROPERTIES_TITLE; }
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
            get { return "maxGracePeriod"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_PASSCODE_LOCK_GRACE_PERIOD_EXPLAIN; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSCODE_LOCK_GRACE_PERIOD_VALUE_LABEL; }
        }
        protected override Dictionary<string, string> AllowedValues
        {
            get { return ALLOWED_VALUES; }
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_LOCK_GRACE_PERIOD; }
        }
    }
}
