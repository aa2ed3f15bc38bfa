/*
 * Manages a computer-class list of Wi-Fi profiles stored as string values under
 * Software\Policies\Zalmevik\iOSSettings\WIFI, each value named after its SSID. CheckPolicyEnabled
 * reads the older EnableWIFISettings flag and records in m_hasOldData whether it exists.
 * ClearValues and Validate read that record, so they reflect the state found by the latest
 * CheckPolicyEnabled call. LoadValues and StoreValues share the Settings prefix. ClearValues
 * removes both the old flag and every prefixed entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.Garratia.Windows;
using System.Windows.Forms;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class WifiSettings : ListPolicyBase
    {
        const string ITEM_VALUE_NAME_PREFIX = "Settings";

        const string VALUE_SSID = "SSID_STR"; //ssid

        const string OLD_VALUE_NAME = "EnableWIFISettings";

        const string VALUE_NAME = "EnableWIFISettingsV2";

        /// <summary>
        /// False until CheckPolicyEnabled runs; each call sets it again to whether
        /// EnableWIFISettings exists on the key.
        /// </summary>
        bool m_hasOldData; //Has old EnableWIFISettings

        public override string Id
        {
            get
            {
                return "{58A9A305-FF4F-471F-A1C2-DFE176F6E379}";
            }
        }

        protected override string EmptyErrorMsg
        {
            get
            {
                return Resources.POLICY_WIFI_CHECK_EMPTY;
            }
        }

        public override string Title
        {
            get
            {
                return Resources.POLICY_WIFI_TITLE;
            }
        }
        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_WIFI_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return WiFiSettings_16x16;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return WiFiSettings_32x32;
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
                return @"iOSSettings\WIFI";
            }
        }


        protected override string ValueLabel
        {
            get
            {
                return Resources.POLICY_WIFI_VALUE_LABEL;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Resources.POLICY_WIFI_EXPLAIN;
            }
        }

        protected override string ValueName
        {
            get
            {
                return VALUE_NAME;
            }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new WifiProfileDialog();
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_WIFI_SETTINGS;
            }
        }

        protected override bool? CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
        {
            bool result = false;

            // Any stored EnableWIFISettings marks old data, but only a boxed int 1 enables the
            // policy. A 0, a string "1" or another type gives null or a different number under the
            // as int? cast and leaves result false.
            var oldEnabled = regKey.GetValue(OLD_VALUE_NAME);
            if (oldEnabled != null)
            {
                result = (oldEnabled as int?) == 1;
                m_hasOldData = true;
            }
            else
            {
                m_hasOldData = false;
            }

            // An old flag of 1 returns true without asking the base. Otherwise the base check
            // decides, even when old data exists.
            return result ? true : base.CheckPolicyEnabled(regKey, rootKey);
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Matches names starting with Settings in any case and orders them by GetIndex. It
            // keeps string data only, and then only strings for which GetKeyValue returns a
            // non-null SSID_STR result.
            return regKey.GetValueNames()
                .Where(
                n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null)
                .Where(v => PluginListItemDialog.GetKeyValue(v, VALUE_SSID, "") != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Pairs each profile with its SSID_STR entry and drops profiles without one before
            // numbering.
            var items = values
                .Select(v => new { Name = PluginListItemDialog.GetKeyValue(v, VALUE_SSID, ""), Value = v })
                .Where(v => !string.IsNullOrEmpty(v.Name))
                .Select(v => Tuple.Create(v.Name, v.Value));

            int index = 1;
            foreach (var item in items)
            {
                // Example: SSIDs Home and Office become Settings_1_Home and Settings_2_Office; a
                // skipped profile takes no number.
                string valueName = ITEM_VALUE_NAME_PREFIX + "_" + (index++) + "_" + item.Item1;
                regKey.SetValue(valueName, item.Item2);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The old flag is removed only when the latest CheckPolicyEnabled found it, so after
            // this the key no longer carries EnableWIFISettings.
            if (m_hasOldData)
            {
                regKey.DeleteValue(OLD_VALUE_NAME, false);
            }

            foreach (var valueName in regKey.GetValueNames())
            {
                // EnableWIFISettingsV2 does not begin with Settings, so the current enable value
                // survives while every list entry is deleted.
                if (valueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    regKey.DeleteValue(valueName, false);
                }
            }
        }

        protected override bool Validate()
        {
            bool bValidated = true;
            // With old data present the user must answer Yes to the upgrade warning; otherwise
            // validation passes without a prompt.
            if (m_hasOldData)
            {
                var result = Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resources.WARNING_UPGRADE_EXCHANGE);
                bValidated = result == DialogResult.Yes;
            }
            return bValidated;
        }
    }
}
