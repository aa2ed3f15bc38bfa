namespace Zalmevik.Cloud.iOS.Interfaces
{
    /// <summary>
    /// Builds machine names that fit in MaxDeviceNameLength characters.
    /// </summary>
    public static class MobileProxyHelper
    {
        /// <summary>
        /// Get the max supported length for computer name.
        /// </summary>
        public const int MaxDeviceNameLength = 64;

        /// <summary>
        /// Max device name length leaving room at the end for sequence number
        /// </summary>
        public const int MaxDeviceNameLengthWithoutSequenceNumber = 60;

        /// <summary>
        /// Get the max length length from the longer version of device name.
        /// appended with serial number (optional) and "_owner_name"
        /// </summary>
        private const int ComputerNameTruncatingLength = 51;

        /// <summary>
        /// Construct machine name.
        /// </summary>
        /// <param name="deviceName">Device name</param>
        /// <param name="owner">Device owner</param>
        /// <param name="deviceId">Dvice ID</param>
        /// <param name="serial">Device serial number (optional)</param>
        /// <returns>Trimmed machine name with at most 64 characters exactly</returns>
        public static string ConstructMachineName(string deviceName, string owner, string deviceId, string serial = null)
        {
            string fullMachineName;
            // A null serial leaves out the "(SN: ...)" part, but an empty string still adds it.
            if (serial == null)
            {
                // Use only device name and owner
                fullMachineName = string.Format("{0}_{1}", deviceName, owner);
            }
            else
            {
                // Use device name, serial and owner
                fullMachineName = string.Format("{0} (SN: {1})_{2}", deviceName, serial, owner);
            }

            // 51 kept characters plus "_" and 8 hex digits make at most 60 characters, leaving
            // room under the 64-character limit.
            if (fullMachineName.Length > ComputerNameTruncatingLength)
            {
                // We need to have 13 more characters available for "_{8-digits}" formatted string
                fullMachineName = fullMachineName.Substring(0, ComputerNameTruncatingLength);
            }

            // string.GetHashCode is not guaranteed stable across runtimes or processes, so the
            // same deviceId may give a different suffix elsewhere. A null deviceId throws here.
            return string.Format("{0}_{1:X8}", fullMachineName, deviceId.GetHashCode());
        }

        /// <summary>
        /// Construct machine description.
        /// </summary>
        /// <param name="owner">Device owner</param>
        /// <param name="deviceName">Device name</param>
        /// <returns>Machine description</returns>
        public static string ConstructMachineDescription(string owner, string deviceName)
        {
            return string.Format("{0} - {1}", owner, deviceName);
        }
    }
}
