/*
 * Manages a computer-class list of Exchange profiles stored as string values under
 * Software\Policies\Zalmevik\TouchdownSettings\Exchange, and folds in profiles kept in an older
 * iOSSettings\Exchange key. LoadValues reads both keys, merges them and records in
 * m_isOldPolicyEnabled whether the older key was enabled. CheckPolicyEnabled, ClearValues and
 * Validate then consult that flag, so they depend on LoadValues having run first. When the flag is
 * set, Validate asks the user to confirm an upgrade, and ClearValues calls a conversion routine
 * for the old data before deleting current entries. StoreValues names each written value after the
 * profile's display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.Garratia.Windows;
using System.Windows.Forms;
using System.Collections;
using Zalmevik.DirectControl.Util;
using ZalmevikPropertyPage = Zalmevik.DirectControl.GroupPolicy.API.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Touchdown
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class ExchangeSettings : ListPolicyBase
    {
        const string ITEM_VALUE_NAME_PREFIX = "Exchange";

        const string VALUE_NAME_ENABLED = "ExchangeActiveSync";

        const string VALUE_PROFILE_NAME = "PayloadDisplayName";

        const string VALUE_DEVICE_TYPE = "DeviceType";

        const string DEVICE_TYPE_ANDROID = "A";

        const string DEVICE_TYPE_IOS = "I";

        public const string REG_SUB_KEY = @"TouchdownSettings\Exchange";

        /// <summary>
        /// Stays false until LoadValues runs and is replaced on every LoadValues call.
        /// </summary>
        bool m_isOldPolicyEnabled; //Has old Exchange settings

        public override string Id
        {
            get
            {
                return "{04A11C9D-A5A8-4DB3-9AFE-9E7EF329F44B}";
            }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Resources.POLICY_CATEGORY_TOUCHDOWN };
            }
        }

        public override string Title
        {
            get
            {
                return Resources.POLICY_EXCHANGE_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return ExchangeActiveSync_16x16;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return ExchangeActiveSync_32x32;
            }
        }

        public override string KeyName
        {
            get
            {
                return @"Software\Policies\Zalmevik";
            }
        }

        protected override string SubKeyName
        {
            get
            {
                return REG_SUB_KEY;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Resources.POLICY_EXCHANGE_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Resources.POLICY_EXCHANGE_EXPLAIN_TOUCHDOWN;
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
            return new ExchangeTDProfileDialog();
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_EXCHANGE_SETTINGS;
            }
        }

        protected override bool? CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
        {
            var enabled = base.CheckPolicyEnabled(regKey, rootKey);
            // A value from the base check always wins. Only when it reports nothing (null) does an
            // enabled old key make the policy count as enabled.
            if (!enabled.HasValue && m_isOldPolicyEnabled)
            {
                enabled = true;
            }
            return enabled;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The old key is looked up relative to rootKey, not regKey, and is opened writable.
            var oldKey = rootKey.OpenSubKey(@"iOSSettings\Exchange", true);
            // When the old key is missing or not enabled, the old sequence is empty and only
            // current items come back.
            bool oldEnabled = oldKey != null && CheckIsEnabled(oldKey, VALUE_NAME_ENABLED);
            // Keeps old entries whose name starts with Settings in any case and whose three
            // ListItemValue fields are all set. Their device type must also pass
            // IsValidOldPolicyItem.
            var validOldItems = (oldEnabled ? oldKey.GetValueNames() : Enumerable.Empty<string>())
                .Select(n => ListItemValue.Get(oldKey, n, VALUE_PROFILE_NAME))
                .Where(v => v.ValueName != null && v.Value != null && v.Key != null)
                .Where(v => v.ValueName.StartsWith("Settings", StringComparison.OrdinalIgnoreCase))
                .Where(v => IsValidOldPolicyItem(v.Value));
            // Current entries need the Exchange prefix (any case, no underscore required) and the
            // same three non-null fields, but get no device-type check.
            var validItems = regKey
                .GetValueNames()
                .Select(n => ListItemValue.Get(regKey, n, VALUE_PROFILE_NAME))
                .Where(v => v.ValueName != null && v.Value != null && v.Key != null)
                .Where(v => v.ValueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase));
            // The flag is set at once, but both queries are deferred. The registry values are read
            // only when the caller enumerates the returned sequence, and the old-entry lambdas
            // keep using oldKey until then.
            m_isOldPolicyEnabled = oldEnabled;
            // Union puts current items first and drops any old item that ListItemValue.Comparer
            // treats as equal to one already seen. The merged set is then ordered by GetIndex of
            // each value name and reduced to the raw strings.
            return validItems.Union(validOldItems, ListItemValue.Comparer).OrderBy(v => GetIndex(v.ValueName)).Select(v => v.Value);                
        }

        public static bool IsValidOldPolicyItem(string rawValue)
        {
            var value = PluginListItemDialog.GetKeyValue(rawValue, VALUE_DEVICE_TYPE, null);
            return (object.Equals(value, string.Empty) || object.Equals(value, DEVICE_TYPE_ANDROID));
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Each value is paired with its PayloadDisplayName. Entries with no display name are
            // dropped before numbering, so they use up no index.
            var items = values
                .Select(v => new { Name = PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, ""), Value = v })
                .Where(v => !string.IsNullOrEmpty(v.Name))
                .Select(v => Tuple.Create(v.Name, v.Value));

            int index = 1;
            foreach (var item in items)
            {
                // Example: profiles named Work and Home are written as Exchange_1_Work and
                // Exchange_2_Home, so each value name carries both the order and the profile name.
                string valueName = ITEM_VALUE_NAME_PREFIX + "_" + (index++) + "_" + item.Item1;
                regKey.SetValue(valueName, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            if (m_isOldPolicyEnabled)
            {
                // Fully qualified because this class shares the name ExchangeSettings. The static
                // routine in the parent namespace receives rootKey, the key from which the old
                // iOSSettings path was opened.
                Zalmevik.DirectControl.GroupPolicy.UI.Plugins.ExchangeSettings.ConvertOldData(rootKey);
            }
            foreach (var valueName in regKey.GetValueNames())
            {
                // The underscore in the prefix keeps ExchangeActiveSync, the ValueName, from
                // matching, so clearing items leaves that value in place.
                if (valueName.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(valueName, false);
                }
            }
        }

        protected override bool Validate()
        {
            bool bValidated = true;
            if (m_isOldPolicyEnabled)
            {
                // Only an answer of Yes lets validation pass. Without old data no question is
                // asked and the result is true.
                var result = Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resources.WARNING_UPGRADE_EXCHANGE);
                bValidated = result == DialogResult.Yes;
            }
            return bValidated;
        }

        public override IList GetPropertyPages()
        {
            // Builds the list panel here so it can use the dedicated Exchange panel type, copying
            // the reorder, sorting and selection settings from the base properties onto it.
            var page2 = new PluginListToOneTDExchangePanel(ValueLabel, GetItemDialog())
            {
                CanMoveUpDown = CanReorderItems,
                ItemSorter = ItemSorter,
                SelectionLabel = SelectionLabel,
                SelectionValues = SelectionValues,
            };

            return new List<ZalmevikPropertyPage>()
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, page2, this),
                new PluginExplainPage(ExplainText)
            };
        }
    }
}
