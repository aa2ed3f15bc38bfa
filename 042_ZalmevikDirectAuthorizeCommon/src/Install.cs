using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// What the agent's installer recorded under the agent key (the PRIVILEGEONLY install flag and
    /// which MFA credential provider is on), the Windows updates privilege elevation needs, and the
    /// restart that a zone change asks for.
    /// </summary>
    public static class Install
    {
        private const string PRIVILEGE_ONLY = "PrivilegeOnly";
        private const string DZ_WIN_CRED_PROV_ENABLED = "DzWinCredProvEnabled";
        private const string NEW_AGENT_CRED_PROV_ENABLED = "NewAgentCredProvEnabled";

        /// <summary>
        /// True when the last install used the PRIVILEGEONLY flag (privilege elevation only, no MFA
        /// at logon).
        /// </summary>
        public static bool IsPrivilegeOnly()
        {
            return RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, PRIVILEGE_ONLY, false, 0) != 0;
        }

        public static bool IsDzWinCredProvEnabled()
        {
            return RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, DZ_WIN_CRED_PROV_ENABLED, false, 0) != 0;
        }

        public static bool IsNewAgentCredProvEnabled()
        {
            return RegistryReader.GetMachineInt(RegistrySchema.Agent.AGENT_KEY, NEW_AGENT_CRED_PROV_ENABLED, false, 0) != 0;
        }

        public static void SetDzWinCredProvEnabled(bool enabled)
        {
            Log.Verbose("Set DirectAuthorize credential provider enabled: {0}", enabled);
            RegistryWriter.WriteMachineInt(RegistrySchema.Agent.AGENT_KEY, DZ_WIN_CRED_PROV_ENABLED, enabled ? 1 : 0);
        }

        /// <summary>
        /// The installer's records as text, one "name = value" line each (for a diagnostics file).
        /// </summary>
        public static string Export()
        {
            return SafeFormat.Format("{0} = {1}\r\n{2} = {3}\r\n{4} = {5}",
                PRIVILEGE_ONLY, IsPrivilegeOnly(),
                DZ_WIN_CRED_PROV_ENABLED, IsDzWinCredProvEnabled(),
                NEW_AGENT_CRED_PROV_ENABLED, IsNewAgentCredProvEnabled());
        }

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
            Log.Warning("Restarting the computer");
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
