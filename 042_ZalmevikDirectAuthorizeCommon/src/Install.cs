using System.Diagnostics;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// What the agent's installer recorded under the agent key (the PRIVILEGEONLY install flag and
    /// which MFA credential provider is on), and the restart that a zone change asks for.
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
        /// Restarts the computer now.
        /// </summary>
        public static void Restart()
        {
            Log.Warning("Restarting the computer");
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
