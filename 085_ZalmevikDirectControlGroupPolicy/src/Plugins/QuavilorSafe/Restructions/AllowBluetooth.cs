/*
 * Declares the on/off setting stored as AllowBluetooth under the shared safe-restriction key. Each
 * member returns a constant, a Resources string or an inherited name, so the class has no state
 * and no required call order.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowBluetooth : BooleanPolicyBase
    {
        public override string Id       { get { return "{DF588D58-F1F4-4FE1-AE21-1E4DBB4AAC1F}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_VALUE_LABEL; } }
        /// <summary>
        /// All eight Restructions classes return KEY_NAME_SAFE_RESTRICTION here. They therefore
        /// share one key and differ only in ValueName, so two classes must never return the same
        /// value name.
        /// </summary>
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        protected override string ValueName { get { return "AllowBluetooth"; } }
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BLUETOOTH_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_ALLOW_BLUETOOTH; } }
    }
}
