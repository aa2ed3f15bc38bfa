using System;
using System.Runtime.InteropServices;

namespace InstallerBootstrapperUI
{
    /// <summary>
    /// Helper to get the running OS name
    /// </summary>
    public class OSHelper
    {
        /// <summary>
        /// This flag is passed to IsOS. As the note says, workstation editions make the check
        /// return false.
        /// </summary>
        private const int OS_ANYSERVER = 29; // Workstation is going to return false

        /// <summary>
        /// Will get the current running version of windows
        /// </summary>
        public static readonly Version CURRENT_WINDOWS_VERSION = new Version(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);

        /// <summary>
        /// Will get the current running build of windows
        /// </summary>
        public static readonly int CURRENT_WINDOWS_BUILD_VERSION = Environment.OSVersion.Version.Build;

        /// <summary>
        /// Version of windows server 2016
        /// </summary>
        public static readonly Version WINDOWS2016_VERSION = new Version(10, 0);

        /// <summary>
        /// Build number of windows server 2016
        /// </summary>
        public static readonly int WINDOWS2016_BUILD_VERSION = 14393;

        /// <summary>
        /// Version of windows server 2012 r2
        /// </summary>
        public static readonly Version WINDOWS2012R2_VERSION = new Version(6, 3);

        /// <summary>
        /// Build number of windows server 2012 R2
        /// </summary>
        public static readonly int WINDOWS2012R2_BUILD_VERSION = 9600;

        /// <summary>
        /// Version of windows server 2008 R2 SP1
        /// </summary>
        public static readonly Version WINDOWS2008R2SP1_VERSION = new Version(6, 1);

        /// <summary>
        /// Build number of windows server 2008 R2 SP1
        /// </summary>
        public static readonly int WINDOWS2008R2SP1_BUILD_VERSION = 7601;

        /// <summary>
        /// The default P/Invoke marshalling maps the native BOOL result to bool, so any non-zero
        /// value reads as true.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "IsOS")]
        private static extern bool IsOS(int os);

        /// <summary>
        /// Will check if the shlwapp.dll Windows Version is Server OS
        /// </summary>
        /// <returns>True of False</returns>
        public static bool IsWindowsServer()
        {
            // This returns true for any server edition, whatever its release. To tell server
            // releases apart, compare the version and build fields above, which are read once when
            // the type first loads.
            return IsOS(OS_ANYSERVER);
        }
    }
}
