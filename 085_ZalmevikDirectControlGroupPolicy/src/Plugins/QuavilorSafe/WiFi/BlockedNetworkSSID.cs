/*
 * Edits a list of WiFi network SSIDs as a computer policy under Quavilor Safe / WiFi. The item
 * dialog collects one SSID per entry. StoreValues writes each entry as its own numbered value,
 * LoadValues reads those values back in index order, and ClearValues removes them. All three use
 * the same "Setting_" prefix, so they must agree on it. ListPolicyBase decides when each of these
 * is called.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.WiFi
{
    [PolicyPlugin(PolicyClass.Computer)]
    class BlockedNetworkSSID : ListPolicyBase
    {
        /// <summary>
        /// Prefix shared by the load, store and clear methods. Changing it here alone would leave
        /// older entries unread and uncleared.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "Setting";

        public override string Id
        {
            get { return "{BF774AA0-013C-4D10-908E-024BD2D89BB0}"; }
        }

        public override string[] Category
        {
            get { return new[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, UI.Properties.Resources.POLICY_CATEGORY_WIFI }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_CHECK_EMTPY; }
        }

        public override string Title
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_TITLE; }
        }

        public override string PropertiesTitle
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_PROPERTIES_TITLE;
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
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_EXPLAIN;
            }
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_BlockedNetworkSSID;

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_WIFIPOLICY; }
        }

        protected override string SubKeyName
        {
            get
            {
                return "BlockedNetworkSSID";
            }
        }

        protected override string ValueName
        {
            get
            {
                return "BlockedNetworkSSID";
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // The "SSID" key given to the dialog is the same one StoreValues passes to
            // GetKeyValue, so the two must change together. MaxLength 32 matches the 802.11 limit
            // of 32 octets for an SSID.
            return new TextDialog(
                            "SSID",
                			UI.Properties.Resources.POLICY_SAFE_WIFI_BLOCKED_NETWORK_SSID_LIST_HEADER)
            {
                Title = UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_TITLE,
                FieldName = UI.Properties.Resources.POLICY_WIFI_SAFE_BlockedNetworkSSID_VALUE_FIELD,
                MaxLength = 32
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Picks only value names starting with "Setting_" (case-sensitive), sorts them with
            // the inherited GetIndex, and keeps only values that read back as strings. Anything
            // else is silently skipped.
            return regKey.GetValueNames()
                .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Pairs each entry with the SSID extracted from it and drops entries whose SSID is
            // null or empty, so blank items are never written.
            var items = values
                .Select(v => new
                {
                    n = PluginListItemDialog.GetKeyValue(v, "SSID", ""),
                    v
                })
                .Where(v => !string.IsNullOrEmpty(v.n));
            // Numbering starts at 1 and counts only kept entries. If the second of three entries
            // has an empty SSID, the others get indices 1 and 2.
            int i = 1;
            foreach (var item in items)
            {
                // The whole entry text becomes part of the name. The first kept entry with text X
                // is stored under "Setting_1_X" with X as its data.
                string name = String.Format("{0}_{1}_{2}", ITEM_VALUE_NAME_PREFIX, i++, item.v);
                regKey.SetValue(name, item.v);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            var prefix = ITEM_VALUE_NAME_PREFIX + "_";
            // Matches the prefix ignoring case, so it also deletes names like "setting_..." that
            // LoadValues would not read.
            var clearItems = regKey.GetValueNames()
                .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            foreach (var item in clearItems)
            {
                regKey.DeleteValue(item, false);
            }
        }
    }
}
