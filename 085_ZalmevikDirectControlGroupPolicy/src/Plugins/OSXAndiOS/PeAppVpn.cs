/*
 * Manages a computer-scope list of per-app VPN entries: an enable flag "PerAppVpn" under
 * Software\Policies\Zalmevik, and one value per entry under iOSSettings\PerAppVPN. GetItemDialog
 * builds a PerAppVpnDialog, keeps it in m_dialog and attaches a bundle-id check. LoadValues then
 * fills that dialog with VPN connection names from BasicSettings\VPN under the root key, before
 * returning the stored entries. Entries are saved as Setting_<n>_<package>. The dialog receives
 * connection names only if GetItemDialog ran before LoadValues.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSXAndiOS
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PeAppVpn : ListPolicyBase
    {
        /// <summary>
        /// Subkey holding the stored entries, returned by SubKeyName.
        /// </summary>
        public const string REG_SUB_KEY = @"iOSSettings\PerAppVPN";
        /// <summary>
        /// The prefix is singular Setting, not Settings as in the calendar and contacts policies;
        /// names are prefix, underscore, index, underscore and package.
        /// </summary>
        public const string ITEM_VALUE_NAME_PREFIX = "Setting";

        public override string Id
        {
            get { return "{F4092D83-EFD5-4648-A808-4F42FEBB7364}"; }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_IOS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_IOS_PER_APP_VPN_TITLE); }
        }

        protected override string EmptyErrorMsg
        {
            get { return Properties.Resources.POLICY_IOS_PER_APP_VPN_CHECK_EMPTY; }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_IOS_PER_APP_VPN_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_IOS_PER_APP_VPN_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_IOS_PER_APP_VPN_EXPLAIN); }
        }

        public override string KeyName
        {
            get { return @"Software\Policies\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return REG_SUB_KEY; }
        }

        protected override string ValueName
        {
            get { return "PerAppVpn"; }
        }

        /// <summary>
        /// Last dialog built by GetItemDialog. It is null until GetItemDialog first runs, and
        /// LoadValues fills it only when it is set.
        /// </summary>
        PerAppVpnDialog m_dialog;
        protected override PluginListItemDialog GetItemDialog()
        {
            m_dialog = new PerAppVpnDialog(true, true);
            m_dialog.ValidatePackageName = packageName =>
              {
                // One or more word characters or hyphens, then any number of groups of a dot
                // followed by the same. "com.example-app" passes, while ".app", "app." and "a..b"
                // fail.
                const string bundleIdRule = @"^[\w-]{1,}(\.{1}[\w-]{1,}){0,}$";
                Regex _bundleIdTextChecker = new Regex(bundleIdRule);
                return _bundleIdTextChecker.IsMatch(packageName);
              };
            return m_dialog;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Null when the VPN key is absent; the ?. and ?? below then give empty name lists.
            RegistryKey vpnKey = rootKey.OpenSubKey(@"BasicSettings\VPN");
            // UserDefinedName of each VPN-prefixed entry whose PerAppVPN field is "1". The query
            // is deferred and reads vpnKey only when enumerated.
            var perAppConnections = (from n in vpnKey?.GetValueNames() ?? Enumerable.Empty<string>()
                        let v = new Tuple<string,string>(n, vpnKey.GetValue(n) as string)
                        where v.Item1 != null && v.Item2 != null
                        where v.Item1.StartsWith("VPN", StringComparison.OrdinalIgnoreCase) 
                            && PluginListItemDialog.GetKeyValue(v.Item2, "PerAppVPN", "").Equals("1")
                        select PluginListItemDialog.GetKeyValue(v.Item2, "UserDefinedName", ""));

            // Same scan with the flag test inverted, so this holds only VPN entries not marked
            // per-app.
            var allConnections = (from n in vpnKey?.GetValueNames() ?? Enumerable.Empty<string>()
                          let v = new Tuple<string, string>(n, vpnKey.GetValue(n) as string)
                          where v.Item1 != null && v.Item2 != null
                          where v.Item1.StartsWith("VPN", StringComparison.OrdinalIgnoreCase)
                              && !PluginListItemDialog.GetKeyValue(v.Item2, "PerAppVPN", "").Equals("1")
                          select PluginListItemDialog.GetKeyValue(v.Item2, "UserDefinedName", ""));
            if (m_dialog != null)
            {
                m_dialog.SetConnectionNames(perAppConnections);
                m_dialog.AllAppVpns = allConnections;
            }

            // Stored entries match "Setting_" with the default case-sensitive StartsWith, are
            // sorted by GetIndex, and non-string data is skipped.
            return from n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_")).OrderBy(GetIndex)
                   let v = regKey.GetValue(n) as string
                   where v != null
                   select v;
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // The package field names each entry; entries without one are dropped before
            // numbering, so indexes stay contiguous.
            var items = from v in values
                        select new { Name = PluginListItemDialog.GetKeyValue(v, "package", ""), Value = v } into v
                        where !String.IsNullOrEmpty(v.Name)
                        select Tuple.Create(v.Name, v.Value);

            int index = 1;
            foreach (var item in items)
            {
                // For example, a first entry with package com.example.mail is stored as
                // Setting_1_com.example.mail.
                string name = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + item.Item1;
                regKey.SetValue(name, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            string prefix = ITEM_VALUE_NAME_PREFIX + "_";
            // Case-insensitive match on "Setting_", so names like Settings_1 are left in place.
            foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
            }
        }
    }
}
