using System;
using System.IO;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Extreme situation check for agent diagnostics
    /// </summary>
    public static class DiagnosticsExtremeSituationChecker
    {
        /// <summary>
        ///  The limit size of system drive
        /// </summary>
        const int FULL_DISK_LIMIT = 100 * 1024;

        /// <summary>
        /// do all check and throw exception
        /// </summary>
        public static void CheckAll(Exception ex)
        {
            // Only disk space is checked so far. The exception argument is not used.
            CheckSystemDiskSpace();
        }

        /// <summary>
        /// if system disk free space is less than FULL_DISK_LIMIT bytes, throw Exception
        /// </summary>
        private static void CheckSystemDiskSpace()
        {
            // Compares the root of the system directory with each drive's Name. Drives that are
            // not ready are skipped, and if no drive matches, no exception is thrown.
            string windrive = Path.GetPathRoot(Environment.SystemDirectory);
            var driveInfo = DriveInfo.GetDrives().FirstOrDefault(x => x.IsReady && x.Name == windrive);
            // The limit is 100 * 1024 = 102400 bytes of free space, about 100 KB, counted through
            // TotalFreeSpace.
            if (driveInfo != null && driveInfo.TotalFreeSpace < FULL_DISK_LIMIT)
            {
                throw new Exception("System Drive is nearly in full");
            }
        }
    }
}
