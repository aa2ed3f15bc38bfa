/*
 * Defines three computer policies under KEY_NAME_SAFE_WIFIPOLICY, each listed in both the Quavilor
 * safe and Wi-Fi categories. AllowOpenWifiAp is a plain boolean value handled by
 * BooleanPolicyBase. WiFiApSetting edits the WiFiApSettings string through PluginWiFiApPanel and
 * adds one string part to the policy template. WifiSsidsToBlackList keeps SSID items as numbered
 * Setting_ values in a subkey named after its value name, through the Load, Store and Clear hooks
 * of ListPolicyBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.WiFi
{
    /// <summary>
    /// Supplies only display text, icons and the key and value names. Reading and writing the
    /// AllowOpenWifiAp value are left to BooleanPolicyBase.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowOpenWifiAp: BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{DF05F0E3-A822-465A-91FF-732F8293EF8F}"; }
        }

        public override string[] Category
        {
            get { return new[] {Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_WIFI}; }
        }

        public override string Title
        {
            get { return Resources.POLICY_WIFI_SAFE_AllowOpenWifiAp_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_WIFI_SAFE_AllowOpenWifiAp_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_WIFI_SAFE_AllowOpenWifiAp_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_WIFIPOLICY; }
        }

        protected override string ValueName
        {
            get { return "AllowOpenWifiAp"; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resources.POLICY_WIFI_SAFE_AllowOpenWifiAp_EXPLAIN;
            }
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_AllowOpenWifiAp; }
        }
    }

    /// <summary>
    /// Policy for a single string value, WiFiApSettings, in the Wi-Fi policy key. It has its own
    /// panel, context and template entry.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class WiFiApSetting : PolicyBase
    {
        private const string ID = "{111EDF91-C39A-4F5A-91C3-45DA71451601}";
        private const string VALUE_WIFIAPSETTINGS = "WiFiApSettings";
        private const string VALUE_SECURITY_TYPE = "SecurityType";

        public override string Id { get { return ID; } }
        public override string[] Category { get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_WIFI }; } }
        public override string Title { get { return Resources.POLICY_WIFI_SAFE_WiFiApSetting_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_WIFI_SAFE_WiFiApSetting_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return WiFiSettings_16x16; } }
        public override string LargeIcon { get { return WiFiSettings_32x32; } }
        public override string KeyName { get { return KEY_NAME_SAFE_WIFIPOLICY; } }

        public override IList GetPropertyPages()
        {
            // Two pages: the access-point panel bound through GetContext, and the explain text.
            return new List<API.PropertyPage>()
                {
                    new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginWiFiApPanel(), this),
                    new PluginExplainPage(Resources.POLICY_WIFI_SAFE_WiFiApSetting_EXPLAIN)
                };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // Binds the context to the WiFiApSettings value and also passes SecurityType as an
            // additional value name.
            return new StringPolicyContext(regKey, VALUE_WIFIAPSETTINGS, new[] { VALUE_SECURITY_TYPE });
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_WIFI_WiFiApSetting; }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The template entry has one string part, bound to WiFiApSettings. SecurityType does
            // not appear in it.
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_WIFI_SAFE_WiFiApSetting_EXPLAIN, null)
                .AddStringPart(Title, VALUE_WIFIAPSETTINGS, null);
        }
    }

    [PolicyPlugin(PolicyClass.Computer)]
    class WifiSsidsToBlackList : ListPolicyBase
    {
        /// <summary>
        /// LoadValues checks the literal "Setting_", while StoreValues and ClearValues build the
        /// same text from this prefix and "_".
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "Setting";

        public override string Id
        {
            get { return "{7EBBA5C1-D0A1-4EEF-BEE0-60F67B9E4108}"; }
        }
        public override string[] Category { get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_WIFI }; } }
        protected override string EmptyErrorMsg { get { return Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_CHECK_EMPTY; } }
        public override string Title { get { return Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return WiFiSettings_16x16; } }
        public override string LargeIcon { get { return WiFiSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_LABEL; } }
        protected override string ExplainText { get { return Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_WifiSsidsToBlackList; } }
        public override string KeyName { get { return KEY_NAME_SAFE_WIFIPOLICY; } }
        /// <summary>
        /// The subkey and the enabled value share the name "WifiSsidsToBlackList".
        /// </summary>
        protected override string SubKeyName { get { return ValueName; } }
        protected override string ValueName { get { return "WifiSsidsToBlackList"; } }

        protected override PluginListItemDialog GetItemDialog()
        {
            // The item dialog stores its text under the key "SSID", which StoreValues reads back.
            // A limit of 32 matches the 32-octet maximum SSID length in IEEE 802.11.
            return new TextDialog("SSID", Resources.POLICY_WIFI_COLUMN_SSID)
            {
                Title = Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_TITLE,
                FieldName = Resources.POLICY_WIFI_SAFE_WifiSsidsToBlackList_VALUE_FIELD,
                MaxLength = 32
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            var valueNames = regKey.GetValueNames();
            // The "Setting_" check uses the default StartsWith, which is culture-sensitive and
            // case-sensitive. Names are ordered by GetIndex before non-string values are dropped.
            return valueNames.Where(n => n.StartsWith("Setting_")).OrderBy(GetIndex).Select(n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Items whose SSID key is null or empty are skipped and use no number.
            var wifiSsidsToBlackList = values.Select(v => new
            {
                SSID = PluginListItemDialog.GetKeyValue(v, "SSID", ""),
                Value = v
            }).Where(v => !String.IsNullOrEmpty(v.SSID));

            int i = 1;
            foreach (var wifi in wifiSsidsToBlackList)
            {
                // The value name includes the whole stored item string, not only the SSID. For
                // example, the third kept item becomes "Setting_3_" followed by that string.
                var valueName = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + wifi.Value;
                regKey.SetValue(valueName, wifi.Value);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Deletion matches "Setting_" ignoring case, and it leaves the "WifiSsidsToBlackList"
            // value untouched.
            foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
            }
        }
    }
}
