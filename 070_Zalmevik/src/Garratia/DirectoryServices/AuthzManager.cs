using System;
using System.Security.Principal;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
	/// <summary>
	/// Resolves client contexts and group SIDs for access checks against directory resources.
	/// </summary>
	internal static class AuthzManager
	{
        /// <summary>
        /// The Impersonate overloads only delegate to ClientContext.
        /// </summary>
        public static ClientContext Impersonate(String upn)
        {
            return ClientContext.Impersonate(upn);
        }

        public static ClientContext Impersonate(SecurityIdentifier sid)
        {
            return ClientContext.Impersonate(sid);
        }

        public static ClientContext Impersonate(DirectoryObject principalEntry)
        {
            return ClientContext.Impersonate(principalEntry);
        }

        /// <summary>
        /// Get a list of SecurityIdentifiers that represent the groups that
        /// a user belongs to.
        /// </summary>
        /// <param name="principal">The DirectoryObject that represents the principal (usually a user).</param>
        /// <param name="resource">The DirectoryObject that represents the resource object the principal wishes to access.</param>
        /// <returns>An array of SecurityIdentifiers.</returns>
        public static SecurityIdentifier[] GetTokenGroups(DirectoryObject principal, DirectoryObject resource)
        {
            // Domains are compared case-insensitively. Built-in group SIDs are kept only when the
            // resource is in the principal's own domain.
            var isResourceInSameDomainAsPrincipal = (String.Compare(principal.CanonicalName.Domain, resource.CanonicalName.Domain, true) == 0);
            var principalSid = (SecurityIdentifier)principal.Properties[AttributeType.ObjectSid];
            var groupList = new List<SecurityIdentifier>();

            // always add the user's sid - the user sid may not be in token groups
            groupList.Add(principalSid);
            // Only an OperationsErrorException switches to walking memberships. Any other error
            // from reading tokenGroups reaches the caller.
            try
            {
                // try to find the user's group Sids in the tokenGroups attribute.
                foreach (var g in (SecurityIdentifier[])principal.Properties[AttributeType.TokenGroups])
                {
                    // Do not include built-in groups from other domains 
                    if (isResourceInSameDomainAsPrincipal || !IsBuiltinSid(g))
                    {
                        groupList.Add(g);
                    }
                }
            }
            catch (OperationsErrorException ex)
            {
                Log.Verbose("Failed to get tokenGroups attribute for group {0}: {1}, try resolving memberships from memberOf attribute. Error: {2}",
                            principal.CanonicalName.ToString(), ex.Message);
                // If we can't get the group's tokenGroups, which can happen when the target computer is
                // not joined in a domain or the forest functional level is Windows 2000 Native, then we
                // walk the group memberships (memberOf, primaryGroup) to enumerate the group memberships.
                Queue<String> queue = new Queue<String>();
                // Each DN is marked as visited when it is queued, not when it is read. This stops
                // a group from being queued twice and ends the walk when memberships form a cycle.
                var visited = new List<string>();

                // Add the primary group sid to the queue
                var primarysid = GetPrimaryGroupSid(principal);
                if (primarysid != null )
                {
                    // The primary group is not listed in memberOf, so it is resolved from the
                    // constructed SID and queued first.
                    using (var groupEntry = principal.DirectoryService.GetDirectoryObject(new SecurityIdentifier(primarysid, 0)))
                    {
                        // If the primary group cannot be found, the walk goes on with memberOf
                        // alone.
                        if (groupEntry != null)
                        {
                            var primarygroupdn = groupEntry.DN.ToString();
                            queue.Enqueue(primarygroupdn);
                            visited.Add(primarygroupdn);
                        }
                    }
                }
                // Add groups the user is a member of into the queue.
                if (principal.Properties.ContainsKey(AttributeType.MemberOf))
                {
                    foreach (var dn in (DistinguishedName[])principal.Properties[AttributeType.MemberOf])
                    {
                        var dnStr = dn.ToString();
                        if (!visited.Contains(dnStr))
                        {
                            queue.Enqueue(dnStr);
                            visited.Add(dnStr);
                        }
                    }
                }
                // The walk is breadth-first and lasts until no unvisited parent groups remain.
                // Every group reached through security groups contributes its SID.
                while (queue.Count > 0)
                {
                    String groupDN = queue.Dequeue();
                    // A failure to read one group is logged and that group is skipped. Its parents
                    // are then reached only if another path leads to them.
                    try
                    {
                        using (var groupEntry = principal.DirectoryService.GetDirectoryObject(DistinguishedName.Get(groupDN)))
                        {
                            // Distribution groups add no SID, and the groups they are members of
                            // are not followed from them.
                            if (IsSecurityGroup(groupEntry))
                            {
                                SecurityIdentifier groupSid = (SecurityIdentifier)groupEntry.Properties[AttributeType.ObjectSid];
                                if (groupSid != null)
                                {
                                    groupList.Add(groupSid);
                                }
                                // Recursively adding groups where the current group is a member of to the queue
                                if (groupEntry.Properties.ContainsKey(AttributeType.MemberOf))
                                {
                                    foreach (var parentGroupDN in (DistinguishedName[])groupEntry.Properties[AttributeType.MemberOf])
                                    {
                                        var dnStr = parentGroupDN.ToString();
                                        if (!visited.Contains(dnStr))
                                        {
                                            queue.Enqueue(dnStr);
                                            visited.Add(dnStr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (ZalmevikException exGroup)
                    {
                        Log.Verbose("Failed to read memberOf attribute/entry of group {0}: {1}. Skipping this group for access checking...", groupDN, exGroup);
                    }
                }
            }
            // The principal's own SID is always the first element. Entries are not de-duplicated.
            return groupList.ToArray();
        }

        /// <summary>
        /// Determines if a security identifier is a builtin sid.
        /// </summary>
        /// <param name="sid">the sid to examine.</param>
        /// <returns>true if the sid is a builtin sid of some kind.</returns>
        private static Boolean IsBuiltinSid(SecurityIdentifier sid)
        {
            // Matches only the listed built-in group SIDs. Any other well-known SID tests as not
            // built-in.
            return sid.IsWellKnown(WellKnownSidType.BuiltinAccountOperatorsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinAuthorizationAccessSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinBackupOperatorsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinDomainSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinGuestsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinIncomingForestTrustBuildersSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinNetworkConfigurationOperatorsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinPerformanceLoggingUsersSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinPerformanceMonitoringUsersSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinPowerUsersSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinPreWindows2000CompatibleAccessSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinPrintOperatorsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinRemoteDesktopUsersSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinReplicatorSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinSystemOperatorsSid) ||
                    sid.IsWellKnown(WellKnownSidType.BuiltinUsersSid) ||
                    sid.IsWellKnown(WellKnownSidType.WinBuiltinTerminalServerLicenseServersSid);
        }

        /// <summary>
        /// Determine if the group is a security group (vs distribution).
        /// </summary>
        /// <param name="groupEntry">The group to examine.</param>
        /// <returns>true if the group is a security group.</returns>
        private static Boolean IsSecurityGroup(DirectoryObject groupEntry)
        {
            var retVal = false;
            // The security flag is bit 31 of groupType. The Int32 value is sign-extended when
            // widened to Int64, so a negative groupType such as -2147483646 keeps this bit set and
            // tests as a security group.
            const Int64 GroupTypeSecurityGroupBit = unchecked(0x80000000);
            var groupTypeAttr = AttributeType.GroupType;

            // A group with no groupType attribute counts as not being a security group.
            if (groupEntry.Properties.ContainsKey(groupTypeAttr) &&
                ((Int32)groupEntry.Properties[groupTypeAttr] & GroupTypeSecurityGroupBit) != 0)
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Construct a primary group of a user from user's object sid and primary group Id
        /// </summary>
        /// <param name="userSid">The user's object sid</param>
        /// <param name="primaryGroupId">the user's primary group Id</param>
        /// <returns>the sid of the user's primary group</returns>
        static byte[] ConstructPrimaryGroupSid(byte[] userSid, int primaryGroupId)
        {
            // Work on a copy so the caller's user SID bytes are left unchanged.
            var primarygroupSid = new byte[userSid.Length];
            userSid.CopyTo(primarygroupSid, 0);

            var primarygroupIdBuf = BitConverter.GetBytes(primaryGroupId);
            for (var i = 0; i < primarygroupIdBuf.Length; i++)
            {
                // Overwrite the last four bytes, which hold the final sub-authority (the RID),
                // with the primary group id in BitConverter byte order. On a little-endian
                // machine, id 1234 (0x04D2) writes D2 04 00 00 into the tail, leaving the domain
                // part of the user SID intact.
                primarygroupSid.SetValue(primarygroupIdBuf[i], primarygroupSid.Length - (primarygroupIdBuf.Length - i));
            }
            return primarygroupSid;
        }

        /// <summary>
        /// Retrieves primary group SID of the user.
        /// </summary>
        /// <param name="userEntry">The user object entry.</param>
        /// <returns>the primary group SID of the user. Return null if no primary group is specified</returns>
        static byte[] GetPrimaryGroupSid(DirectoryObject userEntry)
        {
            // Stays null when the user entry has no objectSid or no primaryGroupID, so the caller
            // skips the primary group.
            byte[] primarygroupSid = null;
            var userSid = (byte[])userEntry.Properties[AttributeType.ObjectSid];
            ValueCollection primaryGroupId;
            if (userSid != null &&
                userEntry.Properties.TryGetValue(AttributeType.PrimaryGroupId, out primaryGroupId) && primaryGroupId.Count > 0)
            {
                primarygroupSid = ConstructPrimaryGroupSid(userSid, primaryGroupId);
            }
            return primarygroupSid;
        }
    }
}
