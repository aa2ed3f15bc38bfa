/*
 * Defines a Computer-class list policy whose entries are package names, each tagged with a State
 * of "1" or "0", kept in two registry values under the Knox application key. The dialog creates
 * one entry at a time, holding a package and an allow-or-deny choice, and the sorter orders
 * entries by State. Loading, storing and clearing go through PolicyHelper with the shared LISTS
 * table and the root key. The enabled check and the disable step use the policy key instead.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    using Zalmevik.DirectControl.GroupPolicy.API;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
    using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
    using System;

    [PolicyPluginAttribute(Zalmevik.DirectControl.GroupPolicy.API.PolicyClass.Computer)]
    class AppCacheClearable : ListPolicyBase
    {
        private const string KEY_ENABLE = "AppCacheClearableWhitelist";
        private const string KEY_DISABLE = "AppCacheClearableBlacklist";

        private const string DATA_KEY_PKG = "Package";
        private const string DATA_KEY_STATE = "State";

        /// <summary>
        /// These State strings are what LISTS pairs with each registry list: "0" with the blacklist
        /// value and "1" with the whitelist value.
        /// </summary>
        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// State is the internal data key for both list definitions, and it is also the only key
        /// handed to the sorter.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new string[] { DATA_KEY_STATE };
        private static readonly IList<string> SORT_DATA_KEYS = new string[] { DATA_KEY_STATE };

        /// <summary>
        /// Each definition passes a registry value name, the Package data key, the internal keys
        /// and one State value. For example, an entry whose State is "0" lines up with the first
        /// definition, KEY_DISABLE, and "1" lines up with KEY_ENABLE.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new PolicyHelper.ListDef[] {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new string[] {DATA_VALUE_ALLOW_FALSE}),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_PKG, INTERNAL_DATA_KEYS, new string[] {DATA_VALUE_ALLOW_TRUE}),
        };

        /// <summary>
        /// These are the labels offered for the State choice in the dialog, with allow first and
        /// disallow second.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new string[] {
            Resources.POLICY_APP_ALLOW, Resources.POLICY_APP_DISALLOW
        };

        public override string Id
        {
            get { return "{CADF8F25-B432-439F-A939-139E9A5802DE}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_KNOX_APPMGMT }; }
        }

        protected override string EmptyErrorMsg
        {
            get
            { return Resources.POLICY_KNOX_APP_CACHE_CLEAR_CHECK_EMPTY; }
        }

        public override string Title
        {
            // Title and ExplainText pass their resource through Resx.GetString as an expression
            // lambda, while the other text properties return the resource string directly.
            get { return Resx.GetString(() => Resources.POLICY_KNOX_APP_CACHE_CLEAR_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_APP_CACHE_CLEAR_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_APPLICATION; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_APP_CACHE_CLEAR_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_KNOX_APP_CACHE_CLEAR_EXPLAIN); }
        }

        protected override Func<string, string, int> ItemSorter
        {
            get { return SortItems; }
        }

        private static int SortItems(string value1, string value2)
        {
            // Compares two stored item strings on the State key only, using the shared
            // PolicyHelper comparer.
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        protected override string ValueName
        {
            get { return KEY_ENABLE; }
        }

        protected override string SubKeyName
        {
            get { return null; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // A new dialog is built on every call, so nothing carries over between edits. It
            // writes the package under the Package key and the choice under the State key, and it
            // accepts wildcard package names.
            ApplicationNameDialog dialog = new ApplicationNameDialog
            {
                Title = Resources.POLICY_KNOX_APP_CACHE_CLEAR_DIALOG_TITLE,
                PackageKey = DATA_KEY_PKG,
                AllowKey = DATA_KEY_STATE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                AllowWildcard = true
            };
            // Initialize is called only after the initializer has set every property, so it sees
            // the final keys and labels.
            dialog.Initialize();
            return dialog;
        }

        protected override bool? CheckPolicyEnabled(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // The enabled state is read from regKey against both list definitions, and rootKey
            // plays no part here.
            return PolicyHelper.CheckPolicyEnabled(regKey, LISTS);
        }

        protected override void SetPolicyDisabled(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // The base disable step runs first, then PolicyHelper writes the disable values for
            // both lists into the same regKey.
            base.SetPolicyDisabled(regKey, rootKey);
            PolicyHelper.SetDisableValues(regKey, LISTS);
        }

        protected override IEnumerable<string> LoadValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            // LoadValues, StoreValues and ClearValues all act on rootKey with the same LISTS
            // table, so they all address the same pair of registry values.
            return PolicyHelper.LoadValues(rootKey, LISTS);
        }

        protected override void StoreValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey, IEnumerable<string> values)
        {
            PolicyHelper.StoreValues(rootKey, LISTS, values);
        }

        protected override void ClearValues(Zalmevik.DirectControl.GroupPolicy.API.RegistryKey regKey, Zalmevik.DirectControl.GroupPolicy.API.RegistryKey rootKey)
        {
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
    }
}
