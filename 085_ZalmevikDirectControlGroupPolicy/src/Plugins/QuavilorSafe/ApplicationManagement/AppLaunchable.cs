/*
 * Defines a computer-class list policy for package entries kept in two registry values under the
 * shared application key. Entries in the disable list carry State "0" and entries in the enable
 * list carry "1". The base class runs the editing; this class supplies labels, the item dialog and
 * a sorter keyed on State. Load, store and clear all hand the same LISTS table to PolicyHelper and
 * work against rootKey, so reading and writing agree on value names and data keys.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    /// <summary>
    /// Implement translating logic of ApplicationManagement\AppLaunchable policy model
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AppLaunchable : ListPolicyBase
    {
        /// <summary>
        /// Registry value names of the two lists; LISTS pairs each one with the State value its
        /// entries carry.
        /// </summary>
        private const string KEY_DISABLE = "ApplicationStateListDisable";
        private const string KEY_ENABLE = "ApplicationStateListEnable";

        private const string DATA_KEY_PKG = "Pkg";
        private const string DATA_KEY_STATE = "State";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// State is declared as internal data for both list definitions, and LISTS gives each list
        /// its own fixed State value.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_STATE };

        /// <summary>
        /// The sorter compares items by their State data, so the order depends on the allow flag.
        /// </summary>
        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_STATE };

        /// <summary>
        /// Order matters: ValueName reads LISTS[0], so the disable list must come first.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_TRUE})
        };

        /// <summary>
        /// Passed to the dialog as the text for the State choice, with the allow text first.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { Properties.Resources.POLICY_APP_ALLOW, Properties.Resources.POLICY_APP_DISALLOW };

        #region Overrides

        public override string Id => "{D8A1750F-50DF-409C-819E-CA867E279626}";

        public override string[] Category => new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_APPLICATION };

        protected override string EmptyErrorMsg => Properties.Resources.POLICY_SAFE_APP_LAUNCHABLE_CHECK_EMPTY;

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_LAUNCHABLE_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_SAFE_APP_LAUNCHABLE_PROPERTIES_TITLE;

        protected override string ValueLabel => Properties.Resources.POLICY_SAFE_APP_LAUNCHABLE_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_LAUNCHABLE_EXPLAIN);

        protected override Func<string, string, int> ItemSorter => SortItems;

        private static int SortItems(string value1, string value2)
        {
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        public override string KeyName => KEY_NAME_SAFE_APPLICATION;

        protected override string SubKeyName => null;

        /// <summary>
        /// Reports the first list's value name, the disable list, as this policy's value name.
        /// </summary>
        protected override string ValueName => LISTS[0].ValueName;

        protected override PropertyPage.PluginListItemDialog GetItemDialog()
        {
            // The dialog writes package names under Pkg and the choice under State, the same data
            // keys LISTS uses, so edited items fit the stored lists.
            var dialog = new PropertyPage.ApplicationNameDialog
            {
                Title = Properties.Resources.POLICY_SAFE_APP_LAUNCHABLE_DIALOG_TITLE,
                PackageKey = DATA_KEY_PKG,
                AllowKey = DATA_KEY_STATE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY
            };

            // Runs after the object initializer has set every property.
            dialog.Initialize();
            return dialog;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Only rootKey is read; regKey is not used here.
            return PolicyHelper.LoadValues(rootKey, LISTS, null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Uses the same LISTS table as LoadValues, so stored items reload with the same keys.
            PolicyHelper.StoreValues(rootKey, LISTS, values, null);
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Clears both lists through the same LISTS table.
            PolicyHelper.ClearValues(rootKey, LISTS);
        }

        #endregion
    }
}
