/*
 * Declares a computer-class numeric policy that stores one integer, maxCharOccur, under the key
 * KEY_NAME_KNOX_PASSCODE. Its overrides give NumericPolicyBase the identifier, a four-entry
 * category path ending in the advanced passcode category, display text, icons, help page, and a
 * range of 1 to 16 with a default of 5.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMaxCharOccurance : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{1CA200A2-28AC-4A7B-B975-A35B34A45046}"; }
        }

        public override string[] Category
        {
            // Unlike the age and failed-attempt policies, this path adds
            // POLICY_CATEGORY_ADVANCED_PASSCODE as a fourth entry after the passcode category. A
            // fresh array is returned on each read.
            get { return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE,
                                        Resources.POLICY_CATEGORY_ADVANCED_PASSCODE};}
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "maxCharOccur"; }
        }

        protected override int Maximum
        {
            // A range of 1 to 16 allows sixteen values.
            get { return 16; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        protected override int Default
        {
            // 5 lies inside the 1 to 16 range.
            get { return 5; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_OCCUR_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MAX_CHAR_OCCUR; } }
    }
}
