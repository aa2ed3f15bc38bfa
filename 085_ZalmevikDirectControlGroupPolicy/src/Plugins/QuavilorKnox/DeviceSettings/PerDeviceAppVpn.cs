/*
 * Implements a computer-class list policy that assigns VPN connections to apps on the device,
 * either one connection for all apps or a list of per-package settings. LoadValues reads the VPN
 * values under the root key's QuavilorKnoxSettings\VPN sub key and splits their connection names
 * by the IsDefaultRouteEnabled flag for the dialogs. A dialog only receives these names if
 * GetItemDialog or GetBrowseDialog created it before LoadValues runs. GetContext opens the sub key
 * and wraps it in PerDeviceAppVpnContext, which reads, writes and counts the setting: a single
 * string goes to AllDeviceAppVpn, otherwise the items become Setting_N_package values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;
using System.Linq;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.DeviceSettings
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PerDeviceAppVpn : ListPolicyBase
    {
        /// <summary>
        /// Sub key that GetContext opens through GetRegistryKey; it holds both the all-apps value
        /// and the numbered Setting_ items.
        /// </summary>
        public const string REG_SUB_KEY = @"QuavilorKnoxSettings\perDeviceAppVpn";
        public const string ITEM_VALUE_NAME_PREFIX = "Setting";
        /// <summary>
        /// Holds one connection name that applies to all apps; when it is non-blank, Count reports
        /// 1 whatever the item list holds.
        /// </summary>
        public const string REG_ALL_APP_VPN_KEY = "AllDeviceAppVpn";

        /// <summary>
        /// Set only by GetItemDialog and GetBrowseDialog, and read by LoadValues to pass connection
        /// names. While they are null, LoadValues skips them.
        /// </summary>
        private PerAppVpnDialog m_dialog;
        private PerAppVpnDialog m_browser;
        
        public override string Id
        {
            get { return "{0B064FE8-CBEC-4CF1-96AB-E7DC08FED047}"; }
        }

        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_KNOX_PER_DEVICE_APP_VPN_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_PER_DEVICE_APP_VPN_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_PER_DEVICE_APP_VPN_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_KNOX_PER_DEVICE_APP_VPN_EXPLAIN);
            }
        }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PER_APP_VPN; } }

        public override string KeyName
        {
            get { return "Software\\Policies\\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return REG_SUB_KEY; }
        }

        protected override string ValueName
        {
            get { return "perDeviceAppVpn"; }
        }

        /// <summary>
        /// Context over the opened sub key. It reads the items and the all-apps value once in the
        /// constructor, so Count and GetValue reflect the state at creation, not later writes.
        /// </summary>
        public sealed class PerDeviceAppVpnContext : EnablePolicyContext
        {
            private readonly PerDeviceAppVpn m_policy;
            private readonly RegistryKey m_rootKey;
            private readonly string[] m_values;
            
            private readonly string m_itemValue;

            public PerDeviceAppVpnContext(PerDeviceAppVpn policy, RegistryKey rootKey, RegistryKey regKey)
                : base(regKey, policy.ValueName, new string[] { })
            {
                m_policy = policy;
                m_rootKey = rootKey;
                // LoadValues is given the root key, so building a context also refreshes the
                // connection names in any dialogs already created.
                m_values = policy.LoadValues(regKey, m_rootKey).ToArray();

                // A missing value yields the empty default; non-string data becomes null through
                // the as-cast.
                m_itemValue = RegistryKey.GetValue(REG_ALL_APP_VPN_KEY, "") as string;
            }

            public int Count
            {
                get
                {
                    // Example: AllDeviceAppVpn set to a name gives 1 even if three Setting_ items
                    // exist; blank or missing gives the item count, which may be 0.
                    if (!string.IsNullOrWhiteSpace(m_itemValue))
                    {
                        return 1;
                    }

                    return m_values.Length;
                }
            }

            public override bool? CheckPolicyEnabled()
            {
                // Passes the base check as a callback, together with both keys, to the policy's
                // own InternalCheckPolicyEnabled.
                return m_policy.InternalCheckPolicyEnabled(RegistryKey, m_rootKey, base.CheckPolicyEnabled);
            }

            public override void SetNotConfigured()
            {
                // The all-apps value and every Setting_ item are removed before the base resets
                // the state.
                RegistryKey.DeleteValue(REG_ALL_APP_VPN_KEY);
                m_policy.ClearValues(RegistryKey, m_rootKey);
                base.SetNotConfigured();
            }

            public override void SetEnabled(params object[] values)
            {
                // Clearing first means a shorter new list leaves no stale Setting_N values and
                // only one of the two modes is ever stored.
                RegistryKey.DeleteValue(REG_ALL_APP_VPN_KEY);
                m_policy.ClearValues(RegistryKey, m_rootKey);

                base.SetEnabled();
                RegistryKey.SetValue(DELETE_ALL_VALUE_NAME, " ");

                // single string = all app vpn, multiple strings = per app vpns
                var itemValue = values[0] as string;
                // values[0] is read before the length test, so values needs at least one element.
                // Example: ("Corp") stores AllDeviceAppVpn=Corp and returns; ("", a, b) stores a
                // and b as items. ("Corp", a) also takes the item path because its length is 2,
                // and (" ") stores nothing.
                if (values.Length == 1 && !string.IsNullOrWhiteSpace(itemValue))
                {
                    RegistryKey.SetValue(REG_ALL_APP_VPN_KEY, itemValue);
                    return;
                }

                // Skip(1) drops the all-apps slot at index 0; OfType<string> drops nulls and
                // non-strings.
                m_policy.StoreValues(RegistryKey, m_rootKey, values.Skip(1).OfType<string>());
            }

            public override void SetDisabled()
            {
                // Removes the same values as the other two setters before the base disables the
                // policy.
                RegistryKey.DeleteValue(REG_ALL_APP_VPN_KEY, false);
                m_policy.ClearValues(RegistryKey, m_rootKey);
                base.SetDisabled();
            }

            public override object GetValue(int index = 0)
            {
                // Index 0 is the all-apps value and higher indexes map to loaded items, matching
                // the layout SetEnabled takes. For example, GetValue(1) returns m_values[0], and
                // an index past the list returns null.
                if (index == 0)
                {
                    return RegistryKey.GetValue(REG_ALL_APP_VPN_KEY, "");
                }

                index--;
                if (index >= m_values.Length)
                {
                    return null;
                }

                return m_values[index];
            }

            public override bool Validate()
            {
                // Both the base context check and the policy's own Validate have to pass.
                return base.Validate() && m_policy.Validate();
            }
        }

        public override IList GetPropertyPages()
        {
            // Creating both dialogs here sets m_dialog and m_browser, so contexts later built
            // through the GetContext delegate given to the page feed them connection names.
            var tab = new PluginPerVpnPanel(GetItemDialog(), GetBrowseDialog());
            return new List<API.PropertyPage>
                {
                    new PluginPolicyPage(Title, SmallIcon, GetContext, tab, this),
                    new PluginExplainPage(ExplainText)
                };
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // Each call replaces the stored dialog, so only the latest item dialog gets connection
            // names.
            m_dialog = new PerAppVpnDialog(true, false);
            return m_dialog;
        }

        protected PluginListItemDialog GetBrowseDialog()
        {
            m_browser = new PerAppVpnDialog(false, false);
            return m_browser;
        }

        protected override PolicyContext GetContext(RegistryKey regkey)
        {
            // The context works on the sub key, while regkey is kept as the root from which
            // LoadValues opens the VPN list.
            RegistryKey plyKey = GetRegistryKey(regkey, SubKeyName);
            return new PerDeviceAppVpnContext(this, regkey, plyKey);
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // Example: 3 uses the plural format; 1 and also 0 use the singular one.
            int count = ((PerDeviceAppVpnContext)context).Count;
            if (count > 1)
                return string.Format(Resources.POLICY_VALUE_LIST_ITEMS, count);
            else
                return string.Format(Resources.POLICY_VALUE_LIST_ITEM, count);
        }

        protected override IEnumerable<string> LoadValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // Connection definitions come from the root key, not from the policy's sub key.
            var knoxKey = rootKey.OpenSubKey(@"QuavilorKnoxSettings\VPN");
            // Example: VPN1 with IsDefaultRouteEnabled=1 goes to allVpnList, and VPN2 without that
            // flag goes to vpnList; each contributes its UserDefinedName field with an empty
            // default. Names not starting with VPN (case ignored) and non-string data are skipped.
            // If the VPN key is missing, both sources are empty, so the lambdas never touch the
            // null knoxKey.
            var vpnList = (knoxKey != null ? knoxKey.GetValueNames() : Enumerable.Empty<string>()).
                Select(n => Tuple.Create(n, knoxKey.GetValue(n) as string)).
                Where(v => v.Item1 != null && v.Item2 != null).
                Where(v => v.Item1.StartsWith("VPN",StringComparison.OrdinalIgnoreCase) && !PluginListItemDialog.GetKeyValue(v.Item2, "IsDefaultRouteEnabled", "").Equals("1")).
                Select(v => PluginListItemDialog.GetKeyValue(v.Item2, "UserDefinedName", ""));

            // Same query with the flag test inverted; both are deferred LINQ queries, evaluated
            // when enumerated rather than here.
            var allVpnList = (knoxKey != null ? knoxKey.GetValueNames() : Enumerable.Empty<string>()).
                Select(n => Tuple.Create(n, knoxKey.GetValue(n) as string)).
                Where(v => v.Item1 != null && v.Item2 != null).
                Where(v => v.Item1.StartsWith("VPN", StringComparison.OrdinalIgnoreCase) && PluginListItemDialog.GetKeyValue(v.Item2, "IsDefaultRouteEnabled", "").Equals("1")).
                Select(v => PluginListItemDialog.GetKeyValue(v.Item2, "UserDefinedName", ""));
            
            if (m_dialog != null)
            { 
                m_dialog.SetConnectionNames(vpnList);
                m_dialog.AllAppVpns = allVpnList;
            }

            if (m_browser != null)
            {
                m_browser.SetConnectionNames(vpnList);
                m_browser.AllAppVpns = allVpnList;
            }
            // Only Setting_ names are read, ordered by GetIndex; non-string data is dropped.
            return regKey.GetValueNames().Where(n => n.StartsWith("Setting_")).OrderBy(GetIndex).Select(
                n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(API.RegistryKey regKey, API.RegistryKey rootKey, IEnumerable<string> values)
        {
            var index = 1;
            // The package field of each string becomes part of the value name; entries without one
            // are dropped. Example: items with packages a, none and b become Setting_1_a and
            // Setting_2_b, because dropped entries take no index.
            var packageValues = values.Select(v => new { Name = PluginListItemDialog.GetKeyValue(v, "package", ""), Value = v }).Where(v=> !string.IsNullOrEmpty(v.Name)).Select(v=> Tuple.Create(v.Name, v.Value));
            foreach (var item in packageValues)
            {
                var name = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + item.Item1;
                regKey.SetValue(name, item.Item2);
            }
        }

        protected override void ClearValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // Matches Setting_ names, case ignored, so AllDeviceAppVpn is untouched here; the
            // context deletes that value itself.
            var prefix = ITEM_VALUE_NAME_PREFIX + "_";
            foreach (var name in regKey.GetValueNames().Where(
                    n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(name, false);
            }
        }
    }
}
