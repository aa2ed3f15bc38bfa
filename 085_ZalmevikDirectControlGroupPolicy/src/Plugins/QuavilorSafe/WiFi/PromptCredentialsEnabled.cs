/*
 * Declares the on/off setting stored as PromptCredentialsEnabled under KEY_NAME_SAFE_WIFIPOLICY,
 * listed under the product and Wi-Fi categories. Every member is a read-only constant override of
 * BooleanPolicyBase, so no state or call order is involved.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.WiFi
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class PromptCredentialsEnabled : BooleanPolicyBase
    {
        public override string Id       { get { return "{F5AEA2E7-2EBA-48DC-87D7-399F7D06CB16}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_WIFI }; } }
        public override string Title    { get { return Resources.POLICY_WIFI_SAFE_PromptCredentialsEnabled_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_WIFI_SAFE_PromptCredentialsEnabled_PROPERTIES_TITLE; } }
        /// <summary>
        /// The WiFiSettings icon pair follows the same small and large naming pattern as the
        /// restriction and VPN icons.
        /// </summary>
        public override string SmallIcon { get { return WiFiSettings_16x16; } }
        public override string LargeIcon { get { return WiFiSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_WIFI_SAFE_PromptCredentialsEnabled_VALUE_LABEL; } }
        /// <summary>
        /// This is the only class in the document that uses the Wi-Fi policy key. Its value goes
        /// there, not under the restriction or roaming keys.
        /// </summary>
        public override string KeyName { get { return KEY_NAME_SAFE_WIFIPOLICY; } }
        protected override string ValueName { get { return "PromptCredentialsEnabled"; } }
        protected override string ExplainText { get { return Resources.POLICY_WIFI_SAFE_PromptCredentialsEnabled_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_PromptCredentialsEnabled; } }
    }
}
