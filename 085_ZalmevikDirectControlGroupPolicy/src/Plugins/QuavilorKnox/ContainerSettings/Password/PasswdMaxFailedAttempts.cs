/*
 * Declares a computer-class numeric policy that stores one integer, maxFailedAttempts, under the
 * key KEY_NAME_KNOX_PASSCODE. Its overrides give NumericPolicyBase the identifier, a three-entry
 * category path without the advanced passcode category, texts, icons, help page, and a range of 1
 * to 15 with a default of 10.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMaxFailedAttempts : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{F8C49328-1860-4EC6-BF22-C660F01F4929}"; }
        }

        public override string[] Category
        {
            // Lists only the Knox, Knox container and passcode categories, so this policy is not
            // placed under the advanced passcode category.
            get { return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE};}
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_FAIL_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_FAIL_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }

        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_FAIL_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "maxFailedAttempts"; }
        }

        protected override int Maximum
        {
            // 15 is one below the 16 used by the character policies, which leaves fifteen allowed
            // values from 1 to 15.
            get { return 15; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        protected override int Default
        {
            // The default of 10 lies inside 1 to 15.
            get { return 10; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MAX_FAIL_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MAX_FAIL; } }
    }
}
