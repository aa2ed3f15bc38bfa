/*
 * Defines a list policy for additional allowed System Preferences items, stored directly under the
 * OS X restrictions key because its subkey is empty. Each item string comes from a text dialog and
 * is saved only when its data field is non-empty. The saved name carries a running number and the
 * full item string. Loading returns the stored strings in GetIndex order, and clearing removes
 * every value that carries the numbered prefix.
 */
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Ac)]
    internal class SystemPreferencesOtherWhiteList : ListPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "systemPreferencesAllowOther";

        public override string Id
        {
            get { return "{F3CB25B9-28E5-4FCA-A859-82DE589B9B2C}"; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_CHECK_EMPTY; }
        }

        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Resources.POLICY_CATEGORY_OSX,
                    Resources.POLICY_CATEGORY_RESTRICTIONS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS_PREFERENCES
                };
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() =>
                    Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SYSTEM_PREFERENCES_OTHER_WHITELIST; }
        }
   
        public override string KeyName
        {
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        protected override string SubKeyName
        {
            // An empty subkey keeps the entries and the enabled flag in KEY_NAME_OSX_RESTRICTION
            // itself.
            get { return ""; }
        }

        protected override string ValueName
        {
            // This name does not start with the entry prefix, so the prefix-based ClearValues
            // leaves it alone.
            get { return "EnabledSystemPreferencesOtherWhiteList"; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // The dialog edits one field called data, which StoreValues later reads back out of
            // each item string.
            return new TextDialog("data")
            {
                Title = Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_LABEL,
                FieldName = Resources.POLICY_RESTRICTIONS_SYSTEM_PREFERENCES_OTHER_WHITELIST_VALUE_FIELD
            };
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The stored value is the whole item string, so loading returns items in the same form
            // the dialog produced; values that are not strings are dropped.
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            var index = 1;
            // Items whose data field is missing or empty, with an empty default, are dropped
            // before numbering, so the index counts kept items only.
            var settings = values.Select(v => new
                {value = PluginListItemDialog.GetKeyValue(v, "data", ""), source = v})
                .Where(v => !string.IsNullOrEmpty(v.value));

            foreach (var v in settings)
            {
                // The name embeds the whole item string after the number. For example, the first
                // kept item s is written as systemPreferencesAllowOther_1_ followed by s, with s
                // also as the value. Two identical items still get distinct names through their
                // numbers.
                var key = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + v.source;
                regKey.SetValue(key, v.source);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Matching the prefix plus underscore while ignoring case removes the names this class
            // writes, without touching the enabled flag stored on the same key.
            foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_",
                                                                System.StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
            }
        }
    }
}
