/*
 * Defines a computer-class list policy whose items are strings kept as numbered registry values
 * under Software\Policies\Zalmevik\OSXSettings\LoginItems. The overrides give ListPolicyBase the
 * key names, texts and item dialog. LoadValues reads the list back, ClearValues removes stored
 * items and StoreValues writes a new list. StoreValues deletes nothing itself, so old entries
 * disappear only through ClearValues. All three agree on the applications prefix, and each item
 * sits in its own value.
 */
using System;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class LoginItemsApplications : ListPolicyBase
    {
        /// <summary>
        /// Shared by LoadValues, StoreValues and ClearValues and also returned as ValueName, so
        /// every value this policy touches is named from it.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "applications";

        public override string Id
        {
            get
            {
                return "{85D74D47-9C8E-4CED-8D1C-884646BD28CB}";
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
                return Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_CHECK_EMPTY;
            }
        }

        public override string Title
        {
            get
            {
                // Unlike PropertiesTitle, the title and explain text go through Resx.GetString
                // with a lambda rather than reading the resource property directly.
                return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_PROPERTIES_TITLE;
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
                return Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_EXPLAIN);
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
            return new LoginApplicationsDialog();
        }

        /// <summary>
        /// Selects values whose names begin with applications_ (case-sensitive, underscore
        /// required) and orders them by the index GetIndex takes from each name. It returns their
        /// data. A value whose data is not a string becomes null through the as cast and is
        /// dropped, so non-string entries vanish from the list instead of failing.
        /// </summary>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return regKey.GetValueNames()
                .Where(
                n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Numbering starts at 1 and counts every item, so the list a, b, c is written as
            // applications_1 = a, applications_2 = b, applications_3 = c, which matches the prefix
            // LoadValues looks for.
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
            // This match ignores case and needs no underscore, so it removes the applications_N
            // entries and also a value named exactly applications, the name returned by ValueName.
            foreach (var valueName in regKey.GetValueNames().Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(valueName, false);
            }
        }
    }
}
