/*
 * Declares a computer-class numeric policy that stores one integer, minComplexChars, under the key
 * KEY_NAME_KNOX_PASSCODE. Its overrides give NumericPolicyBase the identifier, a three-entry
 * category path, texts, icons, help page, and a range of 1 to 11 with a default of 3.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMinComplexChar : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{DC1119ED-34AF-4D0B-B50F-3845B6759DB5}"; }
        }

        public override string[] Category
        {
            // The path ends at the passcode category, without the advanced passcode entry. A new
            // array is built on every read.
            get { return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE};}
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "minComplexChars"; }
        }

        protected override int Maximum
        {
            // 11 is the upper bound, giving eleven allowed values from 1 to 11.
            get { return 11; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        protected override int Default
        {
            // 3 lies within 1 to 11.
            get { return 3; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MIN_COMPLEX_CHAR_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MIN_COMPLEX_CHAR; } }
    }
}
