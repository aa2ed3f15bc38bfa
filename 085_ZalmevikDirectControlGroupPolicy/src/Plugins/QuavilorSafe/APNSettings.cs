/*
 * Stores a list of access-point entry strings under
 * Software\Policies\Zalmevik\QuavilorSafeSettings\APN, with EnableAPN as the enable value, and
 * edits each entry through an APNSettingsDialog. The apn field of an entry, obtained with
 * PluginListItemDialog.GetKeyValue, is embedded in its value name as Setting_<n>_<apn>. LoadValues
 * and ClearValues select values by the Setting prefix, so they operate on exactly the names
 * StoreValues produces plus any others sharing that prefix. Clearing before storing keeps an
 * earlier, longer list from leaving extra entries behind.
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
    /// Computer-side policy listing Quavilor access-point entries. Each entry is keyed by its "apn"
    /// field rather than a display name.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class APNSettings : ListPolicyBase
    {
        /// <summary>
        /// Singular Setting, matched case-insensitively and ordinally. Names such as Settings_1_x
        /// also begin with it and would be treated as entries.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX  = "Setting";
        private const string VALUE_NAME_ENABLED      = "EnableAPN";
        /// <summary>
        /// Despite its name, this holds the apn field key that names each entry.
        /// </summary>
        private const string VALUE_SSID              = "apn";
        /// <summary>
        /// Public so other code can reach the same subkey path that SubKeyName returns.
        /// </summary>
        public const string REG_SUB_KEY              = @"QuavilorSafeSettings\APN";

        public override string Id
        {
            get { return "{6F15445F-F3B2-4689-8C86-8A746921EE36}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_APN_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resources.POLICY_APN_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_APN_PROPERTIE_TITLE; }
        }

        public override string SmallIcon
        {
            // No icons are supplied for this policy. Both icon properties return null.
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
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
            get { return Resources.POLICY_APN_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resources.POLICY_APN_EXPLAIN;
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
            return new APNSettingsDialog();
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Collects prefixed value names sorted by GetIndex and reads each lazily as a string.
            // Values that are not strings, and entries whose apn lookup returns null, are
            // discarded.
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
            // Extracts the apn field from each entry. Entries with a null or empty apn are dropped
            // before any index is assigned.
            var items = from v in from v in values
                                  select new {
                                      Name = PluginListItemDialog.GetKeyValue(v, VALUE_SSID, ""),
                                      Value = v
                                  }

                        where !string.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);
            // Example: apn values internet and mms become Setting_1_internet and Setting_2_mms.
            // Skipped entries do not use up an index.
            var i = 1;
            foreach (var item in items)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + item.Item1;
                // Only adds or overwrites values. Higher-indexed values from an earlier save
                // remain until ClearValues deletes them.
                regKey.SetValue(name,  item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Removes all values whose name starts with Setting, ignoring case, and keeps
            // everything else.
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
