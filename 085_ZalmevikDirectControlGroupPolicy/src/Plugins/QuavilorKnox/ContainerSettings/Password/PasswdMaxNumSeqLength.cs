/*
 * Declares a computer-class numeric policy that stores one integer, maxNumSeq, under the key
 * KEY_NAME_KNOX_PASSCODE. Besides the identifier, category path, texts, icons and help page, it
 * gives NumericPolicyBase a Maximum of 10, a Minimum of 1 and a default of 5, plus a separate
 * BackwardCompatibleMaximum of 16. It is the only policy in this document that overrides that last
 * member.
 */
using System.Xml.XPath;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMaxNumSeqLength : NumericPolicyBase
    {
        public override string Id
        {
            get { return "{C35C735F-96D9-468E-B40F-41A8184C9A94}"; }
        }

        public override string[] Category
        {
            get { return new string[]{  Resources.POLICY_CATEGORY_QUAVILOR_KNOX, 
                                        Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                                        Resources.POLICY_CATEGORY_PASSCODE,
                                        Resources.POLICY_CATEGORY_ADVANCED_PASSCODE};}
        }

        public override string Title
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_NUM_SEQ_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PASSWD_MAX_NUM_SEQ_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_PASSWD_MAX_NUM_SEQ_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "maxNumSeq"; }
        }

        /// <summary>
        /// Set at 16, which is 6 above Maximum, so the two bounds are distinct values rather than
        /// one limit.
        /// </summary>
        protected override int BackwardCompatibleMaximum
        {
            get { return 16; }
        }
        protected override int Maximum
        {
            // Ten values, from 1 to 10, fall within Minimum and Maximum.
            get { return 10; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        protected override int Default
        {
            // 5 lies inside 1 to 10 and below both upper bounds.
            get { return 5; }
        }

        protected override string ExplainText { get { return Resources.POLICY_KNOX_PASSWD_MAX_NUM_SEQ_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_MAX_NUM_SEQ; } }
    }
}
