/*
 * Defines a computer-class numeric policy in the container passcode category. It is stored as
 * maxInactivity under KEY_NAME_KNOX_PASSCODE. NumericPolicyBase handles editing, range checks and
 * storage, using the bounds and default given here.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdAutoLock : NumericPolicyBase
    {
        public override string Id => "{2684ED7B-32DF-4F83-AADB-C4C0358CDD7D}";

        /// <summary>
        /// Unlike the application-management policies, this category path ends in the passcode
        /// group. It is built anew on each read.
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
            get { return R.POLICY_KNOX_PASSWD_AUTO_LOCK_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_PASSWD_AUTO_LOCK_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// Both icons are named as embedded resources and are shared with the other passcode
        /// policies.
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
            get { return R.POLICY_KNOX_PASSWD_AUTO_LOCK_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "maxInactivity"; }
        }

        /// <summary>
        /// The allowed range is 1 through int.MaxValue, so zero is excluded and any positive int is
        /// accepted.
        /// </summary>
        protected override int Maximum { get { return int.MaxValue; } }
        protected override int Minimum { get { return 1; } }
        /// <summary>
        /// The default of 15 lies inside the range above and must stay there if either bound
        /// changes.
        /// </summary>
        protected override int Default { get { return 15; } }
        protected override string ExplainText
        {
            get { return R.POLICY_KNOX_PASSWD_AUTO_LOCK_EXPLAIN; }
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_AUTO_LOCK;
            }
        }
    }
}
