/*
 * Declares the on/off setting stored as AllowFirmwareRecovery under KEY_NAME_SAFE_RESTRICTION.
 * Like its neighbours, every member is a constant override of BooleanPolicyBase, except that this
 * class does not override HelpPage.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowFirmwareRecovery : BooleanPolicyBase
    {
        public override string Id       { get { return "{3D2B048F-26B3-4600-B761-0812A006F7E2}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_FIRMWARE_RECOVERY_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_FIRMWARE_RECOVERY_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_FIRWARE_RECOVERY_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        protected override string ValueName { get { return "AllowFirmwareRecovery"; } }
        /// <summary>
        /// The class ends after this property with no HelpPage override. HelpPage is therefore
        /// whatever BooleanPolicyBase returns, not a page chosen for this setting.
        /// </summary>
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_FIRWARE_RECOVERY_EXPLAIN; } }
    }
}
