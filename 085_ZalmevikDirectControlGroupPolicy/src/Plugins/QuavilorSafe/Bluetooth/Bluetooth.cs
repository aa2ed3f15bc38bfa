/*
 * Declares three computer-level Bluetooth policies that all read and write under the inherited
 * KEY_NAME_SAFE_BLUETOOTH key. One is a single on/off value. The other two are list policies, one
 * for device addresses and one for profile UUIDs. Each list policy splits its entries across two
 * lists, a deny list and an allow list, described by a pair of ListDef records. PolicyHelper uses
 * those records to load, store, clear and sort the entries. An item dialog edits one entry
 * together with its State flag. The UUID policy also offers a fixed choice of profiles and writes
 * its own template, with separate allow and deny parts.
 */
using System;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Bluetooth
{
    #region Bluetooth
    /// <summary>
    /// On/off policy stored as the value "AllowOutgoingCalls". Every member only hands text, key
    /// names or null icons to BooleanPolicyBase, which does the actual reading and writing.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowOutgoingCalls : BooleanPolicyBase
    {
        #region Registry
        public override string Id
        {
            get { return "{B5533CE7-857A-4E11-8C00-ADAC6461F714}"; }
        }

        public override string[] Category
        {
            // The category path is two levels deep, with the SAFE node first and Bluetooth second.
            // Each get builds a new array, so changing the returned array alters nothing held by
            // the class.
            get { return new string[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_BLUETOOTH }; }
        }

        public override string Title
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // All three policies in this file share this key. The value name here, and the list
            // names in the two list policies, keep their data apart inside it.
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }
        protected override string ValueName
        {
            get { return "AllowOutgoingCalls"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_ALLOW_OUTGOING_CALLS_EXPLAIN; }
        }

        public override string HelpPage
        {
            // The name is fully qualified because, inside this class, a bare HelpPage would
            // resolve to this string property rather than to the Util type. A bare name would
            // therefore fail to compile even with the using directive above.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_OUTGOING_CALLS; }
        }
        #endregion
    }

    /// <summary>
    /// List policy whose entries are device addresses, each carrying a State flag for allow or
    /// deny. Entries are spread over the two lists named by KEY_DISABLE and KEY_ENABLE.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class BluetoothDeviceRestriction : ListPolicyBase
    {
        #region Registry
        private const string KEY_DISABLE = "BluetoothDevicesToBlackList";
        private const string KEY_ENABLE = "BluetoothDevicesToWhiteList";
        /// <summary>
        /// DATA_KEY_STATE is declared a few lines further down, but it is a const and resolved at
        /// compile time. That is why these static fields can use it regardless of declaration
        /// order.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_STATE };
        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_STATE };
        private const string DATA_KEY_DEVICE = "Device";
        private const string DATA_KEY_STATE = "State";
        /// <summary>
        /// These are the State values that tie an entry to a list. "0" goes with KEY_DISABLE and
        /// "1" with KEY_ENABLE, as passed to ListDef.Create below.
        /// </summary>
        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// Each ListDef pairs one list name with the Device item key, the State internal key and
        /// that list's State value. The order matters, because ValueName reads LISTS[0], the
        /// KEY_DISABLE list.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_DEVICE, INTERNAL_DATA_KEYS, new[] { DATA_VALUE_ALLOW_FALSE }),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_DEVICE, INTERNAL_DATA_KEYS, new[] { DATA_VALUE_ALLOW_TRUE })
        };

        /// <summary>
        /// Labels for the dialog's State choice, with allow first and deny second.
        /// </summary>
        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { UI.Properties.Resources.POLICY_BLUETOOTH_ALLOW, UI.Properties.Resources.POLICY_BLUETOOTH_DENY };

        public override string Id
        {
            get { return "{0C8592D4-13E7-4FCE-A8B9-29D3A8296251}"; }
        }

        public override string[] Category
        {
            get { return new string[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_BLUETOOTH }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_CHECK_EMTPY; }
        }

        public override string Title
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_PROPERTIES_TITLE; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_EXPLAIN; }
        }

        protected override Func<string, string, int> ItemSorter
        {
            get
            {
                // The method group converts to the Func the base class expects, so list items are
                // ordered by SortItems.
                return SortItems;
            }
        }

        private static int SortItems(string value1, string value2)
        {
            // Compares two item strings using only the State data key, which is the single entry
            // in SORT_DATA_KEYS.
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }

        protected override string SubKeyName
        {
            // No subkey is named. Both lists are reached through LISTS and rootKey instead.
            get { return null; }
        }

        protected override string ValueName
        {
            // This comes from the first ListDef, so reordering LISTS would change it.
            get { return LISTS[0].ValueName; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // RadioStringDialog edits one entry: a free-text device under DeviceKey and an
            // allow/deny choice under AllowKey. Its duplicate and empty messages are supplied
            // here.
            var dialog = new RadioStringDialog
            {
                Title = Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_DEVICE_RESTRICTION_VALUE_TITLE,
                DeviceKey = DATA_KEY_DEVICE,
                AllowKey = DATA_KEY_STATE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                Label1 = Resources.POLICY_SAFE_BLUETOOTH_DEVICE_DIALOG_LABEL1,
                Label2 = Resources.POLICY_SAFE_BLUETOOTH_DEVICE_DIALOG_LABEL2,
                ErrMsgDuplicate = Resources.POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_DUPLICATE,
                ErrMsgEmpty = Resources.POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_EMPTY,
                setWidth = 293,
                ValidateValue = (string value) =>
                {
                    // Each typed value must pass as a MAC address or a wildcard. Otherwise the
                    // invalid-device message is passed to Validator along with it.
                    return Validator.IsValidMacAddressOrWildCard(value, Resources.POLICY_SAFE_BLUETOOTH_VALIDATE_DEVICE_INVALID);
                }
            };
            // Initialize is called after the object initializer has set every property, so it
            // already sees the keys, labels, width and validator.
            dialog.Initialize();
            return dialog;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Reads both lists through LISTS from rootKey. regKey is not passed on.
            return PolicyHelper.LoadValues(rootKey, LISTS, null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Writes the edited entries back across both list definitions under rootKey.
            PolicyHelper.StoreValues(rootKey, LISTS, values, null);
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Clears both lists described by LISTS.
            PolicyHelper.ClearValues(rootKey, LISTS);
        }
        #endregion
    }

    /// <summary>
    /// Same layout as BluetoothDeviceRestriction, but entries are profile UUIDs stored under the
    /// UUID item key. It uses a combobox dialog and writes its own policy template.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class BluetoothUUIDRestriction : ListPolicyBase
    {
        #region Registry
        private const string KEY_DISABLE = "BluetoothUUIDsToBlackList";
        private const string KEY_ENABLE = "BluetoothUUIDsToWhiteList";
        /// <summary>
        /// The State const is used before its declaration. This compiles because consts are
        /// resolved at compile time.
        /// </summary>
        private static readonly IList<string> INTERNAL_DATA_KEYS = new[] { DATA_KEY_STATE };
        private static readonly IList<string> SORT_DATA_KEYS = new[] { DATA_KEY_STATE };
        private const string DATA_KEY_UUID = "UUID";
        private const string DATA_KEY_STATE = "State";
        private const string DATA_VALUE_ALLOW_TRUE = "1";
        private const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// LISTS[0] is the KEY_DISABLE list, and ValueName below depends on that position.
        /// </summary>
        private static readonly IList<PolicyHelper.ListDef> LISTS = new[]
        {
            PolicyHelper.ListDef.Create(KEY_DISABLE, DATA_KEY_UUID, INTERNAL_DATA_KEYS, new[] { DATA_VALUE_ALLOW_FALSE }),
            PolicyHelper.ListDef.Create(KEY_ENABLE, DATA_KEY_UUID, INTERNAL_DATA_KEYS, new[] { DATA_VALUE_ALLOW_TRUE })
        };

        private static readonly IList<string> DISPLAY_ALLOW_DENY = new[] { UI.Properties.Resources.POLICY_BLUETOOTH_ALLOW, UI.Properties.Resources.POLICY_BLUETOOTH_DENY };

        public override string Id
        {
            get { return "{86A62BF6-FC03-42E8-A184-16E5BE69DC8A}"; }
        }

        public override string[] Category
        {
            get { return new string[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_BLUETOOTH }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_CHECK_EMTPY; }
        }

        public override string Title
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_PROPERTIES_TITLE; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_EXPLAIN; }
        }

        protected override Func<string, string, int> ItemSorter
        {
            get
            {
                return SortItems;
            }
        }

        private static int SortItems(string value1, string value2)
        {
            return PolicyHelper.SortItems(value1, value2, SORT_DATA_KEYS);
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_BLUETOOTH; }
        }

        protected override string SubKeyName
        {
            get { return null; }
        }

        protected override string ValueName
        {
            get { return LISTS[0].ValueName; }
        }

        /// <summary>
        /// Display labels for the combobox. The array holds 21 entries, the same count as
        /// BLUETOOTH_UUID_SELECTION.
        /// </summary>
        private static readonly string[] BLUETOOTH_UUID_SELECTION_DISPLAY = { 
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_RECIEVE_SOURCE,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_RECIEVE,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_A2DP_SOURCE,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_AVRCP_SEND,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_AVRCP_RECEIVE,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_BNEP,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_BPP,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_DUN,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_FTP,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HFP_AUDIO,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HFP_AUDIO_CONTROLLER,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HID,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HSP_AUDIO,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_HSP_AUDIO_CONTROLLER,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_NAP,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_OPP,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PANU,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PBAP_SOURCE,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_PBAP_SOURCE_RECEIVER,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_SAP,
            Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUES_SPP
        }; 

        /// <summary>
        /// Holds the 21 UUID strings that go to the dialog as BluetoothProfileSelection, alongside
        /// the labels passed as Combobox.
        /// </summary>
        private static readonly string[] BLUETOOTH_UUID_SELECTION = { 
            "0000110D-0000-1000-8000-00805F9B34FB",
            "0000110B-0000-1000-8000-00805F9B34FB",
            "0000110A-0000-1000-8000-00805F9B34FB",
            "0000110E-0000-1000-8000-00805F9B34FB",
            "0000110C-0000-1000-8000-00805F9B34FB",
            "0000000f-0000-1000-8000-00805F9B34FB",
            "00001122-0000-1000-8000-00805f9b34fb",
            "00001103-0000-1000-8000-00805f9b34fb",
            "00001106-0000-1000-8000-00805f9b34fb",
            "0000111F-0000-1000-8000-00805F9B34FB",
            "0000111E-0000-1000-8000-00805F9B34FB",
            "00001124-0000-1000-8000-00805f9b34fb",
            "00001112-0000-1000-8000-00805F9B34FB",
            "00001108-0000-1000-8000-00805F9B34FB",
            "00001116-0000-1000-8000-00805F9B34FB",
            "00001105-0000-1000-8000-00805f9b34fb",
            "00001115-0000-1000-8000-00805F9B34FB",
            "0000112f-0000-1000-8000-00805F9B34FB",
            "00001130-0000-1000-8000-00805f9b34fb",
            "0000112D-0000-1000-8000-00805F9B34FB",
            "00001101-0000-1000-8000-00805f9b34fb"
        }; 

        protected override PluginListItemDialog GetItemDialog()
        {
            // Unlike the device dialog, no ValidateValue or ErrMsgEmpty is set. The profile
            // choices come from the two arrays above, and the two column captions label the UUID
            // and enable columns.
            var dialog = new RadioComboboxDialog
            {
                Title = Resources.POLICY_SAFE_BLUETOOTH_BLUETOOTH_UUID_RESTRICTION_VALUE_TITLE,
                ProfileKey = DATA_KEY_UUID,
                EnableKey = DATA_KEY_STATE,
                AllowDisplayValues = DISPLAY_ALLOW_DENY,
                Label1 = Resources.POLICY_SAFE_BLUETOOTH_UUID_DIALOG_LABEL1,
                Label2 = Resources.POLICY_SAFE_BLUETOOTH_UUID_DIALOG_LABEL2,
                Combobox = BLUETOOTH_UUID_SELECTION_DISPLAY,
                BluetoothProfileSelection = BLUETOOTH_UUID_SELECTION,
                Column1_Display = Resources.POLICY_BLUETOOTH_COLUMN_UUID,
                Column2_Display = Resources.POLICY_BLUETOOTH_COLUMN_ENABLE,
                ErrMsgDuplicate = Resources.POLICY_SAFE_BLUETOOTH_VALIDATE_UUID_DUPLICATE,
                setWidth = 386
            };
            // Initialize runs only after all the properties above have been assigned.
            dialog.Initialize();
            return dialog;
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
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

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // Builds the template entry as one policy whose value name is KEY_DISABLE. It adds an
            // allow boolean and an allow list under KeyName\BluetoothUUIDsToWhiteList, then a deny
            // boolean and a deny list under KeyName\BluetoothUUIDsToBlackList. Each list part
            // takes its list name plus "_" as its prefix.
            writer.AddPolicy(Category, Title, KeyName, ExplainText, KEY_DISABLE)
            .AddBooleanPart(UI.Properties.Resources.POLICY_BLUETOOTH_ALLOW, KEY_ENABLE, $@"{KeyName}\{KEY_ENABLE}")
            .AddListPart(UI.Properties.Resources.POLICY_BLUETOOTHUUID_ALLOW, $@"{KEY_ENABLE}_", $@"{KeyName}\{KEY_ENABLE}")
            .AddBooleanPart(UI.Properties.Resources.POLICY_BLUETOOTH_DENY, KEY_DISABLE, $@"{KeyName}\{KEY_DISABLE}")
            .AddListPart(UI.Properties.Resources.POLICY_BLUETOOTHUUID_DENY, $@"{KEY_DISABLE}_", $@"{KeyName}\{KEY_DISABLE}");
        }
        #endregion
    }
    #endregion
}
