/*
 * Supplies the AllowStopSystemApp on/off restriction for the computer policy class as a set of
 * BooleanPolicyBase overrides. Each getter returns a constant, a CDG resource string or an
 * inherited name, so the class holds no state and its members can be read in any order.
 */
using Zalmevik.DirectControl.Util;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowStopSystemApp : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID identity, unique among the policy classes in these files.
            get { return @"{BD868017-2D80-46BC-B498-E3986739AB56}"; }
        }

        public override string[] Category
        {
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_PROPERTIES_TITLE; }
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
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Same key as every other restriction here; ValueName below is what separates this
            // setting within that key.
            get { return KEY_NAME_SAFE_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "AllowStopSystemApp"; }
        }

        protected override string ExplainText
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_STOP_SYSTEM_APP_EXPLAIN; }
        }

        public override string HelpPage
        {
            // The Util class is named in full because the bare name HelpPage here means this
            // property.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_STOP_SYSTEM_APP; }
        }
    }
}
