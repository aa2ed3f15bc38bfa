/*
 * Keeps an iOS restriction list of app identifiers together with an enable value. Each list entry
 * becomes its own registry value, named SingleAppModeAppID_1, SingleAppModeAppID_2 and so on, in
 * the Restrictions subkey under the root key. SingleAppModeEnable holds the enable setting.
 * LoadValues, StoreValues and ClearValues read, write and remove the numbered values through the
 * key they are given. Items are entered through the text dialog built by GetItemDialog.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AutonomousSingleAppModePermittedAppIDs : ListPolicyBase
    {
        /// <summary>
        /// Prefix shared by load, store and clear. It matches, case-insensitively, the numbered
        /// names StoreValues writes and any other name that begins with the same text.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "SingleAppModeAppID";
        /// <summary>
        /// Does not begin with the item prefix, so ClearValues leaves the enable value in place.
        /// </summary>
        const string VALUE_NAME_ENABLED = "SingleAppModeEnable";
        const string VALUE_KEY = "SingleAppModeAppID";

        public const string REG_SUB_KEY = "Restrictions";

        protected override string EmptyErrorMsg
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_CHECK_EMPTY;
            }
        }

        public override string Id { get { return "{60A86386-B62E-4ECD-A8BC-F980465BEE14}"; } }

        public override string[] Category
        {
            get
            {
                return new string[] {Resources.POLICY_CATEGORY_IOS, Resources.POLICY_CATEGORY_RESTRICTIONS};
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return RestrictionsSettings_16x16;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return RestrictionsSettings_32x32;
            }
        }

        public override string KeyName
        {
            get
            {
                return KEY_NAME_ROOT;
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
                return Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_EXPLAIN);
            }
        }

        protected override string ValueName
        {
            get
            {
                return VALUE_NAME_ENABLED;
            }
        }

        /// <summary>
        /// The dialog receives VALUE_KEY, which has the same text as the item prefix, and null as
        /// its third argument. It is given its own title, field name, and messages for duplicate
        /// and empty entries.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            return new TextDialog(VALUE_KEY, Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_LIST_HEADER,
                null)
            {
                Title = Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_TITLE,
                FieldName = Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_VALUE_FIELD,
                ErrMsgDuplicate = Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_DUPLICATE,
                ErrMsgEmpty = Resources.POLICY_RESTRICTIONS_AUTONOMOUS_SINGLE_APP_MODE_EMPTY
            };
        }

        public override string HelpPage
        {
            get
            {
                return DirectControl.Util.HelpPage.GP_KNOX_URL_FILTER_LIST;
            }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Names are filtered by the prefix ignoring case and sorted by GetIndex of the name. A
            // value that is not a string turns into null through "as string" and is skipped
            // instead of returned.
            return from n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)).OrderBy(n => GetIndex(n))
                   select regKey.GetValue(n) as string into v
                   where v != null
                   select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Each value is paired with the key from PluginListItemDialog.GetKeyValue. Entries
            // whose key is null or empty are dropped, while the data written is the original value
            // v.
            var ss = from v in values select new { Key = PluginListItemDialog.GetKeyValue(v, ITEM_VALUE_NAME_PREFIX, string.Empty), Value = v } into v where !string.IsNullOrEmpty(v.Key) select v;
            // The counter starts at 1 and moves on only for kept entries, so the names have no
            // gaps. For example, if the second of three entries is dropped, the other two are
            // written as SingleAppModeAppID_1 and SingleAppModeAppID_2.
            var i = 1;
            foreach (var s in ss)
            {
                string name = ITEM_VALUE_NAME_PREFIX + "_" + (i++);
                // This method only writes. A name such as SingleAppModeAppID_3 left from an
                // earlier, longer list stays unless ClearValues has removed it first.
                regKey.SetValue(name, s.Value);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // GetValueNames returns an array built before the loop starts, so deleting values
            // inside the loop does not disturb the iteration.
            foreach (var n in regKey.GetValueNames())
            {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    // With false as the second argument, DeleteValue skips a missing name instead
                    // of throwing.
                    regKey.DeleteValue(n, false);
                }
            }
        }
    }
}
