/*
 * Defines a computer-class numeric policy in the container passcode category. It is stored as
 * pinHistory under KEY_NAME_KNOX_PASSCODE. NumericPolicyBase does the editing and storage, using
 * the bounds and default set here.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdHistory : NumericPolicyBase
    {
        public override string Id => "{7C20DF4E-06F6-4E45-9E8D-CFD2C9EBDB31}";

        /// <summary>
        /// This is the passcode category path, built anew on every read.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { 
                R.POLICY_CATEGORY_QUAVILOR_KNOX, 
                R.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                R.POLICY_CATEGORY_PASSCODE
            };
            }
        }

        public override string Title
        {
            get { return R.POLICY_KNOX_PASSWD_HISTORY_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_PASSWD_HISTORY_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// The icon resource names are shared with the other passcode policies.
        /// </summary>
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
            get { return R.POLICY_KNOX_PASSWD_HISTORY_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "pinHistory"; }
        }

        /// <summary>
        /// Values from 1 to int.MaxValue are allowed, so zero is rejected and no small upper cap
        /// applies.
        /// </summary>
        protected override int Maximum { get { return int.MaxValue; } }
        protected override int Minimum { get { return 1; } }
        /// <summary>
        /// The default of 3 sits within those bounds.
        /// </summary>
        protected override int Default { get { return 3; } }
        protected override string ExplainText
        {
            get { return R.POLICY_KNOX_PASSWD_HISTORY_EXPLAIN; }
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_HISTORY;
            }
        }
    }
}
