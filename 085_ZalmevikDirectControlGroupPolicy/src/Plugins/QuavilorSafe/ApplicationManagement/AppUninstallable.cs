/*
 * Stores package names as separate string values under regKey, named with a prefix, a running
 * number and the item, rather than through PolicyHelper lists. Load picks the values with that
 * prefix, orders them by the inherited GetIndex and returns their string data. Store numbers the
 * kept items from 1 and sets UninstallationMode to "1" on rootKey. Clear removes the prefixed
 * values, the mode value and the ApplicationUninstallationEnabled subkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    /// <summary>
    /// Implement translating logic of ApplicationManagement\AppUninstallable policy model
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AppUninstallable : ListPolicyBase
    {
        /// <summary>
        /// Prefix of every item value name; it is also returned as SubKeyName and ValueName.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "ApplicationUninstallationDisabled";


        #region Overrides

        public override string Id => "{E0B67276-F401-456C-8A42-F7E36A31E596}";

        public override string[] Category => new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_APPLICATION };

        protected override string EmptyErrorMsg => Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_CHECK_EMTPY;

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        protected override string ValueLabel => Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_EXPLAIN);

        public override string KeyName => KEY_NAME_SAFE_APPLICATION;

        protected override string SubKeyName => ITEM_VALUE_NAME_PREFIX;

        protected override string ValueName => ITEM_VALUE_NAME_PREFIX;

        protected override PropertyPage.PluginListItemDialog GetItemDialog()
        {
            // The dialog keeps its text under the "Value" data key, which StoreValues reads back
            // with GetKeyValue.
            return new PropertyPage.TextDialog("Value", Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_COLUMN)
            {
                Title = Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_DIALOG_TITLE,
                FieldName = Properties.Resources.POLICY_SAFE_APP_UNINSTALLABLE_DIALOG_VALUE_FIELD,
                FieldValidator = PropertyPage.PluginListItemDialog.IsValidPackageNameWithWildcard,
                ErrMsgValidator = Properties.Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Only names that start with the prefix plus an underscore qualify. Data that is not a
            // string becomes null through the as-cast and is dropped by the last filter.
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_")).OrderBy(GetIndex).Select(n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Items whose Value data is missing or empty are skipped, and each kept item's whole
            // string is what gets stored.
            var kvs = from v in values select new {Key = PropertyPage.PluginListItemDialog.GetKeyValue(v, "Value", ""), Value = v} into a where !string.IsNullOrEmpty(a.Key) select a;

            // Numbering counts only kept items: for A, an empty item and B, the names get _1_ and
            // _2_.
            int index = 1;
            foreach (var entry in kvs)
            {
                // The name ends with the full item string, for example
                // ApplicationUninstallationDisabled_1_ followed by that string.
                string valueName = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + entry.Value;
                regKey.SetValue(valueName, entry.Value);
            }

            // Set after the loop, even when no item was kept.
            rootKey.SetValue("UninstallationMode", "1");
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The match here ignores case, while LoadValues compares case-sensitively.
            var prefix = ITEM_VALUE_NAME_PREFIX + "_";
            // Remove application list entries.
            var names = from n in regKey.GetValueNames() where n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) select n;
            foreach (var name in names)
            {
                // Passing false means a value that is already gone does not throw; the mode value
                // and subkey below are removed the same way.
                regKey.DeleteValue(name, false);
            }

            // Set default mode
            rootKey.DeleteValue("UninstallationMode", false);
            // Delete ApplicationUninstallationEnabled key.
            rootKey.DeleteSubKey("ApplicationUninstallationEnabled", false);
        }

        #endregion
    }
}
