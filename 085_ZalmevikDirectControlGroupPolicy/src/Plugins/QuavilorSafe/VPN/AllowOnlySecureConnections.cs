/*
 * Declares the on/off setting stored as AllowOnlySecureConnections under KEY_NAME_SAFE_VPNPOLICY,
 * shown in the product and VPN categories. All members return constants or Resources strings, so
 * the class is fixed configuration with no state.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.VPN
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowOnlySecureConnections : BooleanPolicyBase
    {
        public override string Id       { get { return "{6D5B011F-C3D1-43F0-A1AB-2ADE09FAA929}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_VPN }; } }
        public override string Title    { get { return Resources.POLICY_VPN_SAFE_AllowOnlySecureConnections_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_VPN_SAFE_AllowOnlySecureConnections_PROPERTIES_TITLE; } }
        /// <summary>
        /// Uses the VPNSettings icon pair rather than the restriction icons, matching its VPN
        /// category.
        /// </summary>
        public override string SmallIcon { get { return VPNSettings_16x16; } }
        public override string LargeIcon { get { return VPNSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_VPN_SAFE_AllowOnlySecureConnections_VALUE_LABEL; } }
        /// <summary>
        /// This is the only class in the document that writes under the VPN policy key. Its value
        /// name therefore only needs to be distinct from other settings sharing that key.
        /// </summary>
        public override string KeyName { get { return KEY_NAME_SAFE_VPNPOLICY; } }
        protected override string ValueName { get { return "AllowOnlySecureConnections"; } }
        protected override string ExplainText { get { return Resources.POLICY_VPN_SAFE_AllowOnlySecureConnections_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_AllowOnlySecureConnections; } }
    }
}
