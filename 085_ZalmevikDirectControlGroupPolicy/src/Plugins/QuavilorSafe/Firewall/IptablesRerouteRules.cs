/*
 * Computer-class list policy for reroute entries, persisted in the firewall key as string values
 * named IptablesRerouteRules plus an underscore and a number. Loading returns the prefixed string
 * values sorted by index. Storing rewrites them with consecutive numbers from 1 and leaves out
 * entries lacking a Port field. Clearing deletes every prefixed value. Entries are edited in
 * IptablesRerouteSSProfileDialog, and all display text comes from resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;


namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Firewall
{
    [PolicyPlugin(PolicyClass.Computer)]
    class IptablesRerouteRules : ListPolicyBase
    {
        /// <summary>
        /// The prefix that LoadValues, StoreValues and ClearValues all rely on; renaming it hides
        /// values already saved under the old name.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "IptablesRerouteRules";
        private const string VALUE_NAME_ENABLED     = "IptablesRerouteRules";
        /// <summary>
        /// StoreValues looks up this field in each encoded entry and skips the entry when the field
        /// is empty.
        /// </summary>
        private const string VALUE_KEY = "Port";
        public const string REG_SUB_KEY = "IptablesRerouteRules";

        public override string Id
        {
            get
            {
                // A constant GUID string for the Id of this policy.
                return "{F010BD36-2906-44AB-8FC7-04CB4B5839C2}";
            }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_FIREWALL };
            }
        }

        protected override string EmptyErrorMsg
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesRerouteRules_CHECK_EMTPY;
            }
        }

        public override string Title
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesRerouteRules_TITLE;
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesRerouteRules_PROPERTIES_TITLE;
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

        public override string KeyName
        {
            get
            {
                return KEY_NAME_SAFE_FIREWALL;
            }
        }

        protected override string SubKeyName
        {
            get
            {
                return "IptablesRerouteRules";
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesRerouteRules_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesRerouteRules_EXPLAIN;
            }
        }

        protected override string ValueName
        {
            get
            {
                return "IptablesRerouteRules";
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // Constructs a new IptablesRerouteSSProfileDialog every time one entry is edited.
            return new IptablesRerouteSSProfileDialog();
        }

        public override string HelpPage
        {
            get
            {
                return Util.HelpPage.GP_SAFE_IptablesRerouteRules;
            }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Case-insensitive prefix match, ordered by GetIndex of each name. Only values that
            // read back as strings are kept, so missing or non-string data is silently skipped.
            return from n in regKey.GetValueNames()
                   where n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)
                   orderby GetIndex(n)
                   select regKey.GetValue(n) as string into v
                   where v != null
                   select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // store to registry
            var items = from v in (from v in values
                                                 select new { Name = PluginListItemDialog.GetKeyValue(v, VALUE_KEY, ""), Value = v })
                                       where !string.IsNullOrEmpty(v.Name)
                                       select Tuple.Create(v.Name, v.Value);

            // The counter begins at 1 for each store and advances only past written entries. With
            // entries X, Y and Z where Y has no Port, the output is IptablesRerouteRules_1 = X and
            // IptablesRerouteRules_2 = Z.
            int index = 1;
            foreach (var item in items)
            {
                string command = ITEM_VALUE_NAME_PREFIX + "_" + (index++);
                // The full entry string is saved under the new name. Nothing is removed here, so
                // leftover higher-numbered values persist until ClearValues runs.
                regKey.SetValue(command, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            foreach (string n in regKey.GetValueNames())
            {
                // Deletes all values whose names start with the prefix in any letter case.
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                    regKey.DeleteValue(n, false);
            }
        }
    }
}
