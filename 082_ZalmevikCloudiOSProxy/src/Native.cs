using System;

namespace Zalmevik.Cloud.iOS.Proxy
{
    /// <summary>
    /// Win32 values the device code reads from AD.
    /// </summary>
    internal static class Native
    {
        /// <summary>
        /// userAccountControl bits (ADS_USER_FLAG_ENUM, iads.h).
        /// </summary>
        [Flags]
        public enum ADS_USER_FLAG
        {
            ADS_UF_ACCOUNTDISABLE = 0x0002,
            ADS_UF_WORKSTATION_TRUST_ACCOUNT = 0x1000
        }
    }
}
