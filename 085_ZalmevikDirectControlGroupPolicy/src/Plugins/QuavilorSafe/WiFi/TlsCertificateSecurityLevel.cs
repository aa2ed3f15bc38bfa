/*
 * Describes a computer policy that selects between two TLS certificate security levels, filed
 * under Quavilor Safe / WiFi. SelectionPolicyBase receives the constant overrides and a two-entry
 * map from stored code to localized label. The base class builds the choice and stores the chosen
 * code.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.WiFi
{
    [PolicyPlugin(PolicyClass.Computer)]
    class TlsCertificateSecurityLevel : SelectionPolicyBase
    {
        /// <summary>
        /// Two string codes, "0" and "1", with their labels. The labels are captured once at type
        /// initialization and do not follow later culture changes.
        /// </summary>
        static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>()
        {
            { "0", UI.Properties.Resources.POLICY_SAFE_WIFI_TLS_CERT_SECURITY_LEVEL_VALUES_LOW },
            { "1", UI.Properties.Resources.POLICY_SAFE_WIFI_TLS_CERT_SECURITY_LEVEL_VALUES_HIGH }
        };

        public override string Id
        {
            // GUID-format identifier, unique among the plugins in this document.
            get { return "{416FD57F-E9FB-4598-8C5D-AB6818496293}"; }
        }

        public override string[] Category
        {
            get { return new[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, UI.Properties.Resources.POLICY_CATEGORY_WIFI }; }
        }

        public override string Title
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_TITLE; }
        }

        public override string PropertiesTitle
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_PROPERTIES_TITLE;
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
            // Same inherited key as the other WiFi plugins; ValueName picks this setting.
            get { return KEY_NAME_SAFE_WIFIPOLICY; }
        }

        protected override string ValueName
        {
            get
            {
                // Not localized, so the stored value name stays fixed.
                return "TlsCertificateSecurityLevel";
            }
        }

        protected override string ExplainText
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_EXPLAIN;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_TlsCertificateSecurityLevel_VALUE_LABEL;
            }
        }

        protected override Dictionary<string, string> AllowedValues
        {
            // Returns the shared static instance rather than a copy.
            get { return ALLOWED_VALUES; }
        }

        /// <summary>
        /// Namespace written out since HelpPage alone would mean this property.
        /// </summary>
        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_TlsCertificateSecurityLevel;
    }
}
