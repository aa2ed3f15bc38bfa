using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Installation helpers shared by the zone join and leave tools: the Windows updates privilege
    /// elevation needs, and the restart that completes a join or leave.
    /// </summary>
    public static class Install
    {
        /// <summary>
        /// A Windows update (hotfix) a feature needs on one Windows version.
        /// </summary>
        public class PatchRequirements
        {
            public PatchRequirements(string hotFixId, Version osVersion, bool failureOnMissing, string errorMessage)
            {
                HotFixId = hotFixId;
                OsVersion = osVersion;
                FailureOnMissing = failureOnMissing;
                ErrorMessage = errorMessage;
            }

            public string HotFixId { get; private set; }

            /// <summary>
            /// Major and minor Windows version the update is for
            /// </summary>
            public Version OsVersion { get; private set; }

            public bool FailureOnMissing { get; private set; }

            public string ErrorMessage { get; private set; }
        }

        /// <summary>
        /// Updates privilege elevation needs: SHA-2 code signing support on Windows 7 / 2008 R2, for
        /// the signature checks of elevated programs.
        /// </summary>
        public static readonly PatchRequirements[] PrivilegeElevationPatches =
        {
            new PatchRequirements("KB3033929", new Version(6, 1), false,
                "Update KB3033929 (SHA-2 code signing support) is not installed; signatures of programs run with a role may not be verified.")
        };

        /// <summary>
        /// Checks that the updates for this Windows version are installed; each missing one is handed
        /// to the handler. False when a missing update is marked FailureOnMissing.
        /// </summary>
        public static bool ValidatePatches(IEnumerable<PatchRequirements> patches, Action<PatchRequirements> patchNotFound)
        {
            Version os = Environment.OSVersion.Version;
            bool valid = true;
            foreach (PatchRequirements patch in patches)
            {
                if (os.Major != patch.OsVersion.Major || os.Minor != patch.OsVersion.Minor)
                    continue;
                if (IsHotFixInstalled(patch.HotFixId))
                    continue;
                Log.Warning("Required update {0} is not installed", patch.HotFixId);
                if (patchNotFound != null)
                    patchNotFound(patch);
                if (patch.FailureOnMissing)
                    valid = false;
            }
            return valid;
        }

        private static bool IsHotFixInstalled(string hotFixId)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                SafeFormat.Format("SELECT HotFixID FROM Win32_QuickFixEngineering WHERE HotFixID = '{0}'", hotFixId)))
            using (ManagementObjectCollection found = searcher.Get())
            {
                return found.Count > 0;
            }
        }

        /// <summary>
        /// Restarts the computer now.
        /// </summary>
        public static void Restart()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), "/r /t 0");
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;
            Log.Information("Starting {0} {1}", startInfo.FileName, startInfo.Arguments);
            Process.Start(startInfo).Dispose();
        }
    }
}
