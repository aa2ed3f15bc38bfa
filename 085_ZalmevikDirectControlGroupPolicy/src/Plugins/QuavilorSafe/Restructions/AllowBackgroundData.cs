/*
 * Declares the on/off setting stored as AllowBackgroundData under KEY_NAME_SAFE_RESTRICTION,
 * tagged with PolicyClass.ComputerRole. Its members only return constants, resource strings or
 * inherited icon names, so reading them has no side effects and order does not matter.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowBackgroundData : BooleanPolicyBase
    {
        public override string Id       { get { return "{68CB0393-FECD-42F7-8FE1-72BD5691DE89}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        /// <summary>
        /// The value name matches the class name only by convention. The two are separate, and the
        /// stored name is what ties this setting to its value under the restriction key.
        /// </summary>
        protected override string ValueName { get { return "AllowBackgroundData"; } }
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_DATA_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_ALLOW_BACKGROUND_DATA; } }
    }
}
