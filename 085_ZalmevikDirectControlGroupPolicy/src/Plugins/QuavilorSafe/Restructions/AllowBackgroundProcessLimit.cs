/*
 * Declares the on/off setting stored as AllowBackgroundProcessLimit under the shared
 * safe-restriction key. Every override returns a fixed value: a GUID, a Resources string, an
 * inherited icon name or key constant, or a string literal. So the class is pure configuration for
 * BooleanPolicyBase.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowBackgroundProcessLimit : BooleanPolicyBase
    {
        public override string Id       { get { return "{35A484BF-1618-43AE-8044-DB9759CD4E27}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_PROPERTIES_TITLE; } }
        /// <summary>
        /// The RestrictionsSettings icon pair is shared by every class in the Restructions folder.
        /// Only the size differs between the small and large properties.
        /// </summary>
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        /// <summary>
        /// This literal is the longest value name in the folder and still equals the class name
        /// exactly. Keep the two in step by hand, since nothing links them.
        /// </summary>
        protected override string ValueName { get { return "AllowBackgroundProcessLimit"; } }
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_ALLOW_BACKGROUND_PROCESS_LIMIT; } }
    }
}
