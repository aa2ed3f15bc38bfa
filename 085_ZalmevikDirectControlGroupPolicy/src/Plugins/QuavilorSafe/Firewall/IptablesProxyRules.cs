/*
 * Computer-class list policy for proxy rules, stored as numbered string values prefixed
 * IptablesProxyRules in the firewall key. It provides no item dialog. Instead, GetPropertyPages
 * builds a policy page around a PluginFirewallProxyPanel, plus an explain page. GetEnabledValue
 * takes the last string in the policy context, decodes it and reports its IpAddress field. Load,
 * store and clear work on the prefixed values exactly as in the other list policies, keeping only
 * entries with a non-empty Port.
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
    class IptablesProxyRules : ListPolicyBase
    {
        /// <summary>
        /// The shared name prefix for the numbered values that LoadValues, StoreValues and
        /// ClearValues operate on.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "IptablesProxyRules";
        private const string VALUE_NAME_ENABLED     = "IptablesProxyRules";
        /// <summary>
        /// StoreValues drops any entry in which this field is empty, even though GetEnabledValue
        /// reads IpAddress rather than Port.
        /// </summary>
        private const string VALUE_KEY = "Port";
        public const string REG_SUB_KEY = "IptablesProxyRules";

        public override string Id
        {
            get
            {
                return "{25FE3EA2-819E-4C4E-996B-1E4B7AD4DE2D}";
            }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_FIREWALL };
            }
        }

        public override string Title
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesProxyRules_TITLE;
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesProxyRules_PROPERTIES_TITLE;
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
                return "IptablesProxyRules";
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesProxyRules_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Properties.Resources.POLICY_FIREWALL_SAFE_IptablesProxyRules_EXPLAIN;
            }
        }

        protected override string ValueName
        {
            get
            {
                return "IptablesProxyRules";
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // Returns null, because this policy builds its own pages in GetPropertyPages rather
            // than using a per-item dialog.
            return null;
        }

        public override string HelpPage
        {
            get
            {
                return Util.HelpPage.GP_SAFE_IptablesProxyRules;
            }
        }

        public override IList GetPropertyPages()
        {
            // Two pages are returned: a PluginPolicyPage that hosts a new
            // PluginFirewallProxyPanel, followed by an explain page showing ExplainText.
            // GetContext is passed as a method group and is not called here.
            List<API.PropertyPage> result = new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginFirewallProxyPanel(), this),
                new PluginExplainPage(ExplainText)
            };

            return result;

        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // use the last value
            int index = 0;
            string value = null;
            // Reads context values at index 0, 1, 2 and so on until one is null or not a string,
            // keeping the last string seen. If indexes 0 and 1 hold strings and 2 holds nothing,
            // the value at index 1 is used.
            while (true)
            {
                string val = context.GetValue(index++) as string;
                if (val == null) break;
                
                value = val;
            }

            // With no string values, or a last value that is empty, the result is an empty string
            // and no decoding is attempted.
            if (string.IsNullOrEmpty(value))
                return "";

            // decode the value and get value of "IpAddress"
            foreach (var pair in PluginListItemDialog.DecodeValues(value))
            {
                // The key comparison is exact and case-sensitive, and the first matching pair
                // wins. If no IpAddress pair exists, the method falls through to an empty string.
                if (pair.Key == "IpAddress")
                    return pair.Value;
            }

            // return default
            return "";
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Returns the string values whose names start with the prefix in any case, sorted by
            // GetIndex; non-string or missing values are skipped.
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

            // Renumbers the kept entries from 1 in input order and writes each full entry. Stale
            // higher-numbered values are not deleted here.
            int index = 1;
            foreach (var item in items)
            {
                string command = ITEM_VALUE_NAME_PREFIX + "_" + (index++);
                regKey.SetValue(command, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Deletes every value whose name starts with the prefix, ignoring case.
            foreach (string n in regKey.GetValueNames())
            {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                    regKey.DeleteValue(n, false);
            }
        }
    }
}
