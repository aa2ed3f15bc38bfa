/*
 * Defines a computer-class list policy for permission entries split between PermissionBlackList
 * and PermissionWhiteList under the shared application key. Entries are keyed by Permission and
 * carry Allow "0" or "1" according to their list. The dialog collects a permission, a package list
 * and the allow choice. There is no ItemSorter override, so item order is left to the base class.
 * Load, store and clear go through PolicyHelper with LISTS against rootKey.
 */
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    /// <summary>
    /// Implement translating logic of ApplicationManagement\AppPermissions policy model
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AppPermissions : ListPolicyBase
    {
        private const string KEY_DISABLED = "PermissionBlackList";
        private const string KEY_ENABLED = "PermissionWhiteList";

        private const string DATA_KEY_PERMISSION = "Permission";
        /// <summary>
        /// Only the dialog uses this key; LISTS keys entries by Permission.
        /// </summary>
        private const string DATA_KEY_PACKAGES = "PkgNameList";
        private const string DATA_KEY_ALLOW = "Allow";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_ALLOW };

        /// <summary>
        /// Order matters: ValueName reads LISTS[0], so the blacklist must come first.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(KEY_DISABLED, DATA_KEY_PERMISSION, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(KEY_ENABLED, DATA_KEY_PERMISSION, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_TRUE})
        };

        /// <summary>
        /// Passed to the dialog as the text for the Allow choice, with the allow text first.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { Properties.Resources.POLICY_APP_ALLOW, Properties.Resources.POLICY_APP_DISALLOW };

        #region Overrides

        public override string Id => "{024F23A0-D362-4460-B743-CEEEF85FC3D2}";

        public override string[] Category => new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_APPLICATION };
        
        protected override string EmptyErrorMsg => Properties.Resources.POLICY_SAFE_APP_PERMISSIONS_CHECK_EMTPY;

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_PERMISSIONS_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_SAFE_APP_PERMISSIONS_PROPERTIES_TITLE;

        protected override string ValueLabel => Properties.Resources.POLICY_SAFE_APP_PERMISSIONS_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_SAFE_APP_PERMISSIONS_EXPLAIN);

        public override string KeyName => KEY_NAME_SAFE_APPLICATION;

        protected override string SubKeyName => null;

        protected override string ValueName => LISTS[0].ValueName;

        protected override PropertyPage.PluginListItemDialog GetItemDialog()
        {
            // PermissionKey and AllowKey must match the data keys in LISTS for edited items to be
            // stored in the right list.
            var dialog = new PropertyPage.ApplicationPermissionDialog
            {
                Title = Properties.Resources.POLICY_SAFE_APP_PERMISSIONS_DIALOG_TITLE,
                AllowKey = DATA_KEY_ALLOW,
                PermissionKey = DATA_KEY_PERMISSION,
                AppsKey = DATA_KEY_PACKAGES,
                AllowDisplayValues = DISPLAY_ALLOW_DENY
            };

            // Runs after the object initializer has set every property.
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
