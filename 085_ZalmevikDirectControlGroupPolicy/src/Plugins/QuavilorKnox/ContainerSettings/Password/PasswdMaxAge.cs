/*
 * Declares a computer-class numeric policy that stores one integer, maxPINAgeInDays, under the key
 * KEY_NAME_KNOX_PASSCODE. Every member overrides NumericPolicyBase to supply the identifier,
 * category path, display text, icons, value name, help page, and a range of 1 to Int32.MaxValue
 * with a default of 30.
 */
using System;
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMaxAge : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{F70C1C0F-6F70-48FD-88F9-D24717BFAD4E}"; }
        }

        public override string[] Category
        {
            // A new array is built on each read, so no caller shares another's copy. It lists the
            // Knox, Knox container and passcode categories in that order.
            get { return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE};}
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_AGE_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_AGE_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // The same embedded icon resource names are returned by each Passwd policy class in
            // this folder.
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }

        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_AGE_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "maxPINAgeInDays"; }
        }

        protected override int Maximum
        {
            // The upper bound is the largest int, 2147483647, so in practice only Minimum limits
            // the value.
            get { return Int32.MaxValue; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        protected override int Default
        {
            // 30 lies within the 1 to 2147483647 range set by Minimum and Maximum.
            get { return 30; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MAX_AGE_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MAX_AGE; } }
    }
}
