/*
 * Declares the on/off setting stored as AllowSafeMode under the shared safe-restriction key, using
 * the same restriction icons and categories as the rest of the folder. It does not override
 * HelpPage.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowSafeMode : BooleanPolicyBase
    {
        public override string Id       { get { return "{787766B3-B031-4313-A244-86E9561B5712}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        protected override string ValueName { get { return "AllowSafeMode"; } }
        /// <summary>
        /// No HelpPage override follows, so that member comes from BooleanPolicyBase. The explain
        /// text key here ends in VALUE_EXPLAIN, and a renamed resource must keep this exact key.
        /// </summary>
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SAFE_MODE_VALUE_EXPLAIN; } }
    }
}
