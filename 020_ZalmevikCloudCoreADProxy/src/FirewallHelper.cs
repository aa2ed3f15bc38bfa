namespace Zalmevik.Cloud.Core.ADProxy
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using log4net;
    using NetFwTypeLib;
    using System.Linq;
    using Zalmevik.Cloud.Core.ADProxy.Properties;
    using Zalmevik.Cloud.Core.ProxyLib;

    /// <summary>
    /// Adds inbound allow rules to Windows Firewall through the HNetCfg COM objects. Every rule
    /// goes into the same resource-named group.
    /// </summary>
    internal sealed class FirewallHelper
    {
        /// <summary>
        /// The IANA protocol number for TCP.
        /// </summary>
        private const int TcpProtocolId = 6;
        private static readonly ILog s_logger = LogManager.GetLogger("FirewallHelper");
        private static string FirewallGroupName = Resx.GetString(() => Resources.FIREWALL_GROUP_NAME);

        /// <summary>
        /// true if firewall is enabled on any of the current network interfaces
        /// </summary>
        internal static bool IsFirewallEnabled()
        {
            var policy = GetFirewallPolicy();
            int currentProfiles = policy.CurrentProfileTypes;
            foreach (NET_FW_PROFILE_TYPE2_ profile in Enum.GetValues(typeof(NET_FW_PROFILE_TYPE2_)))
            {
                // CurrentProfileTypes is a bit mask of the active profiles. A profile counts only
                // when its bit is active and the firewall is enabled for it.
                if ((currentProfiles & (int)profile) > 0 && policy.get_FirewallEnabled(profile))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Since supplying a null certificate for clients is not allowed (unlike server certificates),
        /// this whitelist is required to allow traffic through the firewall for now. Not ideal but
        /// an acceptable workaround for the product release.
        /// </summary>
        /// <param name="description"></param>
        internal static void WhitelistCurrentProcess(string description)
        {
            if (!Settings.AddFirewallExceptions)
            {
                s_logger.WarnFormat("Not whitelisting current process because the AddFirewallExceptions setting is false");
                return;
            }

            // Rules are added even while the firewall is off, so turning it on later needs no
            // restart.
            if (!FirewallHelper.IsFirewallEnabled())
            {
                s_logger.DebugFormat("Firewall is not enabled, but adding rules so that Proxy does not have to be restarted for adding rules.");
            }

            var policy = GetFirewallPolicy();
            var currentProcess = Process.GetCurrentProcess();

            // Removes existing rule if found or else would end up creating duplicates.
            string ruleName = Resx.GetString(() => Resources.RULE_NAME);
            FirewallHelper.DeleteRuleIfExists(policy, ruleName);

            s_logger.DebugFormat("Adding a new inbound rule to allow connections from remote machines. Group: {0}, Rule Name: {1}, Enabled: True", FirewallGroupName, ruleName);
            var firewallRule = FirewallHelper.CreateInboundRule(policy, ruleName, description, false /*allowOnlyDomainProfile*/);
            // The rule is limited to this executable's full path. If the binary moves, the rule is
            // rebuilt on the next call.
            firewallRule.ApplicationName = currentProcess.MainModule.FileName;
            policy.Rules.Add(firewallRule);
            s_logger.InfoFormat("Configured Process {0} to be allowed by the firewall", currentProcess.MainModule.ModuleName);
        }

        /// <summary>
        /// Adds exception for given ports for each currently active network interface.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="ports"></param>
        internal static void WhitelistHttp(string description, params Int32[] ports)
        {
            if (!Settings.AddFirewallExceptions)
            {
                s_logger.WarnFormat("Not whitelisting HTTP because the AddFirewallExceptions setting is false.");
                return;
            }

            if (!FirewallHelper.IsFirewallEnabled())
            {
                s_logger.DebugFormat("Firewall is not enabled, but adding rules so that Proxy does not have to be restart to add the rules.");
            }

            var policy = GetFirewallPolicy();
            var currentProcess = Process.GetCurrentProcess();

            // Removes existing rule if found or else would end up creating duplicates.
            string ruleName = Resx.GetString(() => Resources.RULE_NAME_HTTP);
            FirewallHelper.DeleteRuleIfExists(policy, ruleName);

            // Ports 80 and 443 give "80,443". With no ports the string is empty, and the rule
            // opens all local ports through "*".
            string ruleLocalPorts = ports.Aggregate(
                string.Empty,
                (current, port) => current + port + ",").TrimEnd(',');

            s_logger.DebugFormat("Adding a new inbound rule to allow HTTP(S) traffic from remote machines. Group: {0}, Rule Name: {1}, Enabled: True, Ports: {2}", FirewallGroupName, ruleName, ruleLocalPorts);
            var firewallRule = FirewallHelper.CreateInboundRule(policy, ruleName, description, false /*allowOnlyDomainProfile*/);
            // "SYSTEM" is used as the application name.
            firewallRule.ApplicationName = "SYSTEM";
            firewallRule.Protocol = TcpProtocolId;
            firewallRule.LocalPorts = string.IsNullOrWhiteSpace(ruleLocalPorts) ? "*" : ruleLocalPorts;
            policy.Rules.Add(firewallRule);
            s_logger.InfoFormat("Configured System process to receive HTTP traffic on ports {0}", firewallRule.LocalPorts);
        }

        private static INetFwPolicy2 GetFirewallPolicy()
        {
            var type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            return (INetFwPolicy2)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Tries to remove an existing firewall rule.
        /// </summary>
        /// <param name="fwPolicy">firewall policy object</param>
        /// <param name="ruleName">firewall rule name</param>
        /// <returns>true if rule was found and deleted, false if not found</returns>
        private static bool DeleteRuleIfExists(INetFwPolicy2 fwPolicy, string ruleName)
        {
            try
            {
                // Rules.Item throws FileNotFoundException when no rule has this name, so not found
                // shows up as an exception rather than a null.
                var currentRule = fwPolicy.Rules.Item(ruleName);
                if (currentRule != null)
                {
                    s_logger.DebugFormat("Removing existing firewall rule {0}", ruleName);
                    fwPolicy.Rules.Remove(ruleName);
                    return true;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Creates an inbound firewall rule that is applicable to the current user,
        /// for all the profile (public, domain and work) and all interfaces.
        /// </summary>
        private static INetFwRule CreateInboundRule(
            INetFwPolicy2 fwPolicy,
            string ruleName,
            string description,
            bool allowOnlyDomainProfile)
        {
            INetFwRule inboundRule = (INetFwRule)Activator.CreateInstance(
                Type.GetTypeFromProgID("HNetCfg.FWRule"));
            inboundRule.Name = ruleName;
            inboundRule.Grouping = FirewallGroupName;
            inboundRule.Enabled = true;
            inboundRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            inboundRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            inboundRule.Description = description;
            inboundRule.InterfaceTypes = "All";
            // Both callers pass false, so Profiles is never set here and the rule keeps the
            // default profile set.
            if (allowOnlyDomainProfile)
            {
                int currentProfiles = fwPolicy.CurrentProfileTypes;
                if (((currentProfiles &
                    (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC) > 0) &&
                    (currentProfiles !=
                    (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC))
                {
                    // XOR clears the public bit, which is known to be set. The check on the line
                    // before keeps a profile set of only public from becoming empty.
                    currentProfiles ^= (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC;
                    inboundRule.Profiles = currentProfiles;
                }
            }

            return inboundRule;
        }
    }
}
