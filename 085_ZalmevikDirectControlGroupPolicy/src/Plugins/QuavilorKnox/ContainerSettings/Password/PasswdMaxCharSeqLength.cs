/*
 * Declares a computer-class numeric policy that stores one integer, maxCharSeq, under the key
 * KEY_NAME_KNOX_PASSCODE. Its overrides hand NumericPolicyBase the identifier, a category path
 * that includes the advanced passcode category, texts, icons, help page, and bounds of 1 and 16
 * with a default of 5. Apart from the value name, identifier and text resources, its members match
 * PasswdMaxCharOccurance.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMaxCharSeqLength : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{A2F206C8-A59A-405F-92B8-C13FB0E3B4F9}"; }
        }

        public override string[] Category
        {
            // There are four entries, the last being the advanced passcode category. The array is
            // rebuilt on every get.
            get { return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE,
                                        Resources.POLICY_CATEGORY_ADVANCED_PASSCODE};}
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "maxCharSeq"; }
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
            // The default of 5 sits within 1 to 16.
            get { return 5; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MAX_CHAR_SEQ_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MAX_CHAR_SEQ; } }
    }
}
