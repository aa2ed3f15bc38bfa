using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Which roles a user holds: the user's group SIDs, the role assignments of the user and the
    /// groups (the zone's own, then those the role source knows across zones), the role
    /// definitions behind them, and the checks that a requested role is really held.
    /// </summary>
    public partial class MemoryRoleProvider
    {
        private static readonly SecurityIdentifier NetworkSid = new SecurityIdentifier(WellKnownSidType.NetworkSid, null);

        /// <summary>
        /// The domain can be reached (the agent's bindings are up)
        /// </summary>
        private bool IsConnected
        {
            get { return BindingCache.IsInitialized(); }
        }

        /// <summary>
        /// The user's SID followed by the SIDs of the user's groups
        /// </summary>
        private List<SecurityIdentifier> GetUserSids(SecurityIdentifier userSid, TimeSpan maximumAge, bool expectCacheHit)
        {
            var sids = new List<SecurityIdentifier> { userSid };
            AccessTokenInfo accessTokenInfo = GetAccessTokenInfo(userSid, maximumAge, expectCacheHit);
            if (accessTokenInfo != null && accessTokenInfo.GroupSids != null)
                sids.AddRange(accessTokenInfo.GroupSids.Select(g => (SecurityIdentifier)g.Sid));
            return sids;
        }

        /// <summary>
        /// An assignment made in the computer's own zone or one of its parents
        /// </summary>
        private static bool IsAssignmentInScope(List<Zone> zoneHierarchy, RoleAssignment assignment)
        {
            return zoneHierarchy != null && zoneHierarchy.Any(zone =>
                string.Equals(zone.ZoneHandle, assignment.ZoneHandle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The assignments of the user and the user's groups: the zone's own assignments first,
        /// then those the role source holds for them in other zones.
        /// </summary>
        private RoleAssignmentList GetRoleAssignments(Dictionary<SerializableSid, RoleAssignmentList> roleAssignments,
            SecurityIdentifier userSid, TimeSpan maximumAge, bool expectCacheHit)
        {
            var sids = GetUserSids(userSid, maximumAge, expectCacheHit);
            var assignments = new List<RoleAssignment>();
            if (roleAssignments != null)
            {
                foreach (var sid in sids)
                {
                    RoleAssignmentList list;
                    if (roleAssignments.TryGetValue(new SerializableSid(sid), out list))
                        assignments.AddRange(list);
                }
            }

            var keys = sids.Select(s => s.Value).ToList();
            List<CacheResult<string, RoleAssignmentList>> cacheResults;
            m_roleAssignments.GetValues(keys, maximumAge, AgentSettings.RefreshTimeout, out cacheResults);
            var missing = new List<SerializableSid>();
            foreach (var result in cacheResults)
            {
                if (!result.Found)
                {
                    if (expectCacheHit)
                        Log.Verbose("Cache miss for role assignments of {0}", result.Key);
                    missing.Add(new SerializableSid(result.Key));
                }
                else if (result.Exception == null && result.Value != null)
                {
                    assignments.AddRange(result.Value);
                }
            }
            if (missing.Count > 0)
            {
                var fetched = m_roleSource.GetRoleAssignments(missing).ToList();
                m_roleAssignments.SetValues(fetched.Select(r => new Result<string, RoleAssignmentList>
                {
                    Key = r.Key.ToString(),
                    Value = r.Value,
                    Exception = r.Exception
                }));
                foreach (var result in fetched)
                {
                    if (result.Exception != null)
                        Log.Verbose("Unable to get role assignments of {0}: {1}", result.Key, result.Exception);
                    else if (result.Value != null)
                        assignments.AddRange(result.Value);
                }
            }

            // An assignment found both in the zone data and in the source counts once.
            var userAssignments = new RoleAssignmentList { Sid = userSid };
            userAssignments.AddRange(assignments
                .GroupBy(a => SafeFormat.Format("{0}|{1}|{2}", a.ZoneHandle, a.RoleHandle, a.Sid))
                .Select(g => g.First()));
            return userAssignments;
        }

        private RoleDefinition GetRoleDefinition(string roleHandle)
        {
            return GetRoleDefinition(roleHandle, AgentSettings.CacheExpiration, true);
        }

        private RoleDefinition GetRoleDefinition(string roleHandle, TimeSpan maximumAge, bool expectCacheHit)
        {
            var result = GetRoleDefinitions(new[] { roleHandle }, maximumAge, expectCacheHit, false).Single();
            if (result.Exception != null)
                throw new RoleNotFoundException(SafeFormat.Format("Role '{0}' is not available: {1}", roleHandle, result.Exception.Message));
            return result.Value;
        }

        private RoleDefinition GetRoleDefinition(RoleReference roleReference)
        {
            return GetRoleDefinition(roleReference.ToString());
        }

        /// <summary>
        /// The rights of the role that resolve, from the cache when fresh enough
        /// </summary>
        private IEnumerable<Right> GetRights(RoleDefinition roleDefinition)
        {
            return GetRights(roleDefinition, AgentSettings.CacheExpiration, true);
        }

        /// <summary>
        /// The role definitions for the handles, from the cache when fresh enough, else from the
        /// role source (one result, value or error, per handle).
        /// </summary>
        private List<Result<string, RoleDefinition>> GetRoleDefinitions(IEnumerable<string> roleHandles, TimeSpan maximumAge,
            bool expectCacheHit, bool throwIfDisconnected)
        {
            var roles = new List<Result<string, RoleDefinition>>();
            List<CacheResult<string, RoleDefinition>> cacheResults;
            m_roleDefinitions.GetValues(roleHandles, maximumAge, AgentSettings.RefreshTimeout, out cacheResults);
            var missingHandles = new List<string>();
            foreach (var result in cacheResults)
            {
                if (result.Found)
                {
                    roles.Add(new Result<string, RoleDefinition> { Key = result.Key, Value = result.Value, Exception = result.Exception });
                }
                else
                {
                    if (expectCacheHit)
                        Log.Verbose("Cache miss for role {0}", result.Key);
                    missingHandles.Add(result.Key);
                }
            }
            if (missingHandles.Count > 0)
            {
                var results = m_roleSource.GetRoleDefinitions(missingHandles).ToList();
                if (throwIfDisconnected && results.Any(r => r.Exception is DisconnectedException))
                    throw new Exception("Unable to get role definitions because domain is unreachable");
                m_roleDefinitions.SetValues(results);
                lock (m_roleHandles)
                {
                    foreach (var result in results.Where(r => r.Exception == null))
                        m_roleHandles.Add(result.Key);
                }
                roles.AddRange(results);
            }
            return roles;
        }

        /// <summary>
        /// The roles (by reference) the assignments of the SIDs give in the computer's zones: only
        /// active assignments, roles available now, and, without auditing, no role that requires
        /// it.
        /// </summary>
        private Dictionary<RoleReference, RoleDefinition> GetActiveLocalUserRoles(
            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments, IEnumerable<SecurityIdentifier> sids,
            bool isAuditingAvailable, bool ignoreAvailableTimes, bool log)
        {
            var roles = new Dictionary<RoleReference, RoleDefinition>();
            if (roleAssignments == null)
                return roles;
            foreach (var sid in sids.Distinct())
            {
                RoleAssignmentList list;
                if (!roleAssignments.TryGetValue(new SerializableSid(sid), out list))
                    continue;
                foreach (RoleAssignment assignment in list)
                    AddActiveRole(roles, assignment, isAuditingAvailable, ignoreAvailableTimes, log);
            }
            return roles;
        }

        /// <summary>
        /// The roles with network rights the user's assignments give in any zone.
        /// </summary>
        private Dictionary<RoleReference, RoleDefinition> GetActiveNetworkUserRoles(
            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments, SecurityIdentifier userSid,
            bool isAuditingAvailable, bool ignoreAvailableTimes, bool log)
        {
            var roles = new Dictionary<RoleReference, RoleDefinition>();
            if (Account.IsSidLocalAccount(userSid))
                return roles;
            foreach (var assignment in GetRoleAssignments(roleAssignments, userSid, AgentSettings.CacheExpiration, true))
                AddActiveRole(roles, assignment, isAuditingAvailable, ignoreAvailableTimes, log, true);
            return roles;
        }

        private void AddActiveRole(Dictionary<RoleReference, RoleDefinition> roles, RoleAssignment assignment,
            bool isAuditingAvailable, bool ignoreAvailableTimes, bool log, bool networkOnly = false)
        {
            if (!IsAssignmentActive(assignment, log))
                return;
            RoleDefinition role;
            try
            {
                role = GetRoleDefinition(assignment.RoleHandle);
            }
            catch (Exception e)
            {
                if (log)
                    Log.Verbose("Skipping assignment {0}: {1}", assignment, e.Message);
                return;
            }
            if (networkOnly && !role.HasNetworkRights)
                return;
            if (!ignoreAvailableTimes && role.AvailableTimes != null && !role.AvailableTimes.IsEnabled(DateTime.Now))
            {
                if (log)
                    Log.Verbose("Skipping role {0}: not available at this time", role.RoleReference);
                return;
            }
            if (role.AuditRequired && !isAuditingAvailable)
            {
                if (log)
                    Log.Verbose("Skipping role {0}: it requires auditing, which is not available", role.RoleReference);
                return;
            }
            roles[role.RoleReference] = role;
        }

        /// <summary>
        /// Throws RoleNotFoundException unless the user (or a group of the user) holds each role in
        /// the computer's zones.
        /// </summary>
        private void VerifyLocalUserRoles(Dictionary<SerializableSid, RoleAssignmentList> roleAssignments, SecurityIdentifier userSid,
            IEnumerable<RoleReference> roleReferences, bool isAuditingAvailable)
        {
            var roles = GetActiveLocalUserRoles(roleAssignments, GetUserSids(userSid, AgentSettings.CacheExpiration, true), isAuditingAvailable, false, true);
            foreach (var roleReference in roleReferences)
            {
                if (!roles.ContainsKey(roleReference))
                    throw new RoleNotFoundException(SafeFormat.Format("User {0} does not hold role '{1}'", userSid, roleReference));
            }
        }

        /// <summary>
        /// Throws RoleNotFoundException unless the user holds each network role.
        /// </summary>
        private void VerifyNetworkUserRoles(Dictionary<SerializableSid, RoleAssignmentList> roleAssignments, SecurityIdentifier userSid,
            IEnumerable<RoleReference> networkRoleReferences, bool isAuditingAvailable)
        {
            var roles = GetActiveNetworkUserRoles(roleAssignments, userSid, isAuditingAvailable, false, true);
            foreach (var roleReference in networkRoleReferences)
            {
                if (!roles.ContainsKey(roleReference))
                    throw new RoleNotFoundException(SafeFormat.Format("User {0} does not hold network role '{1}'", userSid, roleReference));
            }
        }
    }
}
