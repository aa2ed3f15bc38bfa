namespace Zalmevik.DirectAudit.Common.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Security.Principal;

    using Zalmevik.Garratia;

    /// <summary>
    /// Decides who may stop the agent from a single SID list, read from policy first and local
    /// settings second.
    /// </summary>
    public class StopAgentHelper
    {
        // SIDs of the usernames specified in the StopAgentList
        private List<SecurityIdentifier> m_stopAgentSids = new List<SecurityIdentifier>();

        public StopAgentHelper()
        {
            string stopAgentList = null;

            // Give preference to Group Policy settings over local list
            try
            {
                // Policy wins; only a null value falls back to the local setting.
                PolicyList policy = new PolicyList(GroupPolicy.GetMachineGPOList(GPExtension.REGISTRY_GP_EXTENSION), RegistrySchema.Agent.AGENT_KEY);

                stopAgentList = policy.GetString(RegistrySchema.Agent.STOP_AGENT_LIST, null);
            }
            catch (Exception e)
            {
                // read all the default local agent's settings as usual
                Log.Verbose("Unable to read group policy: {0}", e.Message);
            }

            // Fallback to local registry, if group policy not defined
            if (stopAgentList == null)
            {
                stopAgentList = AgentSettings.StopAgentList;
            }

            // Read SID lists into arrays.
            // note: we rely on the implementation of AgentSettings to return
            // null (as opposed to the empty array) if the value is not present
            // in the registry.
            string[] stopAgentArray = null;

            if (!String.IsNullOrEmpty(stopAgentList))
            {
                // Empty entries are dropped; unparsable SIDs are discarded by SidArrayToList.
                stopAgentArray = stopAgentList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Convert lists of string SIDs to lists of SecurityID objects.
            AuditedUserHelper.SidArrayToList(stopAgentArray, m_stopAgentSids);
        }

        /// <summary>
        /// Allowed only if the user SID or one of the group SIDs is listed. A null identity is
        /// never allowed.
        /// </summary>
        public bool UserCanStopAgent(WindowsIdentity identity)
        {
            // Shortcut, if the list is not specified, nobody may stop the agent
            if (m_stopAgentSids.Count == 0)
            {
                // No valid entries means nobody may stop the agent.
                return false;
            }

            // Build a list of SIDs that are contained in the given identity.
            List<SecurityIdentifier> identitySids = new List<SecurityIdentifier>();
            if (identity != null)
            {
                if (identity.User != null)
                {
                    identitySids.Add(identity.User);
                }

                foreach (IdentityReference group in identity.Groups)
                {
                    if (group is SecurityIdentifier)
                    {
                        identitySids.Add(group as SecurityIdentifier);
                    }
                }
            }

            // Determine if the user is located in the stop agent list
            foreach (SecurityIdentifier sid in m_stopAgentSids)
            {
                if (identitySids.Contains(sid))
                {
                    Log.Verbose("Stop agent SID {0} located in session's tokens", sid.ToString());
                    return true;
                }
            }

            return false;
        }
    }
}
