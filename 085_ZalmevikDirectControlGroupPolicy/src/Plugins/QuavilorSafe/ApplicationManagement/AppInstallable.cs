/*
 * Defines a computer list policy for application installation. Each list item pairs an application
 * value with an allow flag ("1" or "0") and a type ("NAME" or "SIG"). Items are kept across four
 * registry lists that are chosen by those two tags, and LISTS drives loading, storing and clearing
 * through PolicyHelper against rootKey. The item dialog and the sorter reuse the same data keys as
 * the lists. The policy reads as enabled only when the base check passes and an InstallationMode
 * string value exists.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.ApplicationManagement
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AppInstallable : ListPolicyBase
    {
        /// <summary>
        /// Its presence as a string decides whether CheckPolicyEnabled reports true. It is also
        /// passed to PolicyHelper for loading and storing.
        /// </summary>
        private const string VALUE_NAME = "InstallationMode";
        private const string VALUE_NAME_DISABLE_PKG = "AppBlacklist";
        private const string VALUE_NAME_DISABLE_SIG = "AppSignatureBlackList";
        private const string VALUE_NAME_ENABLE_PKG = "AppWhitelist";
        private const string VALUE_NAME_ENABLE_SIG = "AppSignatureWhiteList";

        /// <summary>
        /// These arrays use constants that are declared further down. That works only because those
        /// constants are const and fixed at compile time; static readonly fields would still be
        /// null here, because static initializers run in textual order.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_ALLOW, DATA_KEY_TYPE };
        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_ALLOW, DATA_KEY_TYPE };

        /// <summary>
        /// The four lists cover every combination of allow flag and type. Each values array follows
        /// the order of INTERNAL_DATA_KEYS, so AppBlacklist is tagged Allow "0", Type "NAME", and
        /// AppSignatureWhiteList is tagged Allow "1", Type "SIG".
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(VALUE_NAME_DISABLE_PKG, DATA_KEY_VALUE, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_FALSE, DATA_VALUE_TYPE_NAME}),
            PolicyHelper.ListDef.Create(VALUE_NAME_DISABLE_SIG, DATA_KEY_VALUE, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_FALSE, DATA_VALUE_TYPE_SIG}),
            PolicyHelper.ListDef.Create(VALUE_NAME_ENABLE_PKG, DATA_KEY_VALUE, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_TRUE, DATA_VALUE_TYPE_NAME}),
            PolicyHelper.ListDef.Create(VALUE_NAME_ENABLE_SIG, DATA_KEY_VALUE, INTERNAL_DATA_KEYS, new[]{DATA_VALUE_ALLOW_TRUE, DATA_VALUE_TYPE_SIG})
        };

        /// <summary>
        /// Maps the stored allow flag to its display text. It serves both as the selection choices
        /// and for GetEnabledValue.
        /// </summary>
        private static readonly Dictionary<string, string> SELECTIONS = new Dictionary<string, string> {
            {DATA_VALUE_ALLOW_TRUE, Resources.POLICY_APP_ALLOW},
            {DATA_VALUE_ALLOW_FALSE, Resources.POLICY_APP_DISALLOW}
        };
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { Resources.POLICY_APP_ALLOW, Resources.POLICY_APP_DISALLOW };

        private const string DATA_KEY_ALLOW = "Allow";
        private const string DATA_KEY_VALUE = "Value";
        private const string DATA_KEY_TYPE = "Type";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        private const string DATA_VALUE_TYPE_NAME = "NAME";
        private const string DATA_VALUE_TYPE_SIG = "SIG";

        public override string Id
        {
            get { return "{68236A4F-8E30-4745-9273-B23237269727}"; }
        }

        public override string[] Category
        {
            get
            {
                return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                                     Resources.POLICY_CATEGORY_APPLICATION };
            }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_SAFE_APP_INSTALLABLE_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_SAFE_APP_INSTALLABLE_TITLE); }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_APP_INSTALLABLE_PROPERTIES_TITLE; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_SAFE_APP_INSTALLABLE_VALUE_LABEL; }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_SAFE_APP_INSTALLABLE_EXPLAIN); }
        }
        protected override string SelectionLabel
        {
            get { return Resources.POLICY_SAFE_APP_INSTALLABLE_SELECTION_LABEL; }
        }
        protected override Dictionary<string, string> SelectionValues
        {
            get { return SELECTIONS; }
        }
        protected override Func<string, string, int> ItemSorter
        {
            get { return SortItems; }
        }

        private static int SortItems(string value1, string value2)
        {
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_APPLICATION; }
        }
        protected override string SubKeyName
        {
            get { return null; }
        }
        protected override string ValueName
        {
            get { return VALUE_NAME; }
        }

        /// <summary>
        /// Builds a new dialog on each call. AllowKey, ValueKey and TypeKey are the same keys the
        /// list definitions use, and Initialize runs only after the object initializer has set
        /// them.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            var dialog = new ApplicationDialog
            {
                Title = Resources.POLICY_SAFE_APP_INSTALLABLE_DIALOG_TITLE,
                AllowKey = DATA_KEY_ALLOW,
                ValueKey = DATA_KEY_VALUE,
                TypeKey = DATA_KEY_TYPE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
            };

            dialog.Initialize();

            return dialog;
        }

        /// <summary>
        /// Gives a three-way result. A null from the base stays null and false stays false. True
        /// stays true only if ValueName reads back as a string, so a missing value or one of
        /// another type gives false.
        /// </summary>
        protected override bool? CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
        {
            bool? enabled = base.CheckPolicyEnabled(regKey, rootKey);
            if (!enabled.HasValue)
                return null;
            if (!enabled.Value)
                return false;
            return regKey.GetValue(ValueName) is string;
        }

        /// <summary>
        /// Reads the first context value. Null shows as not configured, and "1" or "0" show their
        /// SELECTIONS text. Anything else, including a non-string object, shows as disabled; for
        /// example, "2" gives the disabled text.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            object allowValue = context.GetValue(0);
            if (allowValue == null)
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            string allowType = allowValue as string;

            return allowType != null && SELECTIONS.ContainsKey(allowType)
                ? SELECTIONS[allowType]
                : Resources.POLICY_SETTING_DISABLED;
        }

        // helper functions to pack and unpack data
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // regKey is not used here. The lists are read relative to rootKey, the same key that
            // StoreValues and ClearValues use.
            return PolicyHelper.LoadValues(rootKey, LISTS, ValueName);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            PolicyHelper.StoreValues(rootKey, LISTS, values, ValueName);
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
    }
}
