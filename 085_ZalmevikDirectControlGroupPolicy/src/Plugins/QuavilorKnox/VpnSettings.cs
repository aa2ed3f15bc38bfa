/*
 * Manages the list of Knox VPN profiles stored under QuavilorKnoxSettings\VPN and, on save,
 * rewrites the per-app VPN mappings under the perAppVpn and perDeviceAppVpn keys that refer to
 * edited profiles. Each dialog from GetItemDialog reports renames and type changes through two
 * events, collected in m_modifiedRecord and m_switchDeviceVpns. Validate then runs GetUpdatedVpns
 * for both mapping keys, asks before removing mappings of queued profiles, writes the changes and
 * clears both collections.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System.Windows.Forms;
using System.Linq;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

using Zalmevik.DirectControl.Util;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using HelpPageEnum = Zalmevik.DirectControl.Util.HelpPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox
{
    [PolicyPlugin(PolicyClass.Device)]
    class VpnSettings : ListPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "VPN";
        private const string VALUE_NAME_ENABLED = "VPN";
        private const string VALUE_NAME = "UserDefinedName";
        public const string REG_SUB_KEY = @"QuavilorKnoxSettings\VPN";
        /// <summary>
        /// Maps a profile's first-seen name to its latest name; chained renames keep the first name
        /// as key, so Corp renamed to Corp2 then Corp3 ends as Corp to Corp3.
        /// </summary>
        private readonly Dictionary<string, string> m_modifiedRecord = new Dictionary<string, string>();
        /// <summary>
        /// Names whose per-app mappings are to be removed; every add is guarded by Contains, so it
        /// holds no duplicates.
        /// </summary>
        private readonly List<string> m_switchDeviceVpns = new List<string>();

        public override string Id => "{24B9DD52-6C57-47B1-9E25-06ACD89BD045}";

        public override string[] Category =>
            new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX };

        protected override string EmptyErrorMsg => Resources.POLICY_KNOX_VPN_CHECK_EMPTY;

        public override string Title => Resx.GetString(() => Resources.POLICY_KNOX_VPN_TITLE);

        public override string PropertiesTitle => Resources.POLICY_VPN_PROPERTIES_TITLE;

        public override string SmallIcon => VPNSettings_16x16;

        public override string LargeIcon => VPNSettings_32x32;

        public override string KeyName => @"Software\Policies\Zalmevik";

        protected override string SubKeyName => REG_SUB_KEY;

        protected override string ValueLabel =>Resources.POLICY_VPN_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Resources.POLICY_VPN_EXPLAIN_KNOX);

        protected override string ValueName => ITEM_VALUE_NAME_PREFIX;

        /// <summary>
        /// Classifies each item by the VPNType entry of its encoded tag: missing or ipsec counts as
        /// a device VPN, ssl as a container VPN, anything else as neither. A list holding both
        /// kinds passes only if the user answers Yes to the warning; any other list passes.
        /// </summary>
        protected override bool ValidateListData(ListView list)
        {
            bool isContainerVpn = false;
            bool isDeviceVpn = false;
            foreach (object tag in list.Items.OfType<ListViewItem>().Select(i => i.Tag))
            {
                string valueString = tag as string;
                if (valueString != null)
                {
                    // Takes the first VPNType entry; string Equals is case-sensitive here, so
                    // values such as SSL or IPSec count as neither kind.
                    string vpnType = VpnKnoxProfileDialog.DecodeValues(valueString).Where(v => v.Key.Equals("VPNType")).Select(v => v.Value)
                        .FirstOrDefault();
                    if (vpnType == null)
                    {
                        isDeviceVpn = true;
                    }
                    else if (vpnType.Equals("ipsec"))
                    {
                        isDeviceVpn = true;
                    }
                    else if(vpnType.Equals("ssl"))
                    {
                        isContainerVpn = true;
                    }
                }

                if (isContainerVpn && isDeviceVpn)
                {
                    break;
                }
            }
            if (isContainerVpn && isDeviceVpn)
            {
                DialogResult res = MessageBox.ShowQuestion(Resources.POLICY_QUAVILOR_KNOX_VPN_WARNING);
                if (res != DialogResult.Yes)
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Tracking restarts with every dialog created, and the two handlers are attached here and
        /// nowhere else in this class.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            m_switchDeviceVpns.Clear();
            m_modifiedRecord.Clear();
            VpnKnoxProfileDialog dlg = new VpnKnoxProfileDialog();
            dlg.ItemNameChanged += ItemNameChanged;
            dlg.VpnTypeChanged += VpnTypeChanged;
            return dlg;
        }

        /// <summary>
        /// Keeps the rename record and removal queue in step when the dialog reports a change from
        /// SelectItemName to CurrentItemName; ignored for other senders or a blank selected name.
        /// </summary>
        private void ItemNameChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(!(sender is VpnKnoxProfileDialog dlg))
                return;
            string selectItemName = dlg.SelectItemName;
            string currentItemName = dlg.CurrentItemName;
            if (string.IsNullOrWhiteSpace(selectItemName))
                return;
            // Finds an entry whose new name is the selected name, meaning the item was already
            // renamed; with no match the default pair has a null Key.
            var pair = m_modifiedRecord.Where(v => v.Value.Equals(selectItemName)).FirstOrDefault();
            // A cleared name drops any rename record for the original name and queues that
            // original name for mapping removal.
            if (string.IsNullOrWhiteSpace(currentItemName))
            {
                var origin = pair.Key != null ? pair.Key : selectItemName;
                if (m_modifiedRecord.ContainsKey(origin))
                {
                    m_modifiedRecord.Remove(origin);
                }
                if (!m_switchDeviceVpns.Contains(origin))
                {
                    m_switchDeviceVpns.Add(origin);
                }
            }
            else
            {
                // Extends an existing rename chain or records a first rename; an existing record
                // for the selected name is left as is.
                if(pair.Key != null)
                {
                    m_modifiedRecord[pair.Key] = currentItemName;
                }
                else if (!m_modifiedRecord.ContainsKey(selectItemName))
                {
                    m_modifiedRecord[selectItemName] = currentItemName;
                }
                // A queued name follows the rename, matching the name GetUpdatedVpns compares
                // after mapping through m_modifiedRecord.
                if (m_switchDeviceVpns.Contains(selectItemName))
                {
                    m_switchDeviceVpns.Remove(selectItemName);
                    if (!m_switchDeviceVpns.Contains(currentItemName))
                    {
                        m_switchDeviceVpns.Add(currentItemName);
                    }
                }
            }
        }

        /// <summary>
        /// Dequeues the current name when the item becomes per-app VPN and queues it otherwise, so
        /// switching back and forth leaves at most one entry.
        /// </summary>
        private void VpnTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is VpnKnoxProfileDialog dlg))
                return;
            string currentItemName = dlg.CurrentItemName;
            if (dlg.IsItemPerAppVpn)
            {
                if (m_switchDeviceVpns.Contains(currentItemName))
                {
                    m_switchDeviceVpns.Remove(currentItemName);
                }
            }
            else
            {
                if (!m_switchDeviceVpns.Contains(currentItemName))
                {
                    m_switchDeviceVpns.Add(currentItemName);
                }
            }
        }

        public override string HelpPage => HelpPageEnum.GP_VPN_SETTINGS;

        /// <summary>
        /// Reads values whose name starts with VPN in any case, sorted by GetIndex of the name,
        /// keeping only string data for which GetKeyValue gives a non-null UserDefinedName result.
        /// </summary>
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return
                regKey.GetValueNames()
                    .Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(n => GetIndex(n))
                    .Select(n => regKey.GetValue(n) as string)
                    .Where(v => v != null)
                    .Where(v => PluginListItemDialog.GetKeyValue(v, VALUE_NAME, "") != null);
        }

        /// <summary>
        /// Works out, for one mapping key and without writing, which values to delete (Item1) and
        /// which to rewrite with new data (Item2); both are empty when the key is missing.
        /// </summary>
        private Tuple<List<string>, Dictionary<string, string>> GetUpdatedVpns(RegistryKey rootKey, bool isContainerVpn)
        {
            string keyBasePath, sessionBasePath, keyPrefix;
            List<string> switchKeysToDelete = new List<string>();
            Dictionary<string, string> switchKeysToInsert = new Dictionary<string, string>();
            if (isContainerVpn)
            {
                keyBasePath = @"QuavilorKnoxSettings\perAppVpn";
                sessionBasePath = @"AllAppVpn";
                keyPrefix = @"Setting";
            }
            else
            {
                keyBasePath = @"QuavilorKnoxSettings\perDeviceAppVpn";
                sessionBasePath = @"AllDeviceAppVpn";
                keyPrefix = @"Setting";
            }

            var vpnKey = rootKey.OpenSubKey(keyBasePath, true);
            if (vpnKey == null)
            {
                return Tuple.Create(switchKeysToDelete, switchKeysToInsert);
            }
            var sessionVpn = vpnKey.GetValue(sessionBasePath) as string;
            // When the session value names a VPN, only it is considered. Example: AllAppVpn is
            // Corp and Corp was renamed Corp2; it is rewritten to Corp2, or deleted if Corp2 is
            // queued.
            if (!string.IsNullOrEmpty(sessionVpn))
            {
                bool isModified = m_modifiedRecord.ContainsKey(sessionVpn);
                string targetVpn = isModified ? m_modifiedRecord[sessionVpn] : sessionVpn;
                if (m_switchDeviceVpns.Contains(targetVpn))
                {
                    switchKeysToDelete.Add(sessionBasePath);
                }
                else
                {
                    if (isModified)
                    {
                        switchKeysToInsert[sessionBasePath]= targetVpn;
                    }
                }
            }
            else
            {
                var allVpns = vpnKey.GetValueNames().Where(n => n.StartsWith(keyPrefix + "_"))
                    .Select(n => new KeyValuePair<string, string>(n,vpnKey.GetValue(n) as string))
                    .Where(v => v.Value != null);
                List<KeyValuePair<string, string>> modifiedKeys = new List<KeyValuePair<string, string>>();
                bool hasChangedToInsert = false;
                bool hasChangedToDelete = false;
                foreach (KeyValuePair<string, string> items in allVpns)
                {
                    // Rebuilds each value's decoded pairs into modifiedKeys: pairs other than vpn
                    // are copied, a renamed vpn entry gets its new name, and a vpn entry whose
                    // target is queued marks the value for deletion and stops reading it.
                    foreach (KeyValuePair<string, string> item in VpnKnoxProfileDialog.DecodeValues(items.Value).ToList())
                    {
                        if (item.Key.Equals("vpn"))
                        {
                            var name = item.Value;
                            bool isModified = m_modifiedRecord.ContainsKey(name);
                            var targetName = isModified ? m_modifiedRecord[name] : name;
                            if (m_switchDeviceVpns.Contains(targetName))
                            {
                                hasChangedToDelete = true;
                                break;
                            }
                            else if (isModified)
                            {
                                hasChangedToInsert = true;
                                modifiedKeys.Add(new KeyValuePair<string, string>("vpn", m_modifiedRecord[item.Value]));
                            }
                        }
                        else
                        {
                            modifiedKeys.Add(item);
                        }
                    }

                    // Flags reset per value. Example: Setting_1 whose vpn entry is Corp, with Corp
                    // renamed Corp2, is re-encoded with vpn set to Corp2.
                    if (hasChangedToDelete)
                    {
                        switchKeysToDelete.Add(items.Key);
                        hasChangedToDelete = false;
                    }
                    if (hasChangedToInsert)
                    {
                        switchKeysToInsert[items.Key]= VpnKnoxProfileDialog.EncodeValues(modifiedKeys);
                        hasChangedToInsert = false;
                    }
                    modifiedKeys.Clear();
                }
            }
            return Tuple.Create<List<string>, Dictionary<string, string>>(switchKeysToDelete, switchKeysToInsert);
        }

        /// <summary>
        /// Applies pending mapping changes to both keys before the list is accepted; returns false
        /// and writes nothing if the user declines removal.
        /// </summary>
        protected override bool Validate(RegistryKey regKey, RegistryKey rootKey)
        {
            var containerVpnData = GetUpdatedVpns(rootKey, true);
            var deviceVpnData = GetUpdatedVpns(rootKey, false);

            // Either may be null when its key is missing, but GetUpdatedVpns then returned empty
            // collections for it, so no call below reaches a null key.
            RegistryKey containerVpnKey = rootKey.OpenSubKey(@"QuavilorKnoxSettings\perAppVpn", true);
            RegistryKey deviceVpnKey = rootKey.OpenSubKey(@"QuavilorKnoxSettings\perDeviceAppVpn", true);

            List<string> deleteContainerKeys = containerVpnData.Item1;
            List<string> deleteDeviceKeys = deviceVpnData.Item1;

            Dictionary<string, string> insertContainerKeys = containerVpnData.Item2;
            Dictionary<string, string> insertDeviceKeys = deviceVpnData.Item2;

            // Deletions arise only from names in m_switchDeviceVpns, so index 0 exists whenever
            // this prompt runs; only the first queued name appears in the message.
            if (deleteContainerKeys.Count > 0 || deleteDeviceKeys.Count > 0)
            {
                DialogResult res =
                    MessageBox.ShowQuestion(string.Format(Resources.POLICY_KNOX_PER_APP_DIALOG_WARNING_SWITCH_TYPE,
                         m_switchDeviceVpns[0]));
                if (res != DialogResult.Yes)
                {
                    return false;
                }
                foreach (var key in deleteContainerKeys)
                {
                    containerVpnKey.DeleteValue(key, false);
                }
                foreach (var key in deleteDeviceKeys)
                {
                    deviceVpnKey.DeleteValue(key, false);
                }
            }
            foreach (var key in insertContainerKeys)
            {
                containerVpnKey.SetValue(key.Key, key.Value);
            }
            foreach (var key in insertDeviceKeys)
            {
                deviceVpnKey.SetValue(key.Key, key.Value);
            }

            // Clearing ends tracking for the saved edits, so a later Validate does not apply them
            // again.
            m_modifiedRecord.Clear();
            m_switchDeviceVpns.Clear();
            return true;
        }

        /// <summary>
        /// Writes each item as VPN_{index}_{name} from its UserDefinedName; items with a null or
        /// empty name are skipped without using an index, so Corp, unnamed, Lab become VPN_1_Corp
        /// and VPN_2_Lab.
        /// </summary>
        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            var list = from v in values.Select(
                        v => new { Name = PluginListItemDialog.GetKeyValue(v, VALUE_NAME, ""), Value = v })
                    where !string.IsNullOrEmpty(v.Name)
                    select Tuple.Create(v.Name, v.Value);
            int index = 1;
            foreach (var i in list)
            {
                string keyName = $"{ITEM_VALUE_NAME_PREFIX}_{index++}_{i.Item1}";
                regKey.SetValue(keyName, i.Item2);
            }
        }

        /// <summary>
        /// Deletes each value whose name starts with VPN_ in any case, the form StoreValues writes;
        /// other values under the key stay.
        /// </summary>
        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            foreach (string name in regKey.GetValueNames())
            {
                if (name.StartsWith("VPN_", StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(name, false);
                }
            }
        }
    }
}
