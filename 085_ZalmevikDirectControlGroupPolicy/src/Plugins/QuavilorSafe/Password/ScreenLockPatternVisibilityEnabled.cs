/*
 * Declares a computer-level on/off password policy built on BooleanPolicyBase and registered
 * through PolicyPluginAttribute. Every member returns a constant: a GUID, Resources strings,
 * base-class icon and key constants, a help-page entry and a literal value name. Any behaviour
 * comes from the base class.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class ScreenLockPatternVisibilityEnabled : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID string; no other policy Id in this document repeats it.
            get { return "{938BF359-82F5-4E97-94D6-E0FC9216C748}"; }
        }

        public override string[] Category
        {
            get
            {
                // Returned as a new two-entry array on each get, the same category pair the other
                // on/off password policies use.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_PASSCODE
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            get { return PasscodeSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return PasscodeSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Password key constant shared across the password policies in this document.
			get { return KEY_NAME_SAFE_PASSWORD; }
		}

		protected override string ValueName
		{
            // Literal equal to the class name but independent of it; it is what sets this policy's
            // value apart from the siblings under the same key.
            get { return "ScreenLockPatternVisibilityEnabled"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_ScreenLockPatternVisibilityEnabled_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_ScreenLockPatternVisibilityEnabled; }
        }
    }
}
