/*
 * Defines a computer-class on/off policy in the container passcode category. It is stored as the
 * value visible under KEY_NAME_KNOX_PASSCODE. BooleanPolicyBase does the editing and storage from
 * these overrides.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdVisibility : BooleanPolicyBase
    {
        public override string Id => "{13947A2C-3C0F-46E7-BE0D-8E60E05F99A3}";

        /// <summary>
        /// The category path ends in the passcode group and is rebuilt on every read.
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
            get { return R.POLICY_KNOX_PASSWD_VISIBILITY_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_PASSWD_VISIBILITY_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// Both icons name embedded resources shared with the other passcode policies.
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
            get { return R.POLICY_KNOX_PASSWD_VISIBILITY_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            // This literal is the registry value name the on/off setting is written to, so
            // renaming it makes the policy use a different value.
            get { return "visible"; }
        }

        protected override string ExplainText
        {
            get { return R.POLICY_KNOX_PASSWD_VISIBILITY_EXPLAIN; }
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_VISIBILITY;
            }
        }
    }
}
