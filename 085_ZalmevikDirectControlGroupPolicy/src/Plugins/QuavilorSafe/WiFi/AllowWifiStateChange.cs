/*
 * Defines a boolean policy for the computer in the Quavilor Safe / WiFi group. Its members only
 * return constant identifiers and localized strings. BooleanPolicyBase performs all reading,
 * writing and display based on them.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.WiFi
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowWifiStateChange : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID-format identifier; every plugin in this document has a different one.
            get { return "{18D0CF6F-2826-434C-A565-CC35C84F68B0}"; }
        }

        public override string[] Category
        {
            // A new array with the category and subcategory names is created per read.
            get { return new[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, UI.Properties.Resources.POLICY_CATEGORY_WIFI }; }
        }

        public override string Title
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_AllowWifiStateChange_TITLE; }
        }

        public override string PropertiesTitle
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_AllowWifiStateChange_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get { return WiFiSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return WiFiSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_AllowWifiStateChange_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Key shared by all the WiFi plugins in this document; ValueName picks this setting
            // within it.
            get { return KEY_NAME_SAFE_WIFIPOLICY; }
        }

        protected override string ValueName
        {
            get
            {
                // Literal rather than a resource string, so it does not vary with the UI language.
                return "AllowWifiStateChange";
            }
        }

        protected override string ExplainText
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_AllowWifiStateChange_EXPLAIN;
            }
        }

        /// <summary>
        /// The full namespace avoids the bare HelpPage resolving to this property instead of the
        /// Util type.
        /// </summary>
        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_AllowWifiStateChange;
    }
}
