/*
 * Declares a computer-scope on/off restriction named for device unenrollment by the user, in the
 * root-then-restrictions category, with value name "AllowDeviceUnenrollmentByUser" under
 * KEY_NAME_COMMON_RESTRICTION. Icons come from the inherited RestrictionsSettings_16x16 and
 * RestrictionsSettings_32x32 members rather than literal paths, and no HelpPage is overridden.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowDeviceUnenrollmentByUser : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{672EEC9D-453F-4706-B9CA-F42D0483A7FC}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            // An inherited member instead of a literal resource path, used by all three
            // restriction classes in these files.
            get { return RestrictionsSettings_16x16; }
        }
        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // Shares KEY_NAME_COMMON_RESTRICTION with AllowDeviceWipeByUser; AllowLocationTracking
            // uses KEY_NAME_RESTRICTION instead.
            get { return KEY_NAME_COMMON_RESTRICTION; }
        }
        protected override string ValueName
        {
            get { return "AllowDeviceUnenrollmentByUser"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_DEVICE_UNENROLL_BY_USER_EXPLAIN; }
        }
    }
}
