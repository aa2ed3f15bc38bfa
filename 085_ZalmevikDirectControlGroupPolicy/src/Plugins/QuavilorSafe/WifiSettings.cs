/*
 * Stores a list of wireless network entry strings under
 * Software\Policies\Zalmevik\QuavilorSafeSettings\WiFi, with each entry edited in a
 * WifiSSProfileDialog. An entry's SSID_STR field names it in the registry as WiFi_<n>_<ssid>.
 * LoadValues reads WiFi-prefixed values in GetIndex order, and ClearValues deletes every value
 * with that prefix. StoreValues only adds values, so replacing a list depends on ClearValues
 * running first.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using API;
    using Zalmevik.DirectControl.Util;
    using RegistryKey = API.RegistryKey;
    using Properties;
    using PropertyPage;

    /// <summary>
    /// Computer-side policy listing Quavilor wireless networks. Each entry is keyed by its SSID
    /// field.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class WifiSettings : ListPolicyBase
    {
        /// <summary>
        /// Used for both the entry prefix and the enable value name, with ordinal case-insensitive
        /// matching in the list methods.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX  = "WiFi";
        private const string VALUE_NAME_ENABLED      = "WiFi";
        /// <summary>
        /// Key of the field inside an entry string whose value identifies the network and goes into
        /// the value name.
        /// </summary>
        private const string VALUE_SSID              = "SSID_STR";
        /// <summary>
        /// Public constant so other code can address the same subkey that SubKeyName returns.
        /// </summary>
        public const string REG_SUB_KEY              = @"QuavilorSafeSettings\WiFi";

        public override string Id
        {
            get { return "{E43968A0-0026-4EEF-AD46-6202476E3CA3}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_WIFI_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resources.POLICY_WIFI_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_WIFI_PROPERTIES_TITLE; }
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
            get { return @"Software\Policies\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return REG_SUB_KEY; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_WIFI_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                // Uses the Quavilor-specific explanation resource rather than a general Wi-Fi one.
                return Resources.POLICY_WIFI_EXPLAIN_QUAVILOR;
            }
        }

        protected override string ValueName
        {
            get
            {
                return VALUE_NAME_ENABLED;
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new WifiSSProfileDialog();
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_WIFI_SETTINGS;

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Filters names by prefix, sorts them by GetIndex and defers each GetValue read until
            // enumeration. Entries that are not strings, or whose SSID_STR lookup yields null, are
            // skipped.
            return from v in from n in regKey.GetValueNames()
                             where n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)
                             orderby GetIndex(n)
                             select regKey.GetValue(n) as string
                   where v != null
                   where PluginListItemDialog.GetKeyValue(v, VALUE_SSID, "") != null
                   select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Reads SSID_STR from each entry and discards entries with a null or empty SSID before
            // numbering starts.
            var items = from v in from v in values
                                  select new {
                                      Name = PluginListItemDialog.GetKeyValue(v, VALUE_SSID, ""),
                                      Value = v
                                  }

                        where !string.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);
            // Example: SSIDs Office and Guest become WiFi_1_Office and WiFi_2_Guest. An entry
            // without an SSID between them would not take an index.
            var i = 1;
            foreach (var item in items)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + item.Item1;
                // Two entries with the same SSID are both written, under different indexes.
                // Nothing from an earlier save is removed here.
                regKey.SetValue(name,  item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Deletes each value name beginning with WiFi in any casing, and leaves names without
            // that prefix in place.
            foreach (var n in regKey.GetValueNames())
            {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                } 
            }
        }
    }
}
