using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    /// Control to display the properties of a device that is neither iOS nor OS X (Android).
    /// </summary>
    public class AndroidDevicePropertyPanel : DevicePropertyPanel
    {
        public AndroidDevicePropertyPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matches the rows added in InitializeComponent.
        /// </summary>
        protected override List<Enum> GetPropertyIndexList()
        {
            return new List<Enum>
            {
                AndroidDeviceProperty.DeviceType,
                AndroidDeviceProperty.OSVersion,
                AndroidDeviceProperty.PhoneNumber,
                AndroidDeviceProperty.Serial,
                AndroidDeviceProperty.IMIE,
                AndroidDeviceProperty.Carrier,
                AndroidDeviceProperty.DeviceState,
                AndroidDeviceProperty.LastSeen,
                AndroidDeviceProperty.UserName,
                AndroidDeviceProperty.CustomerId,
                AndroidDeviceProperty.CompanyOwned,
                AndroidDeviceProperty.SafeSdkVersion,
                AndroidDeviceProperty.KnoxSdkVersion,
            };
        }

        protected override string GetPropertyValue(Enum key, string storedData)
        {
            if ((AndroidDeviceProperty)key == AndroidDeviceProperty.CompanyOwned)
            {
                switch (storedData)
                {
                    case "True":
                        return Resources.COMPANY_OWNED_TRUE;
                    case "False":
                        return Resources.COMPANY_OWNED_FALSE;
                    default:
                        return Resources.UNKNOWN;
                }
            }
            return null;
        }

        protected override void LoadDataFromResult(GetDeviceActionResult result)
        {
            if (result != null)
            {
                SetPropertyValue(AndroidDeviceProperty.DeviceType, CombineValues(Resources.PROP_DEVICE_TYPE, result.ModelName, result.Model, false));
                SetPropertyValue(AndroidDeviceProperty.OSVersion, result.OsVersion);
                SetPropertyValue(AndroidDeviceProperty.PhoneNumber, result.PhoneNumber);
                SetPropertyValue(AndroidDeviceProperty.Serial, result.Serial);
                SetPropertyValue(AndroidDeviceProperty.IMIE, result.Imei);
                SetPropertyValue(AndroidDeviceProperty.Carrier, result.Carrier);
                SetPropertyValue(AndroidDeviceProperty.DeviceState, DevicePropertyHelper.ParseDeviceDisplayState(result.DisplayState));
                SetPropertyValue(AndroidDeviceProperty.LastSeen, result.LastSeen.ToLocalTime().ToString());
                SetPropertyValue(AndroidDeviceProperty.UserName, result.Owner);
                SetPropertyValue(AndroidDeviceProperty.CustomerId, result.CustomerId);
                SetPropertyValue(AndroidDeviceProperty.CompanyOwned, result.CompanyOwned);
                SetPropertyValue(AndroidDeviceProperty.SafeSdkVersion, result.SafeSdkVersion, isHideEmpty: true);
                SetPropertyValue(AndroidDeviceProperty.KnoxSdkVersion, result.KnoxSdkVersion, isHideEmpty: true);
            }
            else
            {
                foreach (var key in GetPropertyIndexList())
                {
                    SetPropertyValue(key, Resources.UNKNOWN);
                }
            }
        }

        private void InitializeComponent()
        {
            string[] names =
            {
                "Device Type", "OS Version", "Phone Number", "Serial Number", "IMEI Number", "Carrier",
                "Device State", "Last Seen Date", "User Name", "Customer ID", "Ownership",
                "SAFE SDK Version", "Knox SDK Version",
            };
            this.SuspendLayout();
            foreach (var name in names)
            {
                this.m_listView.Items.Add(new ListViewItem(new[] { name, "loading..." }));
            }
            this.Name = "AndroidDevicePropertyPanel";
            this.ResumeLayout(false);
        }

        private enum AndroidDeviceProperty
        {
            DeviceType,
            OSVersion,
            PhoneNumber,
            Serial,
            IMIE,
            Carrier,
            DeviceState,
            LastSeen,
            UserName,
            CustomerId,
            CompanyOwned,
            SafeSdkVersion,
            KnoxSdkVersion,
        }
    }
}
