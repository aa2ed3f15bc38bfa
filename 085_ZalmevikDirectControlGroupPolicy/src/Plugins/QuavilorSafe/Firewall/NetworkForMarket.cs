/*
 * Computer-class selection policy that stores one of two codes under the value name
 * NetworkForMarket in the firewall key. The AllowedValues map pairs each code with a resource
 * label, and the title, explanation and help page also come from resources.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Firewall
{
    [PolicyPlugin(PolicyClass.Computer)]
    class NetworkForMarket : SelectionPolicyBase
    {

        /// <summary>
        /// Maps each stored code to its display label: "0" is the any-connection label and "1" is
        /// the Wi-Fi-only label. The map is built once for the type, and its labels are read from
        /// resources at that time.
        /// </summary>
        private static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>
        {
            { "0", Properties.Resources.POLICY_SAFE_FIREWALL_NETWORK_FOR_MARKET_VALUES_ANY_CONNECTION },
            { "1", Properties.Resources.POLICY_SAFE_FIREWALL_NETWORK_FOR_MARKET_VALUES_WIFI_ONLY }
        };
        public override string Id
        {
            get
            {
                return "{4D19CC0D-FAA1-47C8-AE20-E68A1714317F}";
            }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_FIREWALL };
            }
        }

        public override string Title
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_NetworkForMarket_TITLE;
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_NetworkForMarket_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return null;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return null;
            }
        }

        public override string KeyName
        {
            get
            {
                return KEY_NAME_SAFE_FIREWALL;
            }
        }

        /// <summary>
        /// The name of the single registry value that holds the selected code.
        /// </summary>
        protected override string ValueName
        {
            get
            {
                return "NetworkForMarket";
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_NetworkForMarket_EXPLAIN;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_NetworkForMarket_VALUE_LABEL;
            }
        }

        protected override Dictionary<string, string> AllowedValues
        {
            // Returns the same static dictionary instance on every call and to every instance of
            // this policy.
            get { return ALLOWED_VALUES; }
        }

        public override string HelpPage
        {
            get
            {
                return Util.HelpPage.GP_SAFE_NetworkForMarket;
            }
        }
    }
}
