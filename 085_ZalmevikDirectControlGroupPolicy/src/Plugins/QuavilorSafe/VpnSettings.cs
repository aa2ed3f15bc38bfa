/*
 * Defines a computer policy that keeps VPN profile strings as numbered values in the
 * QuavilorSafeSettings\VPN subkey and also reads enabled PPTP profiles from the older
 * iOSSettings\VPN\PPTP key. LoadValues merges both sources and records in m_isOldPolicyEnabled
 * whether older data was present. CheckPolicyEnabled, Validate and ClearValues read that flag, so
 * they depend on a prior LoadValues. When older data was loaded, saving first asks the user to
 * confirm. Clearing then calls the parent-namespace VpnSettings.ConvertOldData on the root key
 * before it removes the VPN_ values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe
{
    /// <summary>
    /// Computer policy whose VPN profiles are stored as numbered values under the
    /// QuavilorSafeSettings\VPN subkey. Profiles from the older iOSSettings\VPN\PPTP location are
    /// also read.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class VpnSettings: ListPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "VPN";
        /// <summary>
        /// This is the same text as the item prefix, so the enabled value "VPN" also passes the
        /// name test in LoadValues. Whether it is kept then depends on ListItemValue.Get.
        /// </summary>
        private const string VALUE_NAME_ENABLED = "VPN";

        private const string VALUE_NAME = "UserDefinedName";
        private const string VALUE_DEVICE_TYPE = "DeviceType";
        private const string DEVICE_TYPE_IOS = "I";
        private const string DEVICE_TYPE_ANDROID = "A";

        public const string REG_SUB_KEY = @"QuavilorSafeSettings\VPN";

        /// <summary>
        /// Set by each LoadValues call. It stays false until the first load.
        /// </summary>
        private bool m_isOldPolicyEnabled;

        public override string Id { get { return "{425EF30C-2B93-4C0E-AEB4-6930A352CF8A}"; } }
        public override string[] Category { get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE }; } }
        protected override string EmptyErrorMsg { get { return Resources.POLICY_VPN_TITLE_CHECK_EMPTY; } }
        public override string Title { get { return Resources.POLICY_VPN_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_VPN_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return VPNSettings_16x16; } }
        public override string LargeIcon { get { return VPNSettings_32x32; } }
        public override string KeyName { get { return @"Software\Policies\Zalmevik"; } }
        protected override string SubKeyName { get { return REG_SUB_KEY; } }
        protected override string ValueLabel { get { return Resources.POLICY_VPN_VALUE_LABEL; } }
        protected override string ExplainText { get { return Resources.POLICY_VPN_EXPLAIN_SAFE; } }
        protected override string ValueName { get { return VALUE_NAME_ENABLED; } }
        protected override PluginListItemDialog GetItemDialog()
        {
            return new VpnSSProfileDialog();
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_VPN_SETTINGS; }
        }
        
        // IOS registry policy is placed at IOS policy. So old settings(5.2.2) need combine IOS policy to Android policy. 
        protected override bool? CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
        {
            // A null from the base means no enabled state was found in the new location. If older
            // PPTP data was loaded, the policy is reported as enabled instead.
            bool? ret = base.CheckPolicyEnabled(regKey, rootKey);
            if (!ret.HasValue && m_isOldPolicyEnabled)
            {
                ret = true;
            }
            return ret;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            //Old Policy vpn info is store in iOSSettings\VPN\PPTP
            var subKey = rootKey.OpenSubKey(@"iOSSettings\VPN\PPTP", true);
            // Older entries are read only when the PPTP key exists and CheckIsEnabled reports it
            // enabled under "PPTP". Otherwise the older sequence is empty.
            bool oldPolicyEnabled = subKey != null && CheckIsEnabled(subKey, "PPTP");
            IEnumerable<string> valueList = oldPolicyEnabled ? subKey.GetValueNames() : Enumerable.Empty<string>();
            // From the older key, keeps entries whose value names start with "Settings", ignoring
            // case, whose value and key are non-null, and whose device type passes
            // IsValidOldPolicyItem.
            var oldPolicyVpnData = valueList
                .Select(n => ListItemValue.Get(subKey, n, VALUE_NAME))
                .Where(v => v.Value != null && v.Key != null)
                .Where(v => v.ValueName.StartsWith("Settings", StringComparison.OrdinalIgnoreCase))
                .Where(v => IsValidOldPolicyItem(v.Value));

            var allVpnData = regKey.GetValueNames()
                .Select(n => ListItemValue.Get(regKey, n, VALUE_NAME))
                .Where(v => v.Value != null && v.Key != null)
                .Where(v => v.ValueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase));
            // The flag is set now, before the lazy queries above run.
            m_isOldPolicyEnabled = oldPolicyEnabled;
            // Union drops any older entry equal to one already taken from the new key. The merged
            // list is then ordered by the index in each value name, so items from both keys are
            // interleaved by number.
            IEnumerable<ListItemValue.Entry> values = allVpnData.Union(oldPolicyVpnData).OrderBy(v => GetIndex(v.ValueName));
            return values.Select(v => v.Value);
        }

        public static bool IsValidOldPolicyItem(string rawValue)
        {
            var type = PluginListItemDialog.GetKeyValue(rawValue, VALUE_DEVICE_TYPE);
            // Unlike the Exchange version, this also accepts a null device type. Items carrying
            // DEVICE_TYPE_IOS or any other type are left out.
            return type == null || String.Equals(type, String.Empty) || String.Equals(type, DEVICE_TYPE_ANDROID);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Items whose UserDefinedName is null or empty are skipped and use no number. Kept
            // items become VPN_1_<name>, VPN_2_<name> and so on.
            var s = values.Select(v => new
            {
                Name = PluginListItemDialog.GetKeyValue(v, VALUE_NAME, ""),
                Value = v
            }).Where(v => !String.IsNullOrEmpty(v.Name)).Select(v => Tuple.Create(v.Name, v.Value));

            int i = 1;
            foreach (var t in s)
            {
                var valueName = ITEM_VALUE_NAME_PREFIX + "_" + (i++) + "_" + t.Item1;
                regKey.SetValue(valueName, t.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Converts the older PPTP data through the parent-namespace VpnSettings before the
            // numbered values are deleted. This happens only when the last load found older data
            // enabled.
            if(m_isOldPolicyEnabled)
                Plugins.VpnSettings.ConvertOldData(rootKey);
            foreach (var n in regKey.GetValueNames())
            {
                // Matches "VPN_" only, so the "VPN" enabled value is not deleted.
                if (n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(n, false);
                }
            }
        }

        protected override bool Validate()
        {
            bool result = true;
            if (m_isOldPolicyEnabled)
            {
                // When older data was loaded, the user must confirm the upgrade warning. Any
                // answer other than Yes returns false.
                result = Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resources.WARNING_UPGRADE_VPN) == System.Windows.Forms.DialogResult.Yes;
            }
            return result;
        }
    }
}
