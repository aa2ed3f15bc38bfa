/*
 * Registers a computer policy that keeps a list of LDAP profile strings under
 * Software\Policies\Zalmevik\iOSSettings\LDAP, with EnableLDAPSettings as its enable value. Each
 * entry's PayloadDisplayName field, read through PluginListItemDialog.GetKeyValue, becomes part of
 * its registry value name. StoreValues writes entries as Settings_<n>_<name>, LoadValues reads
 * back every value whose name starts with Settings in GetIndex order, and ClearValues deletes all
 * of them. A saved list is replaced cleanly only when ClearValues runs before StoreValues.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSXAndiOS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using API;
    using Zalmevik.DirectControl.Util;
    using RegistryKey = API.RegistryKey;
    using Properties;
    using PropertyPage;

    [PolicyPlugin(PolicyClass.Computer)]
    internal class LDAPSettings : ListPolicyBase
    {
        /// <summary>
        /// Shared by load, store and clear. Matching is ordinal and case-insensitive, so any value
        /// whose name begins with settings in any casing counts as a list entry.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX  = "Settings";
        public override string Id
        {
            get { return "{085AD3DD-08BA-4F38-BEFA-7248B9E4E2F8}"; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_IOS }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_LDAP_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_LDAP_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_LDAP_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return LDAPSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return LDAPSettings_32x32; }
        }

        public override string KeyName
        {
            get { return @"Software\Policies\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return @"iOSSettings\LDAP"; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_LDAP_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_LDAP_EXPLAIN);
            }
        }

        protected override string ValueName
        {
            get
            {
                return "EnableLDAPSettings";
            }
        }

        /// <summary>
        /// Field inside an entry string whose value is embedded in the registry value name. Entries
        /// where it is null or empty are not stored.
        /// </summary>
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";

        protected override PluginListItemDialog GetItemDialog()
        {
            // A new search-settings dialog is built on each call and handed to the profile dialog,
            // so no editor instance shares it with another.
            return new LDAPProfileDialog(new LDAPSearchSettingsDialog());
        }

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_LDAP_SETTINGS;

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The value names are fetched when the query is built, but the GetValue reads run only
            // when the caller enumerates. Non-string values become null through the as cast and
            // are dropped, and so are entries for which GetKeyValue on PayloadDisplayName returns
            // null.
            return from v in from n in regKey.GetValueNames()
                                 where n.StartsWith(ITEM_VALUE_NAME_PREFIX,
                                     StringComparison.OrdinalIgnoreCase)
                                 orderby GetIndex(n)
                                 select regKey.GetValue(n) as string
                             where v != null
                             where PluginListItemDialog.GetKeyValue(v,VALUE_PROFILE_NAME,"")!=null
                             select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Pairs each entry with its PayloadDisplayName and keeps only the entries whose name
            // is non-empty. Unnamed entries are skipped without any error.
            var items = from v in from v in values
                                  select new {
                                      Name = PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME, ""),
                                      Value = v
                                  }

                        where !string.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);
            // The index starts at 1 and advances only for kept entries, so the numbering has no
            // gaps. Example: entries named Corp, (empty), Lab become Settings_1_Corp and
            // Settings_2_Lab.
            var i = 1;
            foreach (var item in items)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + item.Item1;
                // This only writes values. Settings_3_Old from a longer earlier list survives
                // unless ClearValues ran first. Two entries with the same name still get distinct
                // values because their indexes differ.
                regKey.SetValue(name,  item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Deletes every value carrying the prefix, whatever follows it, and leaves names
            // without the prefix untouched.
            foreach (var n in regKey.GetValueNames())
            {
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                } 
            }
        }
    }
}
