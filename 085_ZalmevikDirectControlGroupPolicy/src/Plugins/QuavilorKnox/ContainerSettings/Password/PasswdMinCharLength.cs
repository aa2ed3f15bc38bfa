/*
 * Defines a computer-class numeric policy in the container passcode category. It is stored as
 * minPasswordLength under KEY_NAME_KNOX_PASSCODE. NumericPolicyBase handles editing and storage.
 * No HelpPage is overridden, so the inherited one applies.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdMinCharLength : NumericPolicyBase
    {
        public override string Id => "{0F8FEADD-00E2-45C7-A8A5-37D46C9C56B7}";

        /// <summary>
        /// This is the passcode category path, built anew on each read.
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
            get { return R.POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// The embedded icon resource names are the same as the other passcode policies.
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
            get { return R.POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "minPasswordLength"; }
        }

        /// <summary>
        /// Unlike the other numeric passcode policies, this range is tight: 4 through 16.
        /// </summary>
        protected override int Maximum { get { return 16; } }
        protected override int Minimum { get { return 4; } }
        /// <summary>
        /// The default of 6 falls between 4 and 16 and has to stay inside them if either bound
        /// moves.
        /// </summary>
        protected override int Default { get { return 6; } }

        protected override string ExplainText
        {
            get { return R.POLICY_KNOX_PASSWD_MIN_CHAR_LENGTH_EXPLAIN; }
        }
    }
}
