/*
 * Defines a computer-class list policy for network mounts, stored as numbered string values under
 * Software\Policies\Zalmevik\OSXSettings\LoginItems, the same subkey the applications list uses.
 * The two policies stay apart only through their value-name prefix, networkMounts here. LoadValues
 * reads the entries in index order, StoreValues writes them and ClearValues deletes them.
 * StoreValues removes nothing itself.
 */
using System;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class LoginItemsNetworkMounts : ListPolicyBase
    {
        /// <summary>
        /// Also returned as ValueName; the load, store and clear steps all derive their value names
        /// from it, which keeps this list separate from others in the shared subkey.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "networkMounts";

        public override string Id
        {
            get
            {
                return "{8558EF74-2ADE-4FF7-A8B7-2D1484386B5A}";
            }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Resources.POLICY_CATEGORY_OSX };
            }
        }

        protected override string EmptyErrorMsg
        {
            get
            {
                return Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_CHECK_EMPTY;
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return null;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return null;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_NETWORK_MOUNTS_EXPLAIN);
            }
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_APP_FOLDER;
            }
        }

        public override string KeyName
        {
            get
            {
                return @"Software\Policies\Zalmevik";
            }
        }

        protected override string SubKeyName
        {
            get
            {
                return @"OSXSettings\LoginItems";
            }
        }
        protected override string ValueName
        {
            get
            {
                return ITEM_VALUE_NAME_PREFIX;
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new LoginItemsNetworkMountsDialog();
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Only names starting with networkMounts_ in exactly that case are read, and they are
            // sorted by GetIndex of the name. Data that is not a string turns into null under the
            // as cast and is filtered out rather than causing an error.
            return regKey.GetValueNames()
                .Where(
                n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Indexes begin at 1 and rise once per item, so mounts x and y become networkMounts_1
            // = x and networkMounts_2 = y.
            int index = 1;
            foreach (var item in values)
            {
                string valueName = ITEM_VALUE_NAME_PREFIX + "_" + (index++);
                regKey.SetValue(valueName, item);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            string prefix = ITEM_VALUE_NAME_PREFIX;
            // The case-insensitive match without an underscore covers both the networkMounts_N
            // items and a value named networkMounts itself, which is the name ValueName reports.
            foreach (var valueName in regKey.GetValueNames().Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(valueName, false);
            }
        }
    }
}
