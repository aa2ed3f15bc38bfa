/*
 * Edits a list of allowed WiFi SSIDs as a computer policy under Quavilor Safe / WiFi. An item
 * dialog takes one SSID per entry and refuses a bare "*". StoreValues writes each entry as a
 * numbered value, LoadValues reads them back in index order, and ClearValues deletes them. The
 * three methods must share the "Setting_" prefix. ListPolicyBase decides when each is called.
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
    class WifiSsidsToWhiteList : ListPolicyBase
    {
        /// <summary>
        /// Prefix used by all three list methods; changing it in one place only would make stored
        /// entries invisible to the others.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "Setting";

        public override string Id
        {
            get { return "{CAA9B7FB-A246-4E11-AD87-661C6F062BB4}"; }
        }

        public override string[] Category
        {
            get { return new[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, UI.Properties.Resources.POLICY_CATEGORY_WIFI }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_TITLE; }
        }

        public override string PropertiesTitle
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_PROPERTIES_TITLE;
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
            get { return UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_EXPLAIN;
            }
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_WifiSsidsToWhiteList;

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_WIFIPOLICY; }
        }

        protected override string SubKeyName
        {
            get
            {
                return "WifiSsidsToWhiteList";
            }
        }

        protected override string ValueName
        {
            get
            {
                return "WifiSsidsToWhiteList";
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // The "SSID" key must match the one StoreValues extracts with GetKeyValue. MaxLength
            // 32 follows the 802.11 SSID limit. The validator trims the text and rejects it only
            // when it is exactly "*": " * " is refused, but "a*" and "*x" are accepted.
            return new TextDialog(
                            "SSID",
                            UI.Properties.Resources.POLICY_WIFI_COLUMN_SSID)
            {
                Title = UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_TITLE,
                FieldName = UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_VALUE_FIELD,
                MaxLength = 32,
                FieldValidator = (text) => { return !text.Trim().Equals("*"); },
                ErrMsgValidator = UI.Properties.Resources.POLICY_WIFI_SAFE_WifiSsidsToWhiteList_NotAllowWildcard
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Reads names that begin with "Setting_" (case-sensitive), orders them with the
            // inherited GetIndex, and drops any value that is not a string.
            return regKey.GetValueNames()
                .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Extracts each entry's SSID and skips entries where it is null or empty; the query
            // runs once, in the loop below.
            var items = values
                .Select(v => new
                {
                    n = PluginListItemDialog.GetKeyValue(v, "SSID", ""),
                    v
                })
                .Where(v => !string.IsNullOrEmpty(v.n));
            // The counter advances only for kept entries, so the stored indices run from 1 with no
            // gaps.
            int i = 1;
            foreach (var item in items)
            {
                // Embeds the full entry in the name. The third kept entry with text Y becomes
                // "Setting_3_Y" holding Y.
                string name = String.Format("{0}_{1}_{2}", ITEM_VALUE_NAME_PREFIX, i++, item.v);
                regKey.SetValue(name, item.v);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            var prefix = ITEM_VALUE_NAME_PREFIX + "_";
            // Case-insensitive match, so names like "SETTING_..." are deleted even though
            // LoadValues would skip them.
            var clearItems = regKey.GetValueNames()
                .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            foreach (var item in clearItems)
            {
                regKey.DeleteValue(item, false);
            }
        }
    }
}
