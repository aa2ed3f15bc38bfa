/*
 * Defines a computer-class list policy for package entries split between ForceStopBlackList and
 * ForceStopWhiteList under the shared application key. Entries are keyed by Package and carry
 * Allow "0" or "1" according to their list. The item dialog accepts package names with wildcards.
 * Items are sorted by their Allow data. Load, store and clear go through PolicyHelper with LISTS
 * against rootKey.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    /// <summary>
    /// Implement translating logic of ApplicationManagement\AppStoppable policy model
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AppStoppable : ListPolicyBase
    {
        /// <summary>
        /// These initializers use constants declared below; const values are fixed at compile time,
        /// so the order of declaration does not matter.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_ALLOW };

        /// <summary>
        /// The sorter compares items by their Allow data, so the order depends on the allow flag.
        /// </summary>
        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_ALLOW };

        /// <summary>
        /// Order matters: ValueName reads LISTS[0], so the blacklist must come first.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_TRUE})
        };

        private const string KEY_DISABLE = "ForceStopBlackList";
        private const string KEY_ENABLE = "ForceStopWhiteList";

        private const string DATA_KEY_PKG = "Package";
        private const string DATA_KEY_ALLOW = "Allow";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// Passed to the dialog as the text for the Allow choice, with the allow text first.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { Properties.Resources.POLICY_APP_ALLOW, Properties.Resources.POLICY_APP_DISALLOW };

        #region Overrides

        public override string Id => "{06E60752-520D-4197-A833-367ECC577663}";

        public override string[] Category => new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_APPLICATION };
        
        protected override string EmptyErrorMsg => Properties.Resources.POLICY_SAFE_APP_STOPPABLE_CHECK_EMTPY;

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_STOPPABLE_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_SAFE_APP_STOPPABLE_PROPERTIES_TITLE;

        protected override string ValueLabel => Properties.Resources.POLICY_SAFE_APP_STOPPABLE_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_STOPPABLE_EXPLAIN);

        protected override Func<string, string, int> ItemSorter => SortItems;

        private static int SortItems(string value1, string value2)
        {
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        public override string KeyName => KEY_NAME_SAFE_APPLICATION;

        protected override string SubKeyName => null;

        protected override string ValueName => LISTS[0].ValueName;

        protected override PropertyPage.PluginListItemDialog GetItemDialog()
        {
            // Data keys Allow and Package match those in LISTS, so edited items fit the stored
            // lists.
            var dialog = new PropertyPage.ApplicationNameDialog
            {
                Title = Properties.Resources.POLICY_SAFE_APP_STOPPABLE_DIALOG_TITLE,
                AllowKey = DATA_KEY_ALLOW,
                PackageKey = DATA_KEY_PKG,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                AllowWildcard = true
            };

            // Runs after the object initializer has set every property, including AllowWildcard.
            dialog.Initialize();
            return dialog;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Reads from rootKey; regKey is not used here.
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
