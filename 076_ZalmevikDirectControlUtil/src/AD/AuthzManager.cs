/*
 * Builds an AccessQuery for a trustee against a directory resource after gathering the trustee's
 * security identifiers. GetTokenGroups starts with the trustee's own SID and reads the tokenGroups
 * attribute; if that read throws DirectoryServicesCOMException, it falls back to GetParentGroups,
 * which walks the primary group and memberOf links breadth-first. Builtin group SIDs are kept only
 * when the trustee and the resource have the same domain name. BuildQuery then hands the SIDs, the
 * resource entry and the requested rights to AccessQuery in that chained order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// A class to handle Active Directory.
    /// </summary>
    public static class AuthzManager
    {
        private static Boolean IsSecurityGroup(DirectoryEntry groupEntry)
        {
            Boolean isSecurityGroup = false;
            if (groupEntry.Properties.Contains("groupType"))
            {
                // Tests the top bit of groupType; the unchecked cast is needed because 0x80000000
                // does not fit in a signed int, and an entry without groupType counts as not a
                // security group.
                if (((int)DirectoryEntryEx.GetProperties(groupEntry, "groupType").Value & unchecked((int)0x80000000)) != 0)
                    isSecurityGroup = true;
            }
            return isSecurityGroup;
        }

        private static byte[] ConstructPrimaryGroupSID(byte[] userSid, int primaryGroupID)
        {
            // Copies the user's SID and overwrites its last four bytes, the user's relative
            // identifier, with primaryGroupID, which gives the group's SID in the same domain.
            // BitConverter uses machine byte order, which on little-endian hosts matches the SID
            // layout: primaryGroupID 1000 writes E8 03 00 00.
            byte[] primaryGroupSid = new byte[userSid.Length];
            userSid.CopyTo(primaryGroupSid, 0);
            Byte[] groupRid = BitConverter.GetBytes(primaryGroupID);
            for (int i = 0; i < groupRid.Length; i++)
            {
                primaryGroupSid.SetValue(groupRid[i], primaryGroupSid.Length - (groupRid.Length - i));
            }
            return primaryGroupSid;
        }

        private static byte[] GetPrimaryGroupSid(DirectoryEntry userEntry)
        {
            byte[] primaryGroupSid = null;
            byte[] objectSid = DirectoryEntryEx.GetProperties(userEntry, "objectSid").Value as byte[];
            int? primaryGroupID = null;
            if (userEntry.Properties.Contains("primaryGroupId"))
                primaryGroupID = (int)DirectoryEntryEx.GetProperties(userEntry, "primaryGroupId").Value;
            // Returns null if objectSid or primaryGroupId is missing, and GetParentGroups then
            // skips the primary group.
            if (objectSid != null && primaryGroupID != null)
                primaryGroupSid = ConstructPrimaryGroupSID(objectSid, (int)primaryGroupID);
            return primaryGroupSid;
        }

        private static object[] GetParentGroups(Connection conn, DirectoryEntry userEntry)
        {
            List<Object> parentGroups = new List<Object>();
            Queue<string> toTravelGroups = new Queue<string>();

            //  add primary group to the travel groups--
            byte[] primaryGroupSid = GetPrimaryGroupSid(userEntry);
            if (primaryGroupSid != null)
            {
                // The primary group is found by a SID search on a DC because memberOf does not
                // list it; the result path is reduced to a DN so it joins the same queue as the
                // memberOf values.
                DirectorySearcherEx dsEx = new DirectorySearcherEx(DirectoryServices.GetServer(userEntry), conn.UserName, conn.Password);
                dsEx.Target = DirectorySearcherEx.TargetType.DC;
                Filter filter = SearchFilter.EqualityMatch("objectSid", primaryGroupSid);
                dsEx.SearchFilter = filter;
                SearchResult r = dsEx.FindOne();
                if (r != null)
                {
                    string groupDN = DirectoryServices.GetDNFromLdapPath(r.Path);
                    toTravelGroups.Enqueue(groupDN);
                }
            }

            //  add the groups of the user to travel groups;
            if (userEntry.Properties.Contains("memberOf"))
            {
                foreach (string groupDN in DirectoryEntryEx.GetProperties(userEntry, "memberOf"))
                {
                    toTravelGroups.Enqueue(groupDN);
                }
            }

            // The case-insensitive visited set stops cycles and repeated groups from being
            // processed twice; dn2server caches one preferred server per domain name so each
            // domain is resolved only once.
            Dictionary<string, object> alreadyTravel = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, string> dn2server = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            while (toTravelGroups.Count > 0)
            {
                string groupDN = toTravelGroups.Dequeue();
                try
                {
                    // A DN is marked visited before it is opened, so a group that fails to load is
                    // not retried when it appears again.
                    if (!alreadyTravel.ContainsKey(groupDN))
                    {
                        alreadyTravel.Add(groupDN, null);
                        string domainName = DirectoryServices.GetDomainNameFromDN(groupDN);
                        string server;
                        if (!dn2server.TryGetValue(domainName, out server))
                        {
                            server = DirectoryServices.GetPreferredServer(domainName, conn.UserName, conn.Password);
                            dn2server.Add(domainName, server);
                        }
                        using (DirectoryEntry groupEntry = new DirectoryEntryEx(DirectoryServices.GetLdapPathFromDN(server, groupDN), conn.UserName, conn.Password))
                        {
                            // Only security groups contribute their SID and have their own
                            // memberOf followed; a non-security group ends that branch of the
                            // walk.
                            if (IsSecurityGroup(groupEntry))
                            {
                                byte[] sid = DirectoryEntryEx.GetProperties(groupEntry, "objectSid").Value as byte[];
                                if (sid != null)
                                    parentGroups.Add(sid);
                                if (groupEntry.Properties.Contains("memberOf"))
                                {
                                    foreach (string groupDNInUpper in DirectoryEntryEx.GetProperties(groupEntry, "memberOf"))
                                    {
                                        toTravelGroups.Enqueue(groupDNInUpper);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // A failure on one group is logged and the walk continues with the rest of the
                    // queue.
                    Trace.Warning(string.Format("Fail to get parent for group: {0}", groupDN), e);
                }
                catch (System.ApplicationException e)
                {
                    Trace.Warning(string.Format("Fail to get parent for group: {0}", groupDN), e);
                }
            }
            // Returns the byte[] SIDs as object[] so the result has the same shape as a
            // multi-valued tokenGroups value.
            return parentGroups.ToArray();
        }

        private static string GetStringSid(SecurityIdentifier sid)
        {
            return sid.ToString();
        }

        private static SecurityIdentifier[] GetTokenGroups(Connection conn, DirectoryEntry principalEntry, DirectoryEntry resourceEntry)
        {
            // The principal's own SID is always placed first, before any group.
            SecurityIdentifier principalId = new SecurityIdentifier(DirectoryServices.GetStringSid(principalEntry));
            List<SecurityIdentifier> groups = new List<SecurityIdentifier>();
            groups.Add(principalId);

            object[] tokenGroups = null;
            byte[] tokenSid = null;
            try
            {
                // tokenGroups is a constructed attribute, so it must be loaded with an explicit
                // RefreshCache before it can be read.
                DirectoryEntryEx.RefreshCache(principalEntry, new string[] { "tokenGroups" });
                object tokenGroupsValue = DirectoryEntryEx.GetProperties(principalEntry, "tokenGroups").Value;
                // A multi-valued result arrives as object[] and a single value as byte[]; each as
                // cast leaves the other variable null, so exactly one branch below can apply.
                tokenGroups = tokenGroupsValue as object[];
                tokenSid = tokenGroupsValue as byte[];
            }
            catch (DirectoryServicesCOMException)
            {
                // Only DirectoryServicesCOMException triggers the fallback walk; other exceptions
                // propagate to the caller.
                tokenGroups = GetParentGroups(conn, principalEntry);
            }

            string principalDomain = DirectoryServices.GetDomainNameFromLdapPath(principalEntry.Path);
            string resourceDomain = DirectoryServices.GetDomainNameFromLdapPath(resourceEntry.Path);
            // Domain names are compared ignoring case; when they differ, builtin SIDs are dropped
            // from the groups, while the principal's SID and the other group SIDs are kept.
            bool sameDomain = (string.Compare(principalDomain, resourceDomain, true) == 0);
            if (tokenGroups!= null && tokenGroups.Length > 0)
            {
                foreach (object groupSidObject in tokenGroups)
                {
                    // convert to sid object
                    SecurityIdentifier groupId = new SecurityIdentifier((byte[])groupSidObject, 0);
                    if (sameDomain || !IsBuiltinSid(groupId))
                        groups.Add(groupId);
                }
            }
            else if (tokenSid != null && tokenSid.Length > 0)
            {
                SecurityIdentifier groupId = new SecurityIdentifier(tokenSid, 0);
                if (sameDomain || !IsBuiltinSid(groupId))
                    groups.Add(groupId);
            }

            return groups.ToArray();
        }

        private static Boolean IsBuiltinSid(SecurityIdentifier sid)
        {
            // The single | evaluates every IsWellKnown check; the result is true if the SID
            // matches any of the listed builtin types.
            return sid.IsWellKnown(WellKnownSidType.BuiltinAccountOperatorsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinAuthorizationAccessSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinBackupOperatorsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinDomainSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinGuestsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinIncomingForestTrustBuildersSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinNetworkConfigurationOperatorsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinPerformanceLoggingUsersSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinPerformanceMonitoringUsersSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinPowerUsersSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinPreWindows2000CompatibleAccessSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinPrintOperatorsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinRemoteDesktopUsersSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinReplicatorSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinSystemOperatorsSid)
                | sid.IsWellKnown(WellKnownSidType.BuiltinUsersSid)
                | sid.IsWellKnown(WellKnownSidType.WinBuiltinTerminalServerLicenseServersSid);
        }

        /// <summary>
        /// Create an AccessQuery from a space-separated list of right names.
        /// </summary>
        /// <param name="conn">conn contains user credentials for LDAP bind.</param>
        /// <param name="trusteeEntry">The DirectoryEntry of LDAP path of SID of the client.</param>        
        /// <param name="resourceEntry">The DirectoryEntry of LDAP path of AD resource.</param>
        /// <param name="rights">the space-separated list of right names.</param>
        /// <returns>AccessQuery instance.</returns>
        public static AccessQuery BuildQuery(
            Connection conn, 
            DirectoryEntry trusteeEntry,
            DirectoryEntry resourceEntry,
            params AccessRight[] rights
            )
        {
            // Token groups are resolved first, so a lookup failure surfaces from BuildQuery before
            // any AccessQuery is created.
            SecurityIdentifier[] groups = GetTokenGroups(conn, trusteeEntry, resourceEntry);
            return new AccessQuery()
                .ForPrincipals(groups)
                .OnObject(resourceEntry)
                .SetAccessRight(rights);
        }
    }
}
