/*
 * Declares a computer-scope on/off restriction named for device wipe by the user. It is built like
 * AllowDeviceUnenrollmentByUser: root-then-restrictions category, inherited restriction icons, and
 * KEY_NAME_COMMON_RESTRICTION as key. Only the GUID, the resource texts and the value name
 * "AllowDeviceWipeByUser" differ, and it likewise has no HelpPage override.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowDeviceWipeByUser : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{B9252721-0004-4C91-9875-35064D3654ED}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }
        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_COMMON_RESTRICTION; }
        }
        protected override string ValueName
        {
            // The value name equals the class name and is the only thing that separates this value
            // from AllowDeviceUnenrollmentByUser within their shared key.
            get { return "AllowDeviceWipeByUser"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_WIPE_BY_USER_EXPLAIN; }
        }
    }
}
