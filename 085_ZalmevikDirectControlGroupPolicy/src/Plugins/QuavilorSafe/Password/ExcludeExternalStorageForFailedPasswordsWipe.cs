/*
 * Declares a computer-level on/off policy, registered through PolicyPluginAttribute, whose
 * behaviour comes entirely from BooleanPolicyBase. The class only answers that base with constant
 * identity, display text, icon and storage-location strings. These come from Resources, HelpPage
 * and base-class constants.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    [PolicyPluginAttribute(PolicyClass.Computer)]
    internal class ExcludeExternalStorageForFailedPasswordsWipe : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID string returned on every get; no other policy in this document shares it,
            // so it tells this policy apart from its siblings.
            get { return "{136C2F17-EEEC-48BE-B922-B86472F6B8BC}"; }
        }

        public override string[] Category
        {
            get
            {
                // A new array is built on each get, so a caller that edits the returned array
                // cannot change what later calls return.
                return new string[] {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_PASSCODE
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_VALUE_LABEL; }
        }
		public override string KeyName
		{
			// Shared password key constant from the base class; every password policy in this
			// document returns it, and only ValueName differs between them.
			get { return KEY_NAME_SAFE_PASSWORD; }
		}

		protected override string ValueName
		{
            // Literal that matches the class name but is not derived from it, so renaming the
            // class leaves the stored value name unchanged.
            get { return "ExcludeExternalStorageForFailedPasswordsWipe"; }
		}

		protected override string ExplainText
		{
			get { return Resources.POLICY_PASSWORD_SAFE_ExcludeExternalStorageForFailedPasswordsWipe_EXPLAIN; }
		}

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_ExcludeExternalStorageForFailedPasswordsWipe; }
        }
    }
}
