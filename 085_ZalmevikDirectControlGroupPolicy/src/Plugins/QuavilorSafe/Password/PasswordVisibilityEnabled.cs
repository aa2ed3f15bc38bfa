/*
 * Declares a computer-level on/off password policy on BooleanPolicyBase, registered through
 * PolicyPluginAttribute. The class returns only constant identity, text, icon and location
 * strings, and the base class does the rest.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class PasswordVisibilityEnabled : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID string, distinct from every other policy Id in this document.
            get { return "{4D78938C-1A6B-4D25-A77E-728EA555013D}"; }
        }

        public override string[] Category
        {
            get
            {
                // Same two categories as the other on/off password policies in this document; the
                // array is built anew on each get.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_PASSCODE
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Shared with the other password policies here, so this key alone does not separate
			// this setting from theirs.
			get { return KEY_NAME_SAFE_PASSWORD; }
		}

		protected override string ValueName
		{
            // String literal identical to the class name but not derived from it; together with
            // the shared key, it is the part that differs from the sibling password policies.
            get { return "PasswordVisibilityEnabled"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_PasswordVisibilityEnabled_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_PasswordVisibilityEnabled; }
        }
    }
}
