using System.Collections.Generic;
using System.Security.Principal;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Names of the built-in local groups (S-1-5-32-*), which have no entry in the directory.
    /// </summary>
    public static class BuiltInGroup
    {
        private static readonly Dictionary<SecurityIdentifier, string> s_names = new Dictionary<SecurityIdentifier, string>
        {
            { new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), "Administrators" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), "Users" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null), "Guests" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null), "Power Users" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinAccountOperatorsSid, null), "Account Operators" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinSystemOperatorsSid, null), "Server Operators" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinPrintOperatorsSid, null), "Print Operators" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinBackupOperatorsSid, null), "Backup Operators" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinReplicatorSid, null), "Replicator" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinRemoteDesktopUsersSid, null), "Remote Desktop Users" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinNetworkConfigurationOperatorsSid, null), "Network Configuration Operators" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinPerformanceMonitoringUsersSid, null), "Performance Monitor Users" },
            { new SecurityIdentifier(WellKnownSidType.BuiltinPerformanceLoggingUsersSid, null), "Performance Log Users" },
        };

        public static bool TryGetValue(SecurityIdentifier sid, out string name)
        {
            name = null;
            return sid != null && s_names.TryGetValue(sid, out name);
        }
    }
}
