/*
 * Defines a list policy that keeps allowed application folders as numbered values directly in the
 * OS X restriction key, alongside other restriction values. Entries come from a single-field
 * TextDialog. StoreValues turns each entry into a value named from the prefix, a running number
 * and the entry text; LoadValues returns them in GetIndex order; ClearValues deletes every value
 * carrying the prefix. Because StoreValues never deletes, only ClearValues removes earlier
 * entries.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Linq.Expressions;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AppWhiteList : ListPolicyBase
    {
        /// <summary>
        /// Every item value name starts with this prefix followed by an underscore; ValueName
        /// exposes the same string.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "appAllowedFolder";

        public override string Id 
        {
            get { return "{CAD80B2F-B7EA-4577-9F73-870653398E1B}"; }
        }

        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Resources.POLICY_CATEGORY_OSX,
                    Resources.POLICY_CATEGORY_RESTRICTIONS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS_APPLICATIONS
                };
            }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_CHECK_EMPTY; }
        }


        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_APP_FOLDER; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        protected override string SubKeyName
        {
            // No subkey: item values share the KeyName key with other values, so every read and
            // delete below filters on the prefix.
            get { return ""; }
        }

        protected override string ValueName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // The single field is named data, matching the name StoreValues passes to GetKeyValue.
            return new TextDialog("data", null, null)
            {
                Title = Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_LABEL,
                FieldName = Resources.POLICY_RESTRICTIONS_ALLOW_APPLICATIONS_FOLDERS_VALUE_FIELD
            };
        }
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Names with the prefix and an underscore are sorted by GetIndex. Values whose data is
            // not a string become null under the as cast and are filtered out, so only string
            // entries are returned.
            return from n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_")).OrderBy(GetIndex)
                   select regKey.GetValue(n) as string
                       into v
                       where v != null
                       select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Extracts the data field from each entry with an empty-string default and drops
            // entries where it is null or empty. The stored value is still the full entry string.
            var itemKeyValueList = from v in values
                                   select new { Key = PluginListItemDialog.GetKeyValue(v, "data", ""), Value = v }
                into res
                                   where !string.IsNullOrEmpty(res.Key)
                                   select res;


            // Numbering starts at 1 and counts only kept entries. For example, entry strings X and
            // Y are stored as appAllowedFolder_1_X and appAllowedFolder_2_Y, each holding its own
            // entry string.
            int i = 1;
            foreach (var item in itemKeyValueList)
            {
                string valueName = string.Format("{0}_{1}_{2}", ITEM_VALUE_NAME_PREFIX, i++, item.Value);
                regKey.SetValue(valueName, item.Value);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            var valueName = ITEM_VALUE_NAME_PREFIX + "_";
            // Prefix matching here is case-insensitive, and each matching value is deleted with
            // false as the second argument.
            foreach (var oldValue in regKey.GetValueNames().Where(n => n.StartsWith(valueName, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(oldValue, false);
            }
        }
    }
}
