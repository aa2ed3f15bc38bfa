/*
 * Declares a computer-scope on/off restriction for location tracking in the root-then-restrictions
 * category, with the inherited restriction icons. Its value "LocationTracking" goes under
 * KEY_NAME_RESTRICTION, a different constant from the one the other two restriction classes use,
 * and unlike them it overrides HelpPage.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowLocationTracking : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{4CC4D6BD-2E67-4247-94A8-48964FEA1980}"; }
        }
        public override string[] Category
        {
            // Same two-level category array as the other two restriction classes.
            get { return new[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        protected override string ValueName
        {
            // The value name drops the class name's "Allow" prefix: "LocationTracking", not
            // "AllowLocationTracking".
            get { return "LocationTracking"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_RESTRICTIONS_LOCATION_TRACKING_ALLOW_EXPLAIN; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_ALLOW_JAILBREAK; }
        }
    }
}
