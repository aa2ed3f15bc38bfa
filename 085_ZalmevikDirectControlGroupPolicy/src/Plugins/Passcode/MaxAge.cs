/*
 * Declares a computer-scope passcode policy holding a whole number, "maxPINAgeInDays" under
 * KEY_NAME_PASSCODE, and hands its bounds and default to NumericPolicyBase through overrides. It
 * has no state or logic beyond these constant returns.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class MaxAge : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{18529578-CCAA-4D03-9916-456804430B54}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_PASSCODE }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_PASSCODE_MAX_AGE_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSCODE_MAX_AGE_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }
        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }
        /// <summary>
        /// Shares KEY_NAME_PASSCODE with AllowSimple, AutoLock and LockGracePeriod, with no
        /// SubKeyName of its own.
        /// </summary>
        public override string KeyName
        {
            get { return KEY_NAME_PASSCODE; }
        }
        protected override string ValueName
        {
            get { return "maxPINAgeInDays"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_PASSCODE_MAX_AGE_EXPLAIN; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSCODE_MAX_AGE_VALUE_LABEL; }
        }
        /// <summary>
        /// Upper bound 730, lower bound 1, default 30, so the default lies inside the range the two
        /// bounds set.
        /// </summary>
        protected override int Maximum
        {
            get { return 730; }
        }
        protected override int Minimum
        {
            get { return 1; }
        }
        protected override int Default
        {
            get { return 30; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_MAX_AGE; }
        }
    }
}
