/*
 * Shows the properties of one iOS device as rows of a grouped list view whose items are built in
 * InitializeComponent with "loading..." as their text. LoadDataFromResult fills each row from a
 * GetDeviceActionResult through SetPropertyValue and SetPropertyName, or writes UNKNOWN into every
 * row when no result is given. GetPropertyIndexList names the property keys in the same order as
 * the list view items. GetPropertyValue turns the stored text of flag-like and coded properties
 * into localized display strings. The private iOSDeviceProperty enum supplies the keys all these
 * methods share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    /// Control to display iOS device properties.
    /// </summary>
    public class iOSDevicePropertyPanel : DevicePropertyPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="iOSDevicePropertyPanel"/> class.
        /// </summary>
        public iOSDevicePropertyPanel()
        {
            // The designer code adds five groups and 34 items to m_listView, and each item shows
            // "loading..." as its value.
            InitializeComponent();
            // EnableVisualStyles applies to the whole application, and here it runs only after
            // InitializeComponent has created the panel's controls.
            Application.EnableVisualStyles();
        }

        #region implementation of base methods

        /// <summary>
        /// Get list of all property indexes. Usually the index is an Enum.
        /// </summary>
        /// <returns>List of property indexes.</returns>
        protected override List<Enum> GetPropertyIndexList()
        {
            // Lists each of the 34 enum members once. The order follows the order in which items
            // are added to m_listView in InitializeComponent, not the numeric enum order; Carrier,
            // for example, has enum value 23 but is seventh here.
            var list = new List<Enum>
            {
                // general information
                iOSDeviceProperty.DeviceType,
                iOSDeviceProperty.OSVersion,
                iOSDeviceProperty.PhoneNumber,
                iOSDeviceProperty.Serial,
                iOSDeviceProperty.IMIE,
                iOSDeviceProperty.Token,
                iOSDeviceProperty.Carrier,
                // state
                iOSDeviceProperty.DeviceState,
                iOSDeviceProperty.LastSeen,
                iOSDeviceProperty.UserName,
                iOSDeviceProperty.CustomerId,
                // device info
                iOSDeviceProperty.CompanyOwned,
                iOSDeviceProperty.Product,
                iOSDeviceProperty.BatteryLevel,
                iOSDeviceProperty.FirmwareVersion,
                iOSDeviceProperty.EthernetMACs,
                iOSDeviceProperty.BluetoothMACs,
                iOSDeviceProperty.IsRoaming,
                    // iOS settings
                iOSDeviceProperty.IsSupervised,
                iOSDeviceProperty.IsLocatorService,
                iOSDeviceProperty.IsDoNotDisturb,
                iOSDeviceProperty.IsiTunesAccount,
                iOSDeviceProperty.IsDataRoaming,
                iOSDeviceProperty.IsHotspot,
                // carrier & network
                iOSDeviceProperty.CarrierSettingsVersion,
                iOSDeviceProperty.CellularTechnology,
                iOSDeviceProperty.MEID,
                iOSDeviceProperty.ICCID,
                iOSDeviceProperty.CurrentCarrierNetwork,
                iOSDeviceProperty.SubscriberCarrierNetwork,
                iOSDeviceProperty.SubscriberMCC,
                iOSDeviceProperty.SubscriberMNC,
                iOSDeviceProperty.CurrentMCC,
                iOSDeviceProperty.CurrentMNC,
            };
            // A new list is built on every call, so each caller gets its own instance.
            return list;
        }

        /// <summary>
        /// Get property value.
        /// </summary>
        /// <param name="key">index of property.</param>
        /// <param name="storedData">raw data.</param>
        /// <returns>property value</returns>
        protected override string GetPropertyValue(Enum key, string storedData)
        {
            // The key is unboxed to iOSDeviceProperty, so an Enum of any other type throws
            // InvalidCastException. The flag strings matched below are "True" and "False", as
            // bool.ToString produces them. Any other text, including null, reaches the default
            // label of the inner switch and shows UNKNOWN.
            switch ((iOSDeviceProperty)key)
            {
                // LoadDataFromResult stores only whether a token is present, never the token
                // itself, so this row tells whether a push token exists.
                case iOSDeviceProperty.Token:
                    switch (storedData)
                    {
                        case "True":
                            return Resources.PUSH_NOTIFICATION_EXISTS;
                        case "False":
                            return Resources.PUSH_NOTIFICATION_NOT_EXISTS;
                        default:
                            return Resources.UNKNOWN;
                    }
                // CompanyOwned is shown as one of its own two labels rather than yes or no;
                // LoadDataFromResult writes this row with SetPropertyName.
                case iOSDeviceProperty.CompanyOwned:
                    switch (storedData)
                    {
                        case "True":
                            return Resources.COMPANY_OWNED_TRUE;
                        case "False":
                            return Resources.COMPANY_OWNED_FALSE;
                        default:
                            return Resources.UNKNOWN;
                    }
                // The codes come from result.CellularTechnology, and LoadDataFromResult passes
                // null for values of zero or below. So 1 shows GSM, 2 shows CDMA, and 0, 3 or null
                // show UNKNOWN.
                case iOSDeviceProperty.CellularTechnology:
                    switch (storedData)
                    {
                        case "1":
                            return Resources.GSM;
                        case "2":
                            {
                                return Resources.CDMA;
                            }

                        // Zero has no label of its own; it shares the default branch and so
                        // displays UNKNOWN, like any unlisted code.
                        case "0":

                        default:
                            return Resources.UNKNOWN;
                    }
                // These two flags read as yes or no, while the flags in the next case read the
                // same stored strings as enabled or disabled.
                case iOSDeviceProperty.IsSupervised:
                case iOSDeviceProperty.IsRoaming:
                    switch (storedData)
                    {
                        case "True":
                            return Resources.YES;
                        case "False":
                            return Resources.NO;
                        default:
                            return Resources.UNKNOWN;
                    }
                case iOSDeviceProperty.IsLocatorService:
                case iOSDeviceProperty.IsDoNotDisturb:
                case iOSDeviceProperty.IsDataRoaming:
                case iOSDeviceProperty.IsHotspot:
                    //nullable booleans true is enabled
                    switch (storedData)
                    {
                        case "True":
                            return Resources.ENABLED;
                        case "False":
                            return Resources.DISABLED;
                        default:
                            return Resources.UNKNOWN;
                    }
                // iTunes account activity uses its own activated and unactivated pair for the same
                // "True" and "False" strings.
                case iOSDeviceProperty.IsiTunesAccount:
                    switch (storedData)
                    {
                        case "True":
                            return Resources.ACTIVATED;
                        case "False":
                            return Resources.UNACTIVATED;
                        default:
                            return Resources.UNKNOWN;
                    }

                // Every key not handled above, such as Serial or LastSeen, gets null here, so this
                // method defines no display conversion for it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Load data from GetDeviceActionResult.
        /// </summary>
        /// <param name="result">Getdevice result.</param>
        protected override void LoadDataFromResult(GetDeviceActionResult result)
        {
            // A null result writes UNKNOWN into all 34 properties with validForCopy false.
            // Otherwise each property is taken from its matching result field, and identity and
            // state values such as device type, OS version, last seen, owner and customer id are
            // marked as not valid for copy.
            if (result != null)
            {
                //general information tab
                SetPropertyValue(iOSDeviceProperty.DeviceType, 
                    CombineValues(Resources.PROP_DEVICE_TYPE, result.ModelName, result.Model, false), validForCopy:false);
                SetPropertyValue(iOSDeviceProperty.OSVersion, result.OsVersion, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.PhoneNumber, result.PhoneNumber);
                SetPropertyValue(iOSDeviceProperty.Serial, result.Serial);
                SetPropertyValue(iOSDeviceProperty.IMIE, result.Imei);
                // Only a bool for whether the token string is non-empty is passed, so an empty
                // token and a null token both give false.
                SetPropertyValue(iOSDeviceProperty.Token, !string.IsNullOrEmpty(result.Token), validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.Carrier, result.Carrier);

                //state tab
                SetPropertyValue(iOSDeviceProperty.DeviceState, DevicePropertyHelper.ParseDeviceDisplayState(result.DisplayState), validForCopy: false);
                // LastSeen is converted to local time and formatted with the current culture's
                // default date format, so the text depends on the machine's time zone and culture.
                SetPropertyValue(iOSDeviceProperty.LastSeen, result.LastSeen.ToLocalTime().ToString(), validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.UserName, result.Owner, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CustomerId, result.CustomerId, validForCopy: false);

                //device information tab
                SetPropertyName(iOSDeviceProperty.CompanyOwned, result.CompanyOwned, validForCopy: false);
                // CompanyOwned above goes through SetPropertyName because its list item was
                // created with a single "loading..." text and no second column. Cellular
                // technology values of zero or below become null instead of being passed on; for
                // example, 0 becomes null and 2 stays 2.
                int? cellularTech = null;
                if (result.CellularTechnology > 0)
                    cellularTech = result.CellularTechnology;
                SetPropertyValue(iOSDeviceProperty.CellularTechnology, cellularTech);
                SetPropertyValue(iOSDeviceProperty.MEID, result.MEID);
                SetPropertyValue(iOSDeviceProperty.FirmwareVersion, result.ModemFirmwareVersion);
                // IsSupervised, IsRoaming and the settings flags below are passed as they are.
                // GetPropertyValue expects their stored text to be "True" or "False" and shows
                // anything else as unknown.
                SetPropertyValue(iOSDeviceProperty.IsSupervised, result.IsSupervised);
                SetPropertyValue(iOSDeviceProperty.Product, result.ProductName, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.ICCID, result.ICCID);
                SetPropertyValue(iOSDeviceProperty.EthernetMACs, result.EthernetMACs);
                SetPropertyValue(iOSDeviceProperty.IsRoaming, result.IsRoaming);
                // The battery text is always formatted from BatteryLevel. The lambda adds a
                // condition that holds only for levels strictly between 0 and 100: 55 gives true,
                // while 0, 100 or a negative value gives false.
                SetPropertyValue(iOSDeviceProperty.BatteryLevel,
                    string.Format(Resources.BATTERY_LERVEL_FORMAT, result.BatteryLevel), () => result.BatteryLevel <100 && result.BatteryLevel > 0, validForCopy: false);

                //iOS settings tab
                SetPropertyValue(iOSDeviceProperty.IsLocatorService, result.IsDeviceLocatorServiceEnabled);
                SetPropertyValue(iOSDeviceProperty.IsDoNotDisturb, result.IsDoNotDisturbInEffect);
                SetPropertyValue(iOSDeviceProperty.IsiTunesAccount, result.iTunesStoreAccountIsActive);
                SetPropertyValue(iOSDeviceProperty.IsDataRoaming, result.DataRoamingEnabled);
                SetPropertyValue(iOSDeviceProperty.IsHotspot, result.PersonalHotspotEnabled);

                //carrier & network tab
                SetPropertyValue(iOSDeviceProperty.CarrierSettingsVersion, result.CarrierSettingsVersion);
                SetPropertyValue(iOSDeviceProperty.CurrentCarrierNetwork, result.CurrentCarrierNetwork);
                SetPropertyValue(iOSDeviceProperty.SubscriberCarrierNetwork, result.SubscriberCarrierNetwork);
                SetPropertyValue(iOSDeviceProperty.SubscriberMCC, result.SubscriberMCC);
                SetPropertyValue(iOSDeviceProperty.SubscriberMNC, result.SubscriberMNC);
                SetPropertyValue(iOSDeviceProperty.CurrentMCC, result.CurrentMCC);
                SetPropertyValue(iOSDeviceProperty.CurrentMNC, result.CurrentMNC);
                // BluetoothMACs is filled from result.BluetoothMAC and is set after the network
                // values, although its list item belongs to the Device Information group.
                SetPropertyValue(iOSDeviceProperty.BluetoothMACs,result.BluetoothMAC);
            }
            else
            {
                //general information tab
                SetPropertyValue(iOSDeviceProperty.DeviceType, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.OSVersion, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.PhoneNumber, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.Serial, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IMIE, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.Token, Resources.UNKNOWN, validForCopy: false);

                //state tab
                SetPropertyValue(iOSDeviceProperty.DeviceState, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.LastSeen, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.UserName, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CustomerId, Resources.UNKNOWN, validForCopy: false);

                //device information tab
                SetPropertyName(iOSDeviceProperty.CompanyOwned, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.Product, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.BatteryLevel, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.FirmwareVersion, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.EthernetMACs, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.BluetoothMACs, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IsSupervised, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IsRoaming, Resources.UNKNOWN, validForCopy: false);

                //iOS settings tab
                SetPropertyValue(iOSDeviceProperty.IsLocatorService, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IsDoNotDisturb, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IsiTunesAccount, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IsDataRoaming, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.IsHotspot, Resources.UNKNOWN, validForCopy: false);

                //carrier & network tab
                SetPropertyValue(iOSDeviceProperty.Carrier, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CarrierSettingsVersion, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CellularTechnology, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.MEID, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.ICCID, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CurrentCarrierNetwork, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.SubscriberCarrierNetwork, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.SubscriberMCC, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.SubscriberMNC, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CurrentMCC, Resources.UNKNOWN, validForCopy: false);
                SetPropertyValue(iOSDeviceProperty.CurrentMNC, Resources.UNKNOWN, validForCopy: false);
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent does not assign components, so it stays null unless set
            // elsewhere; the null check covers that case.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base Dispose runs whether disposing is true or false, so the base class handles
            // its own cleanup on both paths.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ListViewGroup generalGroup = new System.Windows.Forms.ListViewGroup("General Information", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup stateGroup = new System.Windows.Forms.ListViewGroup("State", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup deviceInfoGroup = new System.Windows.Forms.ListViewGroup("Device Information", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup settingsGroup = new System.Windows.Forms.ListViewGroup("iOS Settings", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup networkGroup = new System.Windows.Forms.ListViewGroup("Carrier & Network", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewItem deviceTypeItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Device Type",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem osVersionItem = new System.Windows.Forms.ListViewItem(new string[] {
            "OS Version",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem phoneNumberItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Phone Number",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem serialItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Serial Number",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem imeiItem = new System.Windows.Forms.ListViewItem(new string[] {
            "IMEI Number",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem tokenItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Push Notification Token",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem carrierItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Carrier",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem deviceStateItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Device State",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem lastSeenItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Last Seen Date",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem userNameItem = new System.Windows.Forms.ListViewItem(new string[] {
            "User Name",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem customerIdItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Customer ID",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem companyOwnedItem = new System.Windows.Forms.ListViewItem("loading...");
            System.Windows.Forms.ListViewItem productItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Product Name",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem batteryLevelItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Battery Level Remaining",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem firmwareVersionItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Modem Firmware Version",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem ethernetMacsItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Ethernet MACs",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem bluetoothMacsItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Bluetooth MACs",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem roamingItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Roaming",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem supervisedItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Supervised",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem locatorServiceItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Device Locator Service",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem doNotDisturbItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Do Not Disturb",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem iTunesAccountItem = new System.Windows.Forms.ListViewItem(new string[] {
            "iTunes Store Account",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem dataRoamingItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Data Roaming",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem hotspotItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Personal Hotspot",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem carrierSettingsVersionItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Carrier Settings Version",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem cellularTechnologyItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Cellular Technology",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem meidItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Mobile Equipment Identifier",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem iccidItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Integrate Circuit Card Identity",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem currentCarrierNetworkItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Current Carrier Network",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem subscriberCarrierNetworkItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Subscriber Carrier Network",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem subscriberMccItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Subscriber Mobile Country Code",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem subscriberMncItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Subscriber Mobile Network Code",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem currentMccItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Current Mobile Country Code",
            "loading..."}, -1);
            System.Windows.Forms.ListViewItem currentMncItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Current Mobile Network Code",
            "loading..."}, -1);
            this.SuspendLayout();
            // 
            // m_listView
            // 
            generalGroup.Header = "General Information";
            generalGroup.Name = "m_generalGroup";
            stateGroup.Header = "State";
            stateGroup.Name = "m_stateGroup";
            deviceInfoGroup.Header = "Device Information";
            deviceInfoGroup.Name = "m_deviceInfoGroup";
            settingsGroup.Header = "iOS Settings";
            settingsGroup.Name = "m_settingsGroup";
            networkGroup.Header = "Carrier & Network";
            networkGroup.Name = "m_networkGroup";
            this.m_listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            generalGroup,
            stateGroup,
            deviceInfoGroup,
            settingsGroup,
            networkGroup});
            deviceTypeItem.Group = generalGroup;
            osVersionItem.Group = generalGroup;
            phoneNumberItem.Group = generalGroup;
            serialItem.Group = generalGroup;
            imeiItem.Group = generalGroup;
            tokenItem.Group = generalGroup;
            carrierItem.Group = generalGroup;
            deviceStateItem.Group = stateGroup;
            lastSeenItem.Group = stateGroup;
            userNameItem.Group = stateGroup;
            customerIdItem.Group = stateGroup;
            companyOwnedItem.Group = stateGroup;
            productItem.Group = deviceInfoGroup;
            batteryLevelItem.Group = deviceInfoGroup;
            firmwareVersionItem.Group = deviceInfoGroup;
            ethernetMacsItem.Group = deviceInfoGroup;
            bluetoothMacsItem.Group = deviceInfoGroup;
            roamingItem.Group = deviceInfoGroup;
            supervisedItem.Group = settingsGroup;
            locatorServiceItem.Group = settingsGroup;
            doNotDisturbItem.Group = settingsGroup;
            iTunesAccountItem.Group = settingsGroup;
            dataRoamingItem.Group = settingsGroup;
            hotspotItem.Group = settingsGroup;
            carrierSettingsVersionItem.Group = networkGroup;
            cellularTechnologyItem.Group = networkGroup;
            meidItem.Group = networkGroup;
            iccidItem.Group = networkGroup;
            currentCarrierNetworkItem.Group = networkGroup;
            subscriberCarrierNetworkItem.Group = networkGroup;
            subscriberMccItem.Group = networkGroup;
            subscriberMncItem.Group = networkGroup;
            currentMccItem.Group = networkGroup;
            currentMncItem.Group = networkGroup;
            this.m_listView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            deviceTypeItem,
            osVersionItem,
            phoneNumberItem,
            serialItem,
            imeiItem,
            tokenItem,
            carrierItem,
            deviceStateItem,
            lastSeenItem,
            userNameItem,
            customerIdItem,
            companyOwnedItem,
            productItem,
            batteryLevelItem,
            firmwareVersionItem,
            ethernetMacsItem,
            bluetoothMacsItem,
            roamingItem,
            supervisedItem,
            locatorServiceItem,
            doNotDisturbItem,
            iTunesAccountItem,
            dataRoamingItem,
            hotspotItem,
            carrierSettingsVersionItem,
            cellularTechnologyItem,
            meidItem,
            iccidItem,
            currentCarrierNetworkItem,
            subscriberCarrierNetworkItem,
            subscriberMccItem,
            subscriberMncItem,
            currentMccItem,
            currentMncItem});
            // 
            // iOSDevicePropertyPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "iOSDevicePropertyPanel";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Holds the keys shared by GetPropertyIndexList, GetPropertyValue and LoadDataFromResult.
        /// Because the enum is private, only this panel creates these keys, and GetPropertyValue
        /// casts any Enum key back to this type.
        /// </summary>
        private enum iOSDeviceProperty
        {
            /// <summary>
            /// Only DeviceType has an explicit value; the others count up from 0 to 33, so
            /// inserting a member shifts the numbers of every member after it.
            /// </summary>
            DeviceType = 0,
            OSVersion,
            PhoneNumber,
            Serial,
            IMIE,
            Token,
            DeviceState,
            LastSeen,
            UserName,
            CustomerId,
            CompanyOwned,
            Product,
            BatteryLevel,
            FirmwareVersion,
            EthernetMACs,
            BluetoothMACs,
            IsSupervised,
            IsRoaming,
            IsLocatorService,
            IsDoNotDisturb,
            IsiTunesAccount,
            IsDataRoaming,
            IsHotspot,
            Carrier,
            CarrierSettingsVersion,
            CellularTechnology,
            MEID,
            ICCID,
            CurrentCarrierNetwork,
            SubscriberCarrierNetwork,
            SubscriberMCC,
            SubscriberMNC,
            CurrentMCC,
            CurrentMNC
        }
    }
}
