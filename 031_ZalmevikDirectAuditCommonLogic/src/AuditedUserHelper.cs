namespace Zalmevik.DirectAudit.Common.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Security.Principal;

    using Zalmevik.Garratia;

    /// <summary>
    /// Decides auditing from SID lists: NoAuditList wins over AuditList, and having neither list
    /// means everyone is audited.
    /// </summary>
    public class AuditedUserHelper
    {
        // SIDs of the usernames specified in the AuditList and NoAuditList.
        private List<SecurityIdentifier> m_noauditSids = new List<SecurityIdentifier>();
        private List<SecurityIdentifier> m_auditSids = new List<SecurityIdentifier>();
        private bool m_policyLists;

        public AuditedUserHelper()
        {
            string auditList = null;
            string noAuditList = null;

            // Give preference to Group Policy settings over local list
            try
            {
                // Group policy wins per value. Only a null result falls back to local settings, so
                // an empty policy string stays empty and means no list.
                PolicyList policy = new PolicyList(GroupPolicy.GetMachineGPOList(GPExtension.REGISTRY_GP_EXTENSION), RegistrySchema.Agent.AGENT_KEY);

                auditList = policy.GetString(RegistrySchema.Agent.AUDIT_LIST, null);
                noAuditList = policy.GetString(RegistrySchema.Agent.NO_AUDIT_LIST, null);
                m_policyLists = auditList != null || noAuditList != null;
            }
            catch (Exception e)
            {
                // read all the default local agent's settings as usual
                Log.Verbose("Unable to read group policy: {0}", e.Message);
            }

            // Fallback to local registry, if group policy not defined
            if (auditList == null)
            {
                auditList = AgentSettings.AuditList;
            }
            if (noAuditList == null)
            {
                noAuditList = AgentSettings.NoAuditList;
            }

            // Read SID lists into arrays.
            // note: we rely on the implementation of AgentSettings to return
            // null (as opposed to the empty array) if the value is not present
            // in the registry.

            string[] noauditArray = null;
            string[] auditArray = null;

            if (!String.IsNullOrEmpty(auditList))
            {
                // Empty entries are dropped, but entries are not trimmed. " S-1-5-32-544"
                // therefore fails to parse and is silently discarded.
                auditArray = auditList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (!String.IsNullOrEmpty(noAuditList))
            {
                noauditArray = noAuditList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Convert lists of string SIDs to lists of SecurityID objects.
            SidArrayToList(auditArray, m_auditSids);
            SidArrayToList(noauditArray, m_noauditSids);
        }

        // note: internal so that it can be unit tested
        internal static void SidArrayToList(string[] array, List<SecurityIdentifier> list)
        {
            if (array != null)
            {
                foreach (string v in array)
                {
                    try
                    {
                        // Any entry that is not a valid SID string is skipped, so a list made only
                        // of bad entries behaves as if it were absent.
                        list.Add(new SecurityIdentifier(v));
                    }
                    catch (Exception)
                    {
                        // ignore entries that fail to create a SecurityIdentifier
                    }
                }
            }
        }

        /// <summary>
        /// A null identity contributes no SIDs; it is audited only when neither list has entries,
        /// or when only NoAuditList has entries.
        /// </summary>
        /// <summary>
        /// As UserIsAudited(identity); isOverrideAudit tells whether group policy set the lists
        /// that decided (the user may then not turn the audit notice off).
        /// </summary>
        public bool UserIsAudited(WindowsIdentity identity, out bool isOverrideAudit)
        {
            isOverrideAudit = m_policyLists;
            return UserIsAudited(identity);
        }

        public bool UserIsAudited(WindowsIdentity identity)
        {
            // Shortcut, if NEITHER list is specified, return true, as this is the default case
            if (m_auditSids.Count == 0 && m_noauditSids.Count == 0)
            {
                return true;
            }

            // Build a list of SIDs that are contained in the given identity.
            List<SecurityIdentifier> identitySids = new List<SecurityIdentifier>();
            if (identity != null)
            {
                if (identity.User != null)
                {
                    identitySids.Add(identity.User);
                }

                // Only group entries already held as SecurityIdentifier are compared.
                foreach (IdentityReference group in identity.Groups)
                {
                    if (group is SecurityIdentifier)
                    {
                        identitySids.Add(group as SecurityIdentifier);
                    }
                }
            }

            // Determine if the user is located in any of the audit lists
            bool inAuditList = false;
            foreach (SecurityIdentifier sid in m_auditSids)
            {
                if (identitySids.Contains(sid))
                {
                    inAuditList = true;
                    Log.Verbose("Audit SID {0} located in session's tokens", sid.ToString());
                    break;
                }
            }
            bool inNoAuditList = false;
            foreach (SecurityIdentifier sid in m_noauditSids)
            {
                if (identitySids.Contains(sid))
                {
                    inNoAuditList = true;
                    Log.Verbose("NoAudit SID {0} located in session's tokens", sid.ToString());
                    break;
                }
            }

            // Determine if the session should be audited or ignored.

            Log.Verbose("AuditList has {0} entries, NoAuditList has {1}, InAuditList: {2} InNoAuditList: {3}",
                m_auditSids.Count, m_noauditSids.Count, inAuditList, inNoAuditList);

            // 1. If user is in NoAuditList, don't audit session
            if (inNoAuditList)
            {
                Log.Verbose("User is in Non-audited list, indicating session should be ignored");

                return false;
            }

            // 2. If user is in AuditList, audit session
            if (inAuditList && !inNoAuditList)
            {
                Log.Verbose("User is in audited list, indicating session should be audited");

                return true;
            }

            // 3. If AuditList is present, but NoAuditList isn't (or is empty),
            //    then don't audit this user's session (only users listed in AuditList
            //    should have sessions tracked)
            if (m_auditSids.Count > 0 && m_noauditSids.Count == 0)
            {
                Log.Verbose("Audit list set, user not included, indicating session should be ignored");

                return false;
            }

            // 4. If NoAuditList is present, but AuditList isn't (or is empty),
            //    then audit this user's session (all users sessions will be tracked,
            //    unless overridden in the NoAuditList)
            if (m_noauditSids.Count > 0 && m_auditSids.Count == 0)
            {
                Log.Verbose("NoAudit list set, user not included, indicating session should be audited");

                return true;
            }

            // 5. If both NoAuditList and AuditList are specified, and the user is not
            //    found to be in either of them, don't audit the session (should not
            //    wind up here normally, since first 2 conditions should capture - this
            //    is a fail-safe to ignore unexpected cases)
            Log.Verbose("Both selective lists set, user not included in either, indicating session should be ignored");

            // Reached only when both lists have entries and the identity is in neither.
            return false;
        }
    }
}
