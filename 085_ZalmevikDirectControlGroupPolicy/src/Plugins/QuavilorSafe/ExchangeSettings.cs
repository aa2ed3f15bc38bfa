/*
 * Defines a computer policy that keeps a list of Exchange account profile strings as registry
 * values in the QuavilorSafeSettings\Exchange subkey. LoadValues reads the values whose names
 * begin with the item prefix, keeps those holding a profile name, and orders them by the index in
 * their names. StoreValues writes each item back as Exchange_<n>_<profile name>, and ClearValues
 * deletes every Exchange_ value. All three act on the key that ListPolicyBase hands them, and the
 * edit dialog is ExchangeSSProfileDialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe
{
    /// <summary>
    /// Computer policy that stores Exchange account profiles as numbered values under
    /// QuavilorSafeSettings\Exchange.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class ExchangeSettings: ListPolicyBase
    {
        /// <summary>
        /// Prefix of the per-item value names. LoadValues matches it without the underscore;
        /// StoreValues and ClearValues add one.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "Exchange";
        /// <summary>
        /// Name of the enabled flag. ClearValues leaves it alone because "ExchangeActiveSync" does
        /// not start with "Exchange_".
        /// </summary>
        private const string VALUE_NAME_ENABLED = "ExchangeActiveSync";

        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        private const string VALUE_DEVICE_TYPE = "DeviceType";
        private const string DEVICE_TYPE_ANDROID = "A";
        private const string DEVICE_TYPE_IOS = "I";

        public const string REG_SUB_KEY = @"QuavilorSafeSettings\Exchange";

        public override string Id { get { return "{72C494A6-DDF4-4C7D-B319-8BB80C4D3718}"; } }

        public override string[] Category { get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE }; } }
        public override string Title { get { return Resources.POLICY_EXCHANGE_TITLE; } }
        public override string SmallIcon { get { return ExchangeActiveSync_16x16; } }
        public override string LargeIcon { get { return ExchangeActiveSync_32x32; } }
        public override string KeyName { get { return @"Software\Policies\Zalmevik"; } }
        protected override string SubKeyName { get { return REG_SUB_KEY; } }
        protected override string ValueLabel { get { return Resources.POLICY_EXCHANGE_VALUE_LABEL; } }
        protected override string ExplainText { get { return Resources.POLICY_EXCHANGE_EXPLAIN_QUAVILOR_SAFE; } }
        protected override string ValueName { get { return VALUE_NAME_ENABLED; } }
        protected override PluginListItemDialog GetItemDialog()
        {
            return new ExchangeSSProfileDialog(false);
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_EXCHANGE_SETTINGS; }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Keeps string values whose names start with "Exchange", ignoring case, and that carry
            // a profile name. It then sorts them by the index GetIndex takes from the name, so
            // that Exchange_2_x comes after Exchange_1_y. The query is lazy and runs when the
            // caller enumerates it.
            var values = regKey.GetValueNames()
                .Select(n => new {Name = n, Value = regKey.GetValue(n) as string})
                .Where(v => v.Value != null)
                .Where(v => v.Name.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .Where(v => PluginListItemDialog.GetKeyValue(v.Value, VALUE_PROFILE_NAME, "") != null)
                .OrderBy(v => GetIndex(v.Name))
                .Select(v => v.Value);
            return values;
        }

        /// <summary>
        /// Accepts an item whose device type equals the empty string or DEVICE_TYPE_ANDROID. Any
        /// other type, DEVICE_TYPE_IOS included, is rejected.
        /// </summary>
        public static bool IsValidOldPolicyItem(string rawValue)
        {
            var type = PluginListItemDialog.GetKeyValue(rawValue, VALUE_DEVICE_TYPE);
            return String.Equals(type, String.Empty) || String.Equals(type, DEVICE_TYPE_ANDROID);
        }
        
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Drops items with a null or empty profile name before numbering. Because of that,
            // skipped items use no number.
            var s = values.Select(v => new
            {
                Name = PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, ""),
                Value = v
            }).Where(v => !String.IsNullOrEmpty(v.Name)).Select(v => Tuple.Create(v.Name, v.Value));

            // Numbering starts at 1 and follows list order. For example, profiles "Office" and
            // "Home" are written as Exchange_1_Office and Exchange_2_Home.
            int i = 1;
            foreach (var t in s)
            {
                var valueName = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + t.Item1;
                regKey.SetValue(valueName, t.Item2);
            }
        }
        
        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            foreach (var n in regKey.GetValueNames())
            {
                // Only numbered item values match here. Passing false to DeleteValue means a value
                // that is already gone raises no error.
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                }
            }
        }

        public override IList GetPropertyPages()
        {
            // Builds the list panel from this policy's label, item dialog and list settings. It is
            // shown on the policy page, followed by a page for the explain text.
            var panel = new PluginListToOnePanel(ValueLabel, GetItemDialog(), false) { CanMoveUpDown = CanReorderItems, ItemSorter = ItemSorter, SelectionLabel = SelectionLabel, SelectionValues = SelectionValues };
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, panel, this),
                new PluginExplainPage(ExplainText)
            };
        }
    }
}
