/*
 * Describes a computer policy that picks one of eight labelled options for the minimum WiFi
 * security, under Quavilor Safe / WiFi. Besides the usual constant overrides, it gives
 * SelectionPolicyBase a dictionary. The dictionary maps the stored codes "0" to "7" to localized
 * labels, and the base class uses it to offer and accept choices.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.WiFi
{
    [PolicyPlugin(PolicyClass.Computer)]
    class MinimumRequiredSecurity : SelectionPolicyBase
    {
        /// <summary>
        /// Keys are strings, not numbers, and run "0" through "7" in the same order as the listed
        /// security types. The labels are read from the resources once, when the type is
        /// initialized, so a later UI culture change does not refresh them.
        /// </summary>
        static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>()
        {
            { "0", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_OPEN },
            { "1", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_WEP },
            { "2", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_WPA },
            { "3", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_LEAP },
            { "4", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_FAST },
            { "5", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_PEAP },
            { "6", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_TTLS },
            { "7", UI.Properties.Resources.POLICY_SAFE_WIFI_MINIMUM_REQUIRED_SECURITY_VALUES_EAP_TLS }
        };

        public override string Id
        {
            // GUID-format identifier, different from every other plugin in this document.
            get { return "{87D1168C-4391-4DF2-9529-545D17FE4C82}"; }
        }

        public override string[] Category
        {
            get { return new[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, UI.Properties.Resources.POLICY_CATEGORY_WIFI }; }
        }

        public override string Title
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_MinimumRequiredSecurity_TITLE; }
        }

        public override string PropertiesTitle
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_MinimumRequiredSecurity_PROPERTIES_TITLE;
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

        public override string KeyName
        {
            // Inherited key shared with the other WiFi plugins; ValueName selects this setting.
            get { return KEY_NAME_SAFE_WIFIPOLICY; }
        }

        protected override string ValueName
        {
            get
            {
                // Value name as a literal, independent of the UI language.
                return "MinimumRequiredSecurity";
            }
        }

        protected override string ExplainText
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_MinimumRequiredSecurity_EXPLAIN;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_MinimumRequiredSecurity_VALUE_LABEL;
            }
        }

        protected override Dictionary<string, string> AllowedValues
        {
            // Hands out the single shared static dictionary, not a copy, so any change made
            // through it is seen by every instance.
            get { return ALLOWED_VALUES; }
        }

        /// <summary>
        /// Written in full because the bare name HelpPage would denote this property.
        /// </summary>
        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_MinimumRequiredSecurity;
    }
}
