/*
 * Declares a computer-class numeric policy that stores one integer, minChangeLength, under the key
 * KEY_NAME_KNOX_PASSCODE. Its overrides give NumericPolicyBase the identifier, a three-entry
 * category path, texts, icons, help page, and a range of 1 to 16 with a default of 3.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMinLength : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{CD895CD6-DF95-449C-8BB0-F3DD47ECABC7}"; }
        }

        public override string[] Category
        {
            get { return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE};}
        }

        public override string Title
        {
            // Although the class is PasswdMinLength, its texts come from the MIN_CHANGE_LENGTH
            // resources and ValueName returns minChangeLength. The same value name must be used
            // wherever this setting is read.
            get { return Resources.POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "minChangeLength"; }
        }

        protected override int Maximum
        {
            // An upper bound of 16 with a lower bound of 1 gives sixteen accepted values.
            get { return 16; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        protected override int Default
        {
            // 3 lies inside 1 to 16.
            get { return 3; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MIN_CHANGE_LENGTH_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MIN_CHANGE_LENGTH; } }
    }
}
