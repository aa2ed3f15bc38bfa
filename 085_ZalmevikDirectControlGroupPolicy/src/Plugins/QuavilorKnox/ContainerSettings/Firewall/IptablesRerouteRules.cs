/*
 * Defines a device-class list policy for container firewall reroute rules, persisting each rule
 * string under its own indexed registry value. The list base class uses LoadValues, StoreValues
 * and ClearValues for persistence, and GetItemDialog gives the per-item editing dialog. Values are
 * written as IptablesRerouteRules_1 upward. They are read back by prefix in GetIndex order,
 * keeping only strings, and every value carrying the prefix is deleted on clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.API;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Firewall
{
    [PolicyPlugin(PolicyClass.Device)]
    class IptablesRerouteRules : ListPolicyBase
    {
        /// <summary>
        /// The prefix links the three registry methods: StoreValues appends an underscore and the
        /// index to it, and the other two filter names by it.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "IptablesRerouteRules";
        private const string VALUE_NAME_ENABLED = "IptablesRerouteRules";
        private const string VALUE_KEY = "Port";
        public const string REG_SUB_KEY = "IptablesRerouteRules";

        public override string Id
        {
            get { return "{C5200AE1-81E0-495D-93E8-81CD09E482A1}"; }
        }

        public override string[] Category
        {
            get { return new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Properties.Resources.POLICY_CATEGORY_FIREWALL }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Properties.Resources.POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_PROPERTIES_TITLE; }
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
            get { return KEY_NAME_KNOX_FIREWALL; }
        }

        protected override string SubKeyName
        {
            get { return REG_SUB_KEY; }
        }

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_FIREWALL_IP_TABLES_REROUTE_RULES_EXPLAIN); }
        }

        protected override string ValueName
        {
            get { return "IptablesRerouteRules"; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new IptablesRerouteSSProfileDialog();
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_IP_TABLES_REROUTE_RULES; }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The returned sequence is deferred, so the name scan and value reads happen during
            // the caller's enumeration while regKey is still open. Any matching value that is not
            // a string maps to null and is discarded.
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)).
                    OrderBy(n => GetIndex(n)).
                    Select(n => regKey.GetValue(n) as string).
                    Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // A rule is written only when GetKeyValue(v, "Port", "") returns a non-empty string,
            // and the stored value is the full rule text.
            var nvs = values.Select(
                v => new {Name=PluginListItemDialog.GetKeyValue(v, VALUE_KEY, ""), Value=v}).Where(v => !string.IsNullOrEmpty(v.Name)).Select(v => Tuple.Create<string, string>(v.Name, v.Value));

            // Indexes start at 1 and rise only for written rules. If only the second of two rules
            // has a port, it is stored as IptablesRerouteRules_1.
            int index = 1;
            foreach (var nv in nvs)
            {
                var valName = ITEM_VALUE_NAME_PREFIX + "_" + index++;
                regKey.SetValue(valName, nv.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Names are fetched as an array before any deletion, so the loop stays stable. The
            // prefix test ignores case.
            foreach (var n in regKey.GetValueNames()) {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)) {
                    // Passing false tolerates a value that has already been removed.
                    regKey.DeleteValue(n, false);
                }
            }
        }
    }
}
