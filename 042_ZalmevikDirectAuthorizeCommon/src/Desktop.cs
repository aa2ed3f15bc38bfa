using System;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Role (privileged) desktops of this Windows
    /// </summary>
    public static partial class Desktop
    {
        /// <summary>
        /// Privileged desktops need Windows Vista / Server 2008 or later (not Windows 2000/XP/2003)
        /// </summary>
        public static bool IsPrivilegeDesktopSupported()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }
    }
}
