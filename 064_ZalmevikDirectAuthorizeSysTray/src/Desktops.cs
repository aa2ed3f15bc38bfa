/*
 * Wraps the agent client and per-user registry settings used by the tray's desktop actions.
 * Desktop names come from the agent, with a local fallback when the call fails. Role definitions
 * come from the agent, and failures are rewrapped as DirectAuthorizeException messages that
 * callers can display. Simplify mode depends on registry-configured local or network roles plus a
 * computer SCP setting, and the network roles are read lazily as numbered values.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using AgentClient = Zalmevik.DirectAuthorize.Agent.Client.Client;

namespace Zalmevik.DirectAuthorize.SysTray
{

    public static class Desktops
    {
        private const string Separator = ",";
        private const string ExplorerWithExt = "explorer.exe";

        private static readonly Dictionary<string, DesktopInfo> g_desktops = new Dictionary<string, DesktopInfo>();

        public static List<string> GetDesktopNames()
        {
            List<string> desktopNames = new List<string>();

            List<DesktopInfo> desktopInfos = new List<DesktopInfo>();
            try
            {
                // If this agent call throws, the catch below builds a fallback list instead.
                AgentClient.GetAllDesktops(out desktopInfos);
                foreach (var info in desktopInfos)
                {
                    Log.Verbose("Got desktop info from dzagent: {0}", info);
                    desktopNames.Add(info.DesktopName);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to retrieve the desktop list from dzagent: {0}", ex.Message);
                // The fallback is the default desktop plus the current desktop when its name
                // differs ignoring case: on a desktop named Work the list is the default then
                // Work, and on the default desktop it has one entry.
                desktopNames.Add(Desktop.DefaultDesktopName);

                // if current desktop is not default, and not in the list, add it to the list
                var currentDesktopName = Desktop.GetCurrentDesktopName();
                Log.Verbose("Current desktop: {0}", currentDesktopName);
                if (!currentDesktopName.Equals(Desktop.DefaultDesktopName, StringComparison.OrdinalIgnoreCase))
                {
                    desktopNames.Add(currentDesktopName);
                }
            }

            return desktopNames;
        }

        public static bool HasConfiguredSimplifyDesktop()
        {
            // Any() stops at the first yielded role, so the lazy network enumerator reads at most
            // one role after its policy probe; the SCP check is required whichever role source
            // matched.
            return (!string.IsNullOrEmpty(ConfiguredLocalRole()) || ConfiguredNetworkRoles().Any()) &&
                   AgentSettings.ComputerScp != null;
        }

        public static string ConfiguredLocalRole()
        {
            // allow configured default local role
            var localRole = string.Empty;
            // The role value is read only when this allow flag is true; otherwise the result stays
            // an empty string.
            var agentDefaultLocalRole = RegistryReader.GetUserBool(RegistrySchema.Desktop.DESKTOP_KEY,
                RegistrySchema.Desktop.ALLOW_DESTKOP_LOCAL_ROLE_DEFAULT,
                RegistrySchema.Desktop.ALLOW_DESTKOP_LOCAL_ROLE_DEFAULT_GP,
                RegistrySchema.Desktop.ALLOW_DESTKOP_LOCAL_ROLE_DEFAULT_DEFAULT);
            if (agentDefaultLocalRole)
            {
                localRole = RegistryReader.GetUserString(RegistrySchema.Desktop.DESKTOP_KEY,
                    RegistrySchema.Desktop.DESTKOP_LOCAL_ROLE_DEFAULT,
                    RegistrySchema.Desktop.DESTKOP_LOCAL_ROLE_DEFAUL_GP,
                    RegistrySchema.Desktop.DESTKOP_LOCAL_ROLE_DEFAULT_DEFAULT);
                // A value equal to the schema default counts as not configured and becomes an
                // empty string, which HasConfiguredSimplifyDesktop treats as absent.
                if (localRole.Equals(RegistrySchema.Desktop.DESTKOP_LOCAL_ROLE_DEFAULT_DEFAULT))
                {
                    localRole = string.Empty;
                }
            }

            return localRole;
        }

        /// <summary>
        /// An iterator: its registry reads happen while the result is enumerated, not at the call,
        /// and each new enumeration reads again; it yields nothing when the allow flag is false.
        /// </summary>
        public static IEnumerable<string> ConfiguredNetworkRoles()
        {
            // allow configured default network roles
            var allowNetworkRole = RegistryReader.GetUserBool(RegistrySchema.Desktop.DESKTOP_KEY,
                RegistrySchema.Desktop.ALLOW_DESTKOP_NETWORK_ROLE_DEFAULT,
                RegistrySchema.Desktop.ALLOW_DESTKOP_NETWORK_ROLE_DEFAULT_GP,
                RegistrySchema.Desktop.ALLOW_DESTKOP_NETWORK_ROLE_DEFAULT_DEFAULT);
            if (allowNetworkRole)
            {
                // query the default network role configured by policy first
                int i = 1;
                // Only index 1 of the policy values is probed, and the result picks one source for
                // the whole list, so policy and plain values are never mixed.
                var hasPolicy = !RegistryReader.GetPolicyUserString(RegistrySchema.Desktop.NETWORK_ROLE_KEY,
                    $"{RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT}{i}",
                    RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT_DEFAULT).Equals(RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT_DEFAULT);
                for (; ; i++)
                {
                    var networkRoleString = hasPolicy
                        // Fetch DefaultNetworkRole as a policy like DefaultNetworkRole1, DefaultNetworkRole2, 
                        ? RegistryReader.GetPolicyUserString(RegistrySchema.Desktop.NETWORK_ROLE_KEY,
                            $"{RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT}{i}",
                            RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT_DEFAULT)
                        // Fetch DefaultNetworkRole1, DefaultNetworkRole2, ... if not a policy
                        : RegistryReader.GetUserString(RegistrySchema.Desktop.NETWORK_ROLE_KEY,
                            $"{RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT}{i}", false,
                            RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT_DEFAULT);
                    // The first index that returns the default ends the list, so a gap stops it:
                    // with values 1, 2 and 4 set, roles 1 and 2 are yielded and the log reports 2.
                    if (networkRoleString.Equals(RegistrySchema.Desktop.DESTKOP_NETWORK_ROLE_DEFAULT_DEFAULT))
                    {
                        Log.Verbose("Simplify dekstop: There are {0} network roles", i - 1);
                        break;
                    }

                    yield return networkRoleString;
                }
            }
        }


        public static void GetRolesDefinition(out List<Role> desktopRoles, out List<Role> networkRoles, out bool isLocalUser)
        {
            try
            {
                AgentClient.GetDesktopRoles(out desktopRoles, out networkRoles, out isLocalUser);
            }
            catch (RoleNotFoundException)
            {
                // RoleNotFoundException passes through unchanged, while other
                // DirectAuthorizeException messages are wrapped in the ErrorLoadDesktopRole text.
                throw;
            }
            catch (DirectAuthorizeException dex)
            {
                throw new DirectAuthorizeException(SafeFormat.Format(Resources.ErrorLoadDesktopRole, dex.Message));
            }
            catch (TimeoutException tex)
            {
                // A timeout is reported as the agent not running; here and in the catch-all the
                // original exception is kept as the inner exception.
                throw new DirectAuthorizeException(Resources.ErrorLoadRolesAgentIsNotRunning, tex);
            }
            catch (Exception ex)
            {
                throw new DirectAuthorizeException(Resources.ErrorLoadRoles, ex);
            }
        }

        public static bool DeleteDesktop(string desktopName, bool force)
        {
            // The agent's result chooses CloseDesktop's path: true ends the calling thread's
            // message loop, false opens the retry dialog.
            return AgentClient.ClearDesktopInfo(desktopName, force);
        }
    }
}
