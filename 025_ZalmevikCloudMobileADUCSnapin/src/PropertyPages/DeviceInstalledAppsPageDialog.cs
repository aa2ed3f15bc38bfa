/*
 * Shows one installed app's storage and usage figures in a fixed dialog, filled by LoadData from a
 * DeviceInstalledApp. Each field is passed to checkInvalid, which treats -1 as no value and shows
 * Resources.FIELD_NOT_AVAILABLE; any other value goes through a formatter for byte sizes,
 * durations or epoch timestamps. The labels are created by InitializeComponent, so the constructor
 * must run before LoadData writes them.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using System;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    public partial class DeviceInstalledAppsPageDialog : BaseForm
    {
        public DeviceInstalledAppsPageDialog()
        {
            // Creates the labels LoadData writes to; they are null before this call.
            InitializeComponent();

        }

        /// <summary>
        /// Each label is set on its own, so a -1 in one field affects only that label.
        /// </summary>
        public void LoadData(DeviceInstalledApp item)
        {

            if (checkInvalid(item.AppCacheSize))
            {
                m_appCacheSize.Text = ConvertBytesToDisplayBytes(item.AppCacheSize);
            }
            else
            {
                m_appCacheSize.Text = Resources.FIELD_NOT_AVAILABLE;
            }

            if (checkInvalid(item.AppCodeSize))
            {
                m_appCodeSize.Text = ConvertBytesToDisplayBytes(item.AppCodeSize);
            }
            else
            {
                m_appCodeSize.Text = Resources.FIELD_NOT_AVAILABLE;
            }

            if (checkInvalid(item.AppDataSize))
            {
                m_appDataSize.Text = ConvertBytesToDisplayBytes(item.AppDataSize);
            }
            else
            {
                m_appDataSize.Text = Resources.FIELD_NOT_AVAILABLE;
            }

            if (checkInvalid(item.AppTotalSize))
            {
                m_appTotalSize.Text = ConvertBytesToDisplayBytes(item.AppTotalSize);
            }
            else
            {
                m_appTotalSize.Text = Resources.FIELD_NOT_AVAILABLE;
            }

            if (checkInvalid(item.LastAppUsage))
            {
                m_lastAppUsage.Text = ConvertTimeToDisplayDuration(item.LastAppUsage);
            }
            else
            {
                m_lastAppUsage.Text = Resources.FIELD_NOT_AVAILABLE;
            }

            if (checkInvalid(item.LastLaunchTime))
            {
                m_lastLaunchTime.Text = ConvertUnixDateToDisplayTime(item.LastLaunchTime);
            }
            else
            {
                m_lastLaunchTime.Text = Resources.FIELD_NOT_AVAILABLE;
            }

            if (checkInvalid(item.LastCountPerMonth))
            {
                // The count is shown as a plain number, with no unit formatting.
                m_lastCountPerMonth.Text = item.LastCountPerMonth.ToString();
            }
            else
            {
                m_lastCountPerMonth.Text = Resources.FIELD_NOT_AVAILABLE;
            }
        }

        /// <summary>
        /// Returns true for every value except -1, so true means the value can be shown; zero and
        /// other negative values also return true.
        /// </summary>
        private bool checkInvalid(long input)
        {
            if (input == -1)
            {
                return false;
            }
            return true;

        }

        // Convert Unix time in milliseconds to local datetime
        private string ConvertUnixDateToDisplayTime(long unixSeconds)
        {
            DateTime gmt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The input is added as milliseconds since the Unix epoch in UTC.
            DateTime dstTime = gmt.AddMilliseconds(unixSeconds);

            // ToLocalTime shifts the value to the machine's time zone, and ToString formats it
            // with the current culture.
            return dstTime.ToLocalTime().ToString();
        }

        // Convert milliseconds to hour:minute:second
        private string ConvertTimeToDisplayDuration(long milliseconds)
        {
            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, (int)milliseconds);

            // The "g" format leaves out a zero day count and trailing zero fractions, e.g.
            // 3,723,000 ms gives "1:02:03".
            return timeSpan.ToString("g");
        }

        // Convert bytes to a display data byte like xx.yy xxx
        private string ConvertBytesToDisplayBytes(long bytes)
        {
            string[] units = { Resources.UNIT_DATA_SIZE_BYTE, Resources.UNIT_DATA_SIZE_KILOBYTE,
                Resources.UNIT_DATA_SIZE_MEGABYTE, Resources.UNIT_DATA_SIZE_GIGABYTE, Resources.UNIT_DATA_SIZE_TERABYTE };

            string retString = "";
            int unitIndex = 0;
            double dispBytes = bytes;

            // An input of exactly 1024 takes the else branch and shows as 1024 with the byte unit.
            if (bytes > 1024)
            {
                unitIndex = 0;

                // Each pass divides the integer bytes by 1024 and keeps the fractional quotient
                // for display. For example, 1536 gives dispBytes 1.5, bytes 1 and unitIndex 1,
                // then stops because 1/1024 is 0, so the result is "1.5" with the kilobyte unit.
                while ((bytes / 1024) > 0 && unitIndex < units.Length)
                {
                    dispBytes = (bytes / 1024d);

                    bytes = (bytes / 1024);
                    unitIndex++;
                }

                // "0.##" keeps at most two decimals and drops trailing zeros.
                retString = String.Format("{0:0.##} {1}", dispBytes, units[unitIndex]);
            }
            else
            {
                retString = String.Format("{0:0.##} {1}", bytes, units[0]);
            }

            return retString;
        }

        /// <summary>
        /// Reads and writes the form's caption text.
        /// </summary>
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
