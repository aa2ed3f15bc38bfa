/*
 * Defines a computer list policy of Bluetooth profiles, where each item pairs a profile value with
 * an enable flag ("1" or "0"). Items are split by that flag into the BluetoothProfileDisabled and
 * BluetoothProfileEnabled lists described in LISTS, and PolicyHelper loads, stores and clears them
 * against rootKey. New items come from a RadioComboboxDialog that shows ten profile names and
 * takes the matching value string, using the same Profile and Enable keys as the lists. Sorting
 * uses only the Enable key.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    [PolicyPlugin(PolicyClass.Computer)]
    class ProfileState : ListPolicyBase
    {
        private const string KEY_DISABLE = "BluetoothProfileDisabled";
        private const string KEY_ENABLE = "BluetoothProfileEnabled";
        /// <summary>
        /// Enable text comes first and disable text second; this order is handed to the dialog.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { Resources.POLICY_BLUETOOTH_ENABLE, Resources.POLICY_BLUETOOTH_DISABLE };

        /// <summary>
        /// There is one internal key, so each values array in LISTS has exactly one entry: that
        /// list's flag.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_ENABLE };
        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_ENABLE };
        /// <summary>
        /// Order matters here, because ValueName returns the first entry's value name, which is the
        /// disabled list. The disabled list is tagged Enable "0" and the enabled list "1".
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_PROFILE, INTERNAL_DATA_KEYS, new[]{ DATA_VALUE_ALLOW_FALSE }),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_PROFILE, INTERNAL_DATA_KEYS, new[]{ DATA_VALUE_ALLOW_TRUE })
        };

        /// <summary>
        /// Holds the display names for the profile combobox. BLUETOOTH_PROFILE_SELECTION below
        /// holds the stored value for each name in the same order, and both arrays have ten
        /// entries. Adding or removing a profile therefore means changing both arrays at the same
        /// position.
        /// </summary>
        private static readonly string[] BLUETOOTH_PROFILE_SELECTION_DISPLAY = {
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_A2DP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_AVRCP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_BPP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_DUN,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_FTP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_HFP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_HSP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_PBAP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_SAP,
            Properties.Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUES_SPP
        };

        private static readonly string[] BLUETOOTH_PROFILE_SELECTION = {
            "8","16","512","32","64","2","1","4","256","128"
        };

        /// <summary>
        /// Profile is the data key the lists hold as their value, and Enable is the tag that picks
        /// the list. Both keys are also given to the dialog.
        /// </summary>
        private const string DATA_KEY_PROFILE = "Profile";
        private const string DATA_KEY_ENABLE = "Enable";

        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        public override string Id
        {
            get { return "{660C462C-AC85-4285-97DD-4215251882AF}"; }
        }

        public override string[] Category
        {
            get
            {
                return new string[]{ Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                                     Resources.POLICY_CATEGORY_BLUETOOTH };
            }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_CHECK_EMTPY; }
        }

        public override string Title
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_PROPERTIES_TITLE; }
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
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string SubKeyName
        {
            get { return null; }
        }
        protected override string ValueLabel
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_VALUE_LABEL; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_EXPLAIN; }
        }
        protected override string ValueName
        {
            // Taken from LISTS[0] rather than from a constant, so reordering LISTS changes the
            // name this returns.
            get { return LISTS[0].ValueName; }
        }
        protected override Func<string, string, int> ItemSorter
        {
            get { return SortItems; }
        }

        /// <summary>
        /// Sorts through PolicyHelper using only the Enable key.
        /// </summary>
        private static int SortItems(string value1, string value2)
        {
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        /// <summary>
        /// Builds a new dialog on each call. EnableKey and ProfileKey match the keys in LISTS,
        /// Combobox receives the display names and BluetoothProfileSelection the stored values.
        /// Initialize runs after every property has been set.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            var dialog = new RadioComboboxDialog
            {
                Title = Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_TITLE,
                EnableKey = DATA_KEY_ENABLE,
                ProfileKey = DATA_KEY_PROFILE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                Label1 = Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_LABEL1,
                Label2 = Resources.POLICY_SAFE_BLUETOOTH_PROFILE_STATE_DIALOG_LABEL2,
                Combobox = BLUETOOTH_PROFILE_SELECTION_DISPLAY, //values to display
                BluetoothProfileSelection = BLUETOOTH_PROFILE_SELECTION, // actual values                
                Column1_Display = Resources.POLICY_BLUETOOTH_COLUMN_PROFILE,
                Column2_Display = Resources.POLICY_BLUETOOTH_COLUMN_ENABLE,
                ErrMsgDuplicate = Resources.POLICY_BLUETOOTH_VALIDATE_PERMISSION_STATE_DUPLICATE,
                setWidth = 330,
            };

            dialog.Initialize();

            return dialog;
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_PROFILE_STATE; }
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // regKey is unused and no value name is passed, unlike AppInstallable, which passes
            // ValueName. Load, store and clear all work from rootKey.
            return PolicyHelper.LoadValues(rootKey, LISTS, null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            PolicyHelper.StoreValues(rootKey, LISTS, values, null);
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
    }
}
