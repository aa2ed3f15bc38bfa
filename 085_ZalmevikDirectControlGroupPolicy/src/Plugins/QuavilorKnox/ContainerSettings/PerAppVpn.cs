/*
 * Configures a per-app VPN policy for the Knox container that works in one of two modes. In the
 * first, a single AllAppVpn value holds one VPN name. In the second, a list of Setting_n_package
 * values holds one VPN setting per app. PerAppVpnContext switches between the modes: it clears
 * both kinds of values, then writes whichever one the panel supplied. LoadValues also reads the
 * VPN connections stored under QuavilorKnoxSettings\VPN and hands their names to whichever dialogs
 * exist at that moment. Connections are split by whether IsDefaultRouteEnabled is 1.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings
{
    [PolicyPlugin(PolicyClass.Machine)]
    class PerAppVpn : ListPolicyBase
    {
        public override string Id { get { return "{CC1E6610-E60A-48D6-97B3-9DBB5EF57A34}"; } }
        public override string[] Category { get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER }; } }
        public override string Title { get { return Resx.GetString(() => Resources.POLICY_KNOX_PER_APP_VPN_TITLE); } }
        public override string PropertiesTitle { get { return Resources.POLICY_KNOX_PER_APP_VPN_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Resources.POLICY_KNOX_PER_APP_VPN_VALUE_LABEL; } }
        protected override string ExplainText { get { return Resources.POLICY_KNOX_PER_APP_VPN_EXPLAIN; } }
        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PER_APP_VPN; } }
        public override string KeyName { get { return @"Software\Policies\Zalmevik"; } }
        protected override string SubKeyName { get { return REG_SUB_KEY; } }
        protected override string ValueName { get { return "perAppVpn"; } }

        public const string REG_SUB_KEY = @"QuavilorKnoxSettings\" + "perAppVpn";
        public const string REG_ALL_APP_VPN_KEY = "AllAppVpn";
        public const string ITEM_VALUE_NAME_PREFIX = "Setting";

        public override IList GetPropertyPages()
        {
            var checkbox = new PluginPerVpnPanel(GetItemDialog(), GetBrowseDialog());
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, checkbox, this),
                new PluginExplainPage(ExplainText)
            };
        }

        /// <summary>
        /// Holds the last item dialog created, so LoadValues can feed it connection names. Each
        /// call replaces it with a new instance.
        /// </summary>
        PerAppVpnDialog m_dialog;
        protected override PluginListItemDialog GetItemDialog()
        {
            return m_dialog = new PerAppVpnDialog(true, false);
        }

        /// <summary>
        /// Same role as m_dialog, but for the browse dialog created with its first flag set to
        /// false.
        /// </summary>
        PerAppVpnDialog m_browser;
        protected PluginListItemDialog GetBrowseDialog()
        {
            return m_browser = new PerAppVpnDialog(false, false);
        }

        /// <summary>
        /// Builds the context on the policy subkey. The key passed in is kept as the root, which
        /// LoadValues uses to find the VPN connection settings.
        /// </summary>
        protected override PolicyContext GetContext(RegistryKey regkey)
        {
            var key = GetRegistryKey(regkey, SubKeyName);
            return new PerAppVpnContext(this, regkey, key);
        }

        /// <summary>
        /// With AllAppVpn set, Count is 1 and the singular text is used. Otherwise the list length
        /// decides, so a count of 0 or 1 takes the singular format and 2 or more takes the plural
        /// one.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            var count = ((PerAppVpnContext)context).Count;
            if (count > 1)
            {
                return string.Format(Resources.POLICY_VALUE_LIST_ITEMS, count);
            }
            return string.Format(Resources.POLICY_VALUE_LIST_ITEM, count);
        }

        /// <summary>
        /// Edits the policy subkey while keeping the root key for LoadValues and ClearValues. The
        /// per-app list is read once, at construction, so m_values stays a snapshot of the key at
        /// that time.
        /// </summary>
        public sealed class PerAppVpnContext : EnablePolicyContext
        {
            private readonly PerAppVpn m_policy;
            private readonly RegistryKey m_rootKey;
            private readonly string[] m_values;
            private readonly string m_itemValue;

            public PerAppVpnContext(PerAppVpn policy, RegistryKey rootKey, RegistryKey regKey) : base(regKey, policy.ValueName)
            {
                m_policy = policy;
                m_rootKey = rootKey;
                m_values = policy.LoadValues(regKey, m_rootKey).ToArray();
                m_itemValue = RegistryKey.GetValue(REG_ALL_APP_VPN_KEY, "") as string;
            }

            /// <summary>
            /// A non-blank AllAppVpn value counts as exactly one item whatever the list holds, so
            /// the all-app mode takes precedence.
            /// </summary>
            public int Count { get { return !string.IsNullOrWhiteSpace(m_itemValue) ? 1 : m_values.Length; } }

            public override bool? CheckPolicyEnabled()
            {
                return m_policy.InternalCheckPolicyEnabled(RegistryKey, m_rootKey, base.CheckPolicyEnabled);
            }

            /// <summary>
            /// Removes both modes' values before the base reset, so no AllAppVpn or Setting_ value
            /// survives.
            /// </summary>
            public override void SetNotConfigured()
            {
                RegistryKey.DeleteValue(REG_ALL_APP_VPN_KEY);
                m_policy.ClearValues(RegistryKey, m_rootKey);
                base.SetNotConfigured();
            }

            /// <summary>
            /// values[0] is the all-app VPN name and the remaining entries are per-app settings,
            /// the same layout that GetValue reads. Both modes are cleared before anything is
            /// written, so only one mode is ever left in the key.
            /// </summary>
            public override void SetEnabled(params object[] values)
            {
                RegistryKey.DeleteValue(REG_ALL_APP_VPN_KEY);
                m_policy.ClearValues(RegistryKey, m_rootKey);

                base.SetEnabled();

                // Writes a single space under the base's delete-all value name after the base has
                // enabled the policy.
                RegistryKey.SetValue(PolicyContext.DELETE_ALL_VALUE_NAME, " ");

                var key = values[0] as string;
                // All-app mode is used only when values[0] is the sole entry and is not blank. If
                // any per-app entries follow, list mode is used even when values[0] is filled in.
                if (values.Length == 1 && !string.IsNullOrWhiteSpace(key))
                {
                    RegistryKey.SetValue(REG_ALL_APP_VPN_KEY, key);
                }
                else
                {
                    m_policy.StoreValues(RegistryKey, m_rootKey, values.Skip(1).OfType<string>());
                }
            }

            public override void SetDisabled()
            {
                RegistryKey.DeleteValue(REG_ALL_APP_VPN_KEY, false);
                m_policy.ClearValues(RegistryKey, m_rootKey);
                base.SetDisabled();
            }

            /// <summary>
            /// Index 0 returns AllAppVpn, or an empty string when it is absent. Index i above 0
            /// returns m_values[i - 1], so index 1 gives the first per-app entry. Indexes past the
            /// end return null.
            /// </summary>
            public override object GetValue(int index = 0)
            {
                if (index == 0)
                {
                    return RegistryKey.GetValue(REG_ALL_APP_VPN_KEY, "");
                }
                else
                {
                    -- index;
                    if (index >= m_values.Length)
                    {
                        return null;
                    }
                    return m_values[index];
                }
            }

            public override bool Validate()
            {
                // Both the base checks and the policy's own Validate must pass.
                return base.Validate() && m_policy.Validate();
            }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Connections are read from the root key, not the policy subkey. When the VPN subkey
            // is missing, the name list is empty and the queries below never touch the null key.
            var knoxKey = rootKey.OpenSubKey(@"QuavilorKnoxSettings\VPN");
            var valueNames = knoxKey != null ? knoxKey.GetValueNames() : Enumerable.Empty<string>();
            // These LINQ queries are deferred, so the VPN key is only read when a dialog
            // enumerates them. Entries whose name starts with VPN and whose IsDefaultRouteEnabled
            // is not 1 supply their UserDefinedName as per-app connection names.
            var connectionNames = valueNames.Select(n => Tuple.Create(n, knoxKey.GetValue(n) as string))
                .Where(v => v.Item1 != null && v.Item2 != null)
                .Where(v => v.Item1.StartsWith("VPN", StringComparison.OrdinalIgnoreCase) && !PluginListItemDialog.GetKeyValue(v.Item2, "IsDefaultRouteEnabled", "").Equals("1"))
                .Select(v => PluginListItemDialog.GetKeyValue(v.Item2, "UserDefinedName", ""));
            // This is the complementary set: VPN entries with IsDefaultRouteEnabled equal to 1.
            // The dialogs receive them as AllAppVpns.
            var a4Connections = valueNames.Select(n => Tuple.Create(n, knoxKey.GetValue(n) as string))
                .Where(v => v.Item1 != null && v.Item2 != null)
                .Where(v => v.Item1.StartsWith("VPN", StringComparison.OrdinalIgnoreCase) && PluginListItemDialog.GetKeyValue(v.Item2, "IsDefaultRouteEnabled", "").Equals("1"))
                .Select(v => PluginListItemDialog.GetKeyValue(v.Item2, "UserDefinedName", ""));
            // Only dialogs already created through GetItemDialog or GetBrowseDialog receive the
            // names. A dialog made after this call gets nothing until LoadValues runs again.
            if (m_dialog != null)
            {
                m_dialog.SetConnectionNames(connectionNames);
                m_dialog.AllAppVpns = a4Connections;
            }
            if (m_browser != null)
            {
                m_browser.SetConnectionNames(connectionNames);
                m_browser.AllAppVpns = a4Connections;
            }
            
            // Returns the string values whose names start with Setting_, in GetIndex order.
            return regKey.GetValueNames()
                .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        /// <summary>
        /// Each setting is keyed by its package field. For example, packages pkgA and pkgB are
        /// written as Setting_1_pkgA and Setting_2_pkgB. Entries with no package are skipped and do
        /// not consume an index.
        /// </summary>
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            var packages = values.Select(v => new
            {
                Name = PluginListItemDialog.GetKeyValue(v, "package", ""),
                Value = v
            }).Where(v => !string.IsNullOrEmpty(v.Name)).Select(v => Tuple.Create(v.Name, v.Value));

            int index = 1;
            foreach (var p in packages)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + (index ++) + "_" + p.Item1;
                regKey.SetValue(name, p.Item2);
            }
        }

        /// <summary>
        /// Deletes every value whose name starts with Setting_, compared case-insensitively.
        /// AllAppVpn is left for the context methods to remove.
        /// </summary>
        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            string prefix = ITEM_VALUE_NAME_PREFIX + "_";
            foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
            }
        }
    }
}
